using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Xbox.CommonSchema.Library.Definition;

namespace Microsoft.Xbox.CommonSchema.Library.Collection
{
    /// <summary>
    /// A concurrent dictionary wrapper for SchemaParts to ease dealing with multi-schema retrieval
    /// scenarios.
    ///
    /// It simplifies the dictionary usage when retrieving schemas by Name/Version instead of by UniqueNames.
    ///
    /// Because GroupingName field is not guaranteed to be unique Microsoft-wide, as such,
    /// it is possible that a GroupingName can actually refer to two distinct schemas (Short Name and Version pair).
    ///
    /// In that case, the consumer needs to decide which one to actually use. 
    /// </summary>
    [Serializable]
    public class VersionSchemaCollection : ConcurrentDictionary<string, SchemaPart>
    {
        /// <summary>
        /// A cached result of MaxVersion. It is cleared on every Add through this class; entries
        /// added through the base dictionary's own methods do not clear it.
        /// </summary>
        private string maxVersion;

        /// <summary>
        /// Guards maxVersion, so a maximum computed before an Add is never cached after it.
        /// </summary>
        private readonly object maxVersionLock = new object();

        /// <summary>
        /// Gets all schemas that has the same name.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SchemaPart> AllVersions => 
            this.Values;

        /// <summary>
        /// Gets the Max version based on the schema's Version field. Note that if schema's version field cannot be
        /// converted to numerical value, the max version will be determined based on alphanumeric results.
        /// </summary>
        public string MaxVersion
        {
            get 
            { 
                lock (this.maxVersionLock)
                {
                    if(this.Count > 0 && this.maxVersion == null)
                    {
                        int temp;
                        // The numeric comparison applies only if every version parses as an int. A
                        // single non-numeric version switches the whole set to ordinal string order,
                        // where "10" < "9".
                        if(this.Values.All((s) => int.TryParse(s.Version, out temp)))
                        {
                            // Stored as the key of the numerically highest version. For versions "2"
                            // and "010", the result is "010".
                            this.maxVersion = this.Values.MaxBy((m) => int.Parse(m.Version)).Version;
                        }
                        else
                        {
                            // The ordinal string maximum: for "1.2" and "1.10", this yields "1.2".
                            this.maxVersion = this.Values.Max((m) => m.Version);
                        }
                    }

                    return this.maxVersion;
                }
            }
        }

        /// <summary>
        /// Gets the latest schema based on the max version. If the collection is empty, this method returns null.
        /// If the collection only contains one schema, this method returns the single schema.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null or does not contain any element.")]
        public SchemaPart FetchLatestSchema()
        {
            if (this.Count == 0)
            {
                return null;
            }

            if (this.Count == 1)
            {
                return this.First().Value;
            }

            return this[this.MaxVersion];
        }

        /// <summary>
        /// Safely gets the schema by the provided, usually derivced from the Version field for SchemaPart.
        /// </summary>
        /// <param name="version">Target schema version.</param>
        /// <returns>SchemaPart if a schema if found with the specified version, otherwise null.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null or does not contain any element.")]
        public SchemaPart SafeGetSchemaByVersion(string version)
        {
            SchemaPart schemaPart = null;
            if (version != null)
            {
                TryGetValue(version, out schemaPart);
            }
            return schemaPart;
        }

        /// <summary>
        /// Adds a new schema to the collection, if a schema with the same version already exists,
        /// this method will override the existing schema with the new one.
        /// </summary>
        /// <param name="schema">The target schema part.</param>
        internal void Add(SchemaPart schema)
        {
            if (schema == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(schema.Version))
            {
                throw new ArgumentException("Schema Version must not be empty.");
            }

            // Last writer wins for a repeated version. The cache is reset under the same lock as
            // MaxVersion, so no maximum computed before the write stays cached after it.
            this.AddOrUpdate(schema.Version, schema, (v, eventSchema) => schema);
            lock (this.maxVersionLock)
            {
                this.maxVersion = null;
            }
        }
    }
}
