namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// The platform that generated headers are written for: ETW+ or bare ETW, in user or kernel mode.
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Gets or sets a value indicating whether events go straight to ETW instead of through ETW+.
        /// </summary>
        public bool UseBareEtw { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the headers are for kernel mode (EtwRegister, EtwWrite).
        /// </summary>
        public bool IsKernelMode { get; set; }
    }
}
