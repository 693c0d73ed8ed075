using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Xbox.CommonSchema.Library.Definition;

// Implementation notes:
//  There are two additional collection types made for SchemaParts:
//      1. A collection organized using ShortName (IdVersionSchemas).
//      2. A special dictionary of dictionaries based on GroupingName, then ShortName.
//
// Since we are implementing the tool in C#, we are choosing to use a thread-safe implementation for the SchemaCollection.

namespace Microsoft.Xbox.CommonSchema.Library.Collection
{
    /// <summary>
    /// An implementation of concurrent dictionary for easily querying the manifest's schemas.
    /// </summary>
    public class SchemaCollection : IEnumerable<SchemaPart>
    {
        /// <summary>
        /// Construct a schema collection.
        /// </summary>
        public SchemaCollection()
        {
            // By default, C# concurrent dictionary uses the cores for heuristics.

            // Initialize the grouping name dictionary.
            this.GroupingNameVersionSchemas = new ConcurrentDictionary<string, NameVersionSchemaCollection>();

            // Initialzie the ID version dictionary.
            this.IdVersionSchemas = new ConcurrentDictionary<string, VersionSchemaCollection>();
        }

        /// <summary>
        /// A retreival dictionary based on GroupingName that is backed by NameVersionSchemaCollection, that is based
        /// on the ShortName field, backed by schema's Version field.
        /// </summary>
        public ConcurrentDictionary<string, NameVersionSchemaCollection> GroupingNameVersionSchemas { get; private set; }

        /// <summary>
        /// A retreival dictionary based on schema's Name field, that is backed by VersionSchemaCollection, that is
        /// based on schema's Version field.
        /// </summary>
        public ConcurrentDictionary<string, VersionSchemaCollection> IdVersionSchemas { get; private set; }

        /// <summary>
        /// Safely gets the schema based the provided combination of grouping name key, schema name key
        /// and schema version key.
        /// </summary>
        /// <param name="groupingName">Target grouping name.</param>
        /// <param name="name">Target schema name.</param>
        /// <param name="version">Target schema version.</param>
        /// <returns>SchemaPart if the combination is sucessfully found, otherwise null.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        public SchemaPart SafeGetSchemaByGroupingNameVersion(string groupingName, string name, string version)
        {
            // Resolves three levels of lookup; a miss at any level returns null rather than
            // throwing.
            NameVersionSchemaCollection nameVersionCollection;
            if (groupingName != null && this.GroupingNameVersionSchemas.TryGetValue(groupingName, out nameVersionCollection))
            {
                VersionSchemaCollection versionCollection = nameVersionCollection.SafeGetVersionSchemaByName(name);
                return versionCollection != null ? versionCollection.SafeGetSchemaByVersion(version) : null;
            }

            return null;
        }

        /// <summary>
        /// Safely gets the latest schema based the provided combination of grouping name key and schema name key.
        /// This method assumes the latest version is the highest Version number in the collection.
        /// </summary>
        /// <param name="groupingName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        public SchemaPart SafeGetLatestSchemaByGroupingName(string groupingName, string name)
        {
            NameVersionSchemaCollection nameVersionCollection;
            if (groupingName != null && this.GroupingNameVersionSchemas.TryGetValue(groupingName, out nameVersionCollection))
            {
                VersionSchemaCollection versionCollection = nameVersionCollection.SafeGetVersionSchemaByName(name);
                // Picks the highest version using VersionSchemaCollection's numeric-or-ordinal
                // rule.
                return versionCollection != null ? versionCollection.FetchLatestSchema() : null;
            }

            return null;
        }

        /// <summary>
        /// Safely gets the schema based the provided combination of schema name key and schema version key.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        public SchemaPart SafeGetSchemaByIdVersion(string name, string version)
        {
            VersionSchemaCollection versionCollection;
            // IdVersionSchemas is keyed by UniqueName, so the name passed here must be the unique
            // name, not the short name.
            return name != null && this.IdVersionSchemas.TryGetValue(name, out versionCollection) ? versionCollection.SafeGetSchemaByVersion(version) : null;
        }

        /// <summary>
        /// Safely gets the schema based the provided combination of schema name key.
        /// This method assumes the latest version is the highest Version number in the collection.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "TryGetValue will not throw any exception if the key is null, missing or has no elements.")]
        public SchemaPart SafeGetLatestSchemaById(string name)
        {
            VersionSchemaCollection versionCollection;
            return name != null && this.IdVersionSchemas.TryGetValue(name, out versionCollection) ? versionCollection.FetchLatestSchema() : null;
        }

        /// <summary>
        /// This method returns an enumerable collection of SchemaParts by retrieving the most
        /// up-to-date versions of all the shortname/schema pair in the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SchemaPart> FetchAllLatestVersions()
        {
            // Single matches by ordinal string equality against MaxVersion, which is always one
            // of the stored versions.
            return
                from schemas in this.IdVersionSchemas.Values
                select schemas.Values.Single(s =>s.Version == schemas.MaxVersion);
        }

        /// <inheritdoc />
        public IEnumerator<SchemaPart> GetEnumerator()
        {
            // Flattens every version of every schema, so one schema appears once for each stored
            // version. The order follows the concurrent dictionaries and is not fixed.
            return (from s in this.IdVersionSchemas from pair in s.Value select pair.Value).GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (from s in this.IdVersionSchemas from pair in s.Value select pair.Value).GetEnumerator();
        }

        /// <summary>
        /// Add a new schema to one of the SchemaCollection's internal read-only dictionaries.
        /// 
        /// This method will also handle/sort schema by its Group name and UniqueName.
        /// </summary>
        /// <param name="schema"></param>
        internal void Add(SchemaPart schema)
        {
            // Null is rejected here but tolerated by the nested collections' Add; callers going
            // through this method always see the exception.
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            if (schema.UniqueVersionedName == null)
            {
                throw new ArgumentException("Schema does not contain enough information to be uniquely identified");
            }

            if (string.IsNullOrEmpty(schema.Version))
            {
                throw new ArgumentException("Schema Version must not be empty.");
            }

            // First, we add the schema to the Name/Version dictionary.
            var nameLookup = this.IdVersionSchemas.GetOrAdd(schema.UniqueName, new VersionSchemaCollection());
            // An index keyed by UniqueName. A part with the same version replaces the earlier one.
            nameLookup.Add(schema);

            // Second, add the schema to the Grouping/Version dictionary, if the schema has grouping name.
            if (!string.IsNullOrEmpty(schema.GroupingName))
            {
                // Schemas without a GroupingName are reachable only through IdVersionSchemas. Both
                // index updates are separate steps, so the pair is not updated atomically.
                var groupingLookup = this.GroupingNameVersionSchemas.GetOrAdd(schema.GroupingName, new NameVersionSchemaCollection());
                groupingLookup.Add(schema);
            }
        }
    }
}
