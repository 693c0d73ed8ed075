using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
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
    public class NameVersionSchemaCollection : ConcurrentDictionary<string, VersionSchemaCollection>
    {
        /// <summary>
        /// Safely gets the schema by the Schema name.
        /// </summary>
        /// <param name="name">Schema name.</param>
        /// <returns>SchemaVersionCollection if the schema is found, otherwisse null</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null or does not contain any element.")]
        public VersionSchemaCollection SafeGetVersionSchemaByName(string name)
        {
            // Returns null for a missing name; no exception escapes for an unknown key.
            VersionSchemaCollection schema = null;
            if (name != null)
            {
                TryGetValue(name, out schema);
            }
            return schema;
        }

        /// <summary>
        /// Adds a new schema to the collection, if a schema with the same shortname already exists,
        /// this method will override the existing schema with the new one.
        /// </summary>
        /// <param name="schemaPart">The target schema part.</param>
        internal void Add(SchemaPart schemaPart)
        {
            // A null part is silently ignored here, unlike SchemaCollection.Add, which throws on
            // null.
            if (schemaPart == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(schemaPart.ShortName))
            {
                throw new ArgumentException("Schema Part ShortName must not be empty.");
            }

            // The new VersionSchemaCollection is allocated on every call even when the key already
            // exists. Under a race, GetOrAdd returns the single stored instance, so every caller
            // adds to the same collection.
            VersionSchemaCollection target = GetOrAdd(schemaPart.ShortName, new VersionSchemaCollection());
            target.Add(schemaPart);
        }
    }
}
