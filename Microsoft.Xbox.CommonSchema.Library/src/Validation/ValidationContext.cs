namespace Microsoft.Xbox.CommonSchema.Library.Validation
{
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Validation context for a schema 
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "CA False Alarm")]
    public class ValidationContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationContext" /> class.
        /// </summary>
        public ValidationContext()
        {
            // HasErrors depends only on this collection, so a context reports errors even with no
            // writer.
            this.ErrorMessages = new Collection<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationContext" /> class.
        /// </summary>
        /// <param name="errorWriter">error writer</param>
        /// <param name="source">file source</param>
        public ValidationContext(TextWriter errorWriter, string source)
            : this()
        {
            this.ErrorWriter = errorWriter;
            this.Source = source;
        }

        /// <summary>
        /// Gets the error messages
        /// </summary>
        public Collection<string> ErrorMessages { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return this.ErrorMessages.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the error writer.
        /// </summary>
        private TextWriter ErrorWriter { get; set; }

        /// <summary>
        /// Displays a validation error
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="args">arguments</param>
        public void ValidationError(string message, params object[] args)
        {
            // Message is a composite format string; a literal brace in it without arguments still
            // makes string.Format throw FormatException.
            string error = string.Format(CultureInfo.CurrentCulture, message, args);
            this.ErrorMessages.Add(error);

            if (this.ErrorWriter != null)
            {
                // The "source: error CODE: message" form matches the layout many build tools parse
                // from console output.
                this.ErrorWriter.WriteLine("{0}: error CSL0000: {1}", this.Source, error);

                // Add extra blank line for making it easier to spot
                this.ErrorWriter.WriteLine();
            }
        }
    }
}
