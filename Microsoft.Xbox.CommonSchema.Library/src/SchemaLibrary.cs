namespace Microsoft.Xbox.CommonSchema.Library
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;
    using Microsoft.Xbox.CommonSchema.Library.Collection;
    using Microsoft.Xbox.CommonSchema.Library.Definition;

    /// <summary>
    /// Common schema library
    /// </summary>
    public partial class SchemaLibrary
    {
        /// <summary>
        /// XmlSerialzier for Common Schema Definition.
        /// </summary>
        private static readonly XmlSerializer SchemaSerializer = new XmlSerializer(typeof(SchemaDefinitions), SchemaDefinitions.XmlNamespace);

        /// <summary>
        /// Lazy loaded instance of schema library
        /// </summary>
        private static readonly Lazy<SchemaLibrary> LazyInstance = new Lazy<SchemaLibrary>(LoadFromAssembly);

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaLibrary" /> class.
        /// </summary>
        public SchemaLibrary()
        {
            // One collection is created per enum value, including None, so indexing Schemas by any
            // SchemaPartEnum value never throws KeyNotFoundException.
            this.Schemas = new Dictionary<SchemaPartEnum, SchemaCollection>();

            foreach (SchemaPartEnum part in Enum.GetValues(typeof(SchemaPartEnum)))
            {
                this.Schemas.Add(part, new SchemaCollection());
            }
        }

        /// <summary>
        /// Gets the singleton instance of the SchemaLibrary.
        /// </summary>
        public static SchemaLibrary Instance
        {
            get
            {
                // The first access runs LoadFromAssembly; if that throws, the Lazy caches the
                // exception and every later access rethrows it.
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// Gets the schemas.
        /// </summary>
        public Dictionary<SchemaPartEnum, SchemaCollection> Schemas { get; private set; }

        /// <summary>
        /// Gets all part b domains.
        /// </summary>
        public IEnumerable<string> AllPartBDomains
        {
            get
            {
                return this.PartBSchemas.GroupingNameVersionSchemas.Keys;
            }
        }

        /// <summary>
        /// Gets the part as schemas.
        /// </summary>
        public VersionSchemaCollection PartAsSchemas
        {
            get
            {
                VersionSchemaCollection partAsSchemas;
                // Part As schemas are all filed under the single id "As"; when none have been
                // loaded an empty, unattached collection is returned, so adding to it changes
                // nothing in the library.
                return this.Schemas[SchemaPartEnum.As].IdVersionSchemas.TryGetValue("As", out partAsSchemas) ? partAsSchemas : new VersionSchemaCollection();
            }
        }

        /// <summary>
        /// Gets the part ac schemas.
        /// </summary>
        public VersionSchemaCollection PartAcSchemas
        {
            get
            {
                VersionSchemaCollection partAcSchemas;
                // Same as PartAsSchemas: only the id "Ac" is looked up, and an empty detached
                // collection is returned when absent.
                return this.Schemas[SchemaPartEnum.Ac].IdVersionSchemas.TryGetValue("Ac", out partAcSchemas) ? partAcSchemas : new VersionSchemaCollection();
            }
        }

        /// <summary>
        /// Gets the part bschemas.
        /// </summary>
        public SchemaCollection PartBSchemas
        {
            get
            {
                return this.Schemas[SchemaPartEnum.B];
            }
        }

        /// <summary>
        /// Gets the part cschemas.
        /// </summary>
        public SchemaCollection PartCSchemas
        {
            get
            {
                return this.Schemas[SchemaPartEnum.C];
            }
        }

        /// <summary>
        /// Adds schema to collection.
        /// </summary>
        /// <param name="schema">schema object</param>
        public void AddSchema(SchemaPart schema)
        {
            // A null schema is skipped silently rather than rejected, so a deserialized definition
            // with a null entry does not stop the load.
            if (schema == null)
            {
                return;
            }

            SchemaPartEnum part = schema.Part;
            // None has a collection from the constructor, so without this check such schemas would
            // be stored silently instead of failing.
            if (part == SchemaPartEnum.None)
            {
                throw new DataException(string.Format(CultureInfo.CurrentCulture, "Schema Part {0} not supported.", schema.Part));
            }

            this.Schemas[part].Add(schema);
        }

        /// <summary>
        /// Adds schemas from the schemaStream.
        /// </summary>
        /// <param name="schemaStream">stream containing schema definition</param>
        public void AddSchemas(Stream schemaStream)
        {
            // Disposing the reader also disposes the passed stream, so callers must not use the
            // stream after this call.
            using (StreamReader reader = new StreamReader(schemaStream))
            using (XmlReader xmlReader = XmlReader.Create(reader, CreateReaderSettings()))
            {
                // Reader settings prohibit DTDs and disable entity resolution before
                // deserialization; any malformed XML surfaces as an exception from Deserialize.
                SchemaDefinitions schemaDefinitions = (SchemaDefinitions)SchemaSerializer.Deserialize(xmlReader);
                // Schemas are added one by one, so an exception part-way leaves the earlier parts
                // of the same document in the library.
                foreach (var schemaPart in schemaDefinitions.SchemaParts)
                {
                    this.AddSchema(schemaPart);
                }
            }
        }

        /// <summary>
        /// Adds schema from schemaXml
        /// </summary>
        /// <param name="schemaXml">schema definition xml</param>
        public void AddSchemas(String schemaXml)
        {
            using (StringReader reader = new StringReader(schemaXml))
            using (XmlReader xmlReader = XmlReader.Create(reader, CreateReaderSettings()))
            {
                SchemaDefinitions schemaDefinitions = (SchemaDefinitions)SchemaSerializer.Deserialize(xmlReader);
                foreach (var schemaPart in schemaDefinitions.SchemaParts)
                {
                    this.AddSchema(schemaPart);
                }
            }
        }

        /// <summary>
        /// Adds schemas from the file path.
        /// </summary>
        /// <param name="filePath">file path containing schema definition</param>
        public void AddSchemasFromFile(String filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                this.AddSchemas(stream);
            }
        }

        /// <summary>
        /// Adds schemas from list of file paths.
        /// </summary>
        /// <param name="filePaths">list of file paths.</param>
        public void AddSchemasFromFiles(IEnumerable<string> filePaths)
        {
            this.AddSchemasFromFiles(filePaths, false);
        }

        /// <summary>
        /// Adds schemas from list of file paths.
        /// </summary>
        /// <param name="filePaths">list of file paths.</param>
        /// <param name="ignoreBadFiles">if parsing should ignore bad files.</param>
        public void AddSchemasFromFiles(IEnumerable<string> filePaths, bool ignoreBadFiles)
        {
            if (filePaths == null)
            {
                throw new ArgumentNullException("filePaths");
            }

            foreach (string file in filePaths)
            {
                try
                {
                    this.AddSchemasFromFile(file);
                }
                catch (Exception)
                {
                    // With ignoreBadFiles the exception is dropped, so a bad file may still have
                    // contributed the schema parts read before it failed.
                    if (!ignoreBadFiles)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Adds schemas from the folder path.
        /// </summary>
        /// <param name="folderPath">folder path containing schema definition</param>
        public void AddSchemasFromFolder(String folderPath)
        {
            // Every file under the folder and its subfolders is read regardless of extension, and
            // the first failing file stops the load.
            this.AddSchemasFromFiles(Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Adds schemas from the folder path. 
        /// </summary>
        /// <param name="folderPath">folder path containing schema definition</param>
        /// <param name="ignoreBadFiles">determines if bad schema files should be ignored.</param>
        public void AddSchemasFromFolder(String folderPath, bool ignoreBadFiles)
        {
            this.AddSchemasFromFiles(Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories), ignoreBadFiles);
        }

        /// <summary>
        /// Fetch schema of a part and name, latest versions
        /// </summary>
        /// <param name="part">schema part</param>
        /// <param name="name">schema name </param>
        /// <returns>schema found, null if no schema found.</returns>
        public SchemaPart FetchSchemaLatestVersion(SchemaPartEnum part, string name)
        {
            // SingleOrDefault over dictionary entries yields a default pair with a null Value when
            // the name is absent, which the null check below handles; name matching is exact and
            // case-sensitive.
            VersionSchemaCollection collection = this.Schemas[part].IdVersionSchemas.SingleOrDefault(s => s.Key == name).Value;
            if (collection == null || collection.Count == 0)
            {
                return null;
            }

            return collection.FetchLatestSchema();
        }

        /// <summary>
        /// Fetch Part B schemas given a list of domains
        /// </summary>
        /// <param name="domains">list of domains</param>
        /// <returns>list of schemas</returns>
        public IEnumerable<SchemaPart> FetchPartBSchemasByDomains(string[] domains)
        {
            // Flattens domain, then name, then version so each schema version in the matching
            // domains appears once; a null array gives an empty list rather than throwing. The
            // query is deferred and reflects the library at enumeration time.
            return domains != null
                       ? this.PartBSchemas.GroupingNameVersionSchemas.Where(c => domains.Contains(c.Key))
                             .SelectMany(s => s.Value)
                             .SelectMany(s => s.Value)
                             .Select(s => s.Value)
                       : new List<SchemaPart>();
        }

        /// <summary>
        /// Creates reader settings that do not process DTDs or resolve external entities.
        /// </summary>
        /// <returns>xml reader settings</returns>
        private static XmlReaderSettings CreateReaderSettings()
        {
            return new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        }

        /// <summary>
        /// Loads the schemas built into this assembly
        /// </summary>
        /// <returns>SchemaLibrary</returns>
        private static SchemaLibrary LoadFromAssembly()
        {
            SchemaLibrary schemaLibrary = new SchemaLibrary();
            schemaLibrary.LoadFromAssembly(typeof(SchemaLibrary).Assembly);
            return schemaLibrary;
        }

        /// <summary>
        /// Load Common Schema from assembly
        /// </summary>
        /// <param name="assembly">the assembly from which to load the schema resources.</param>
        private void LoadFromAssembly(Assembly assembly)
        {
            // The extension is compared in upper case, so resources ending in ".xml", ".XML" or
            // mixed case are all picked up.
            IEnumerable<string> resources = from r in assembly.GetManifestResourceNames()
                                            where Path.GetExtension(r.ToUpperInvariant()) == ".XML".ToUpperInvariant()
                                            select r;

            foreach (string resource in resources)
            {
                try
                {
                    this.AddSchemas(assembly.GetManifestResourceStream(resource));
                }
                catch (Exception ex)
                {
                    // Wrapping names the failing resource; because this runs inside the Lazy
                    // factory, one bad embedded schema makes Instance unusable.
                    throw new DataException("Error with schema: " + resource, ex);
                }
            }
        }
    }
}
