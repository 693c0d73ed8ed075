using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Definition
{
    using System.Xml;

    /// <summary>
    /// An instrumentation manifest definition of an the Xbox Common Schema. One of the key template
    /// for generate instrumentation manifest for a product manifest for consumption. This provides a means
    /// to share schemas that are commonly use throughout the whole organization.
    /// </summary>
    [XmlRoot("Instrumentation")]
    public class SchemaDefinitions
    {
        /// <summary>
        /// The default xml namespace of a schema definition document.
        /// </summary>
        public const string XmlNamespace = "http://schemas.microsoft.com/xbox/instrumentation/1";

        /// <summary>
        /// The xml serializer for parsing the Xsd.
        /// </summary>
        public static readonly XmlSerializer SchemaSerializer = new XmlSerializer(typeof(SchemaDefinitions), XmlNamespace);

        /// <summary>
        /// Construct a SchemaDefinitions.
        /// </summary>
        public SchemaDefinitions()
        {
            this.SchemaParts = new Collection<SchemaPart>();
        }

        /// <summary>
        /// Gets or sets the instrumentation manifest data for the schema.
        /// </summary>
        [XmlElement("SchemaPart")]
        public Collection<SchemaPart> SchemaParts { get; set; }

        /// <summary>
        /// Deserializes the Xsd file.
        /// </summary>
        /// <param name="filePath">The xsd file path.</param>
        /// <returns>An instance of SchemaDefinitions.</returns>
        public static SchemaDefinitions Deserialize(string filePath)
        {
            // Prohibits DTDs and uses no resolver, so the reader processes no DTD and fetches no
            // external entities. Missing files and bad XML surface as exceptions.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (FileStream fileStream = File.OpenRead(filePath))
            using (XmlReader reader = XmlReader.Create(fileStream, settings))
            {
                // The document must use the serializer's default namespace, or the root element is
                // not recognized.
                return (SchemaDefinitions)SchemaSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the Xsd file.
        /// </summary>
        /// <param name="filePath">The Target file path.</param>
        public void Serialize(string filePath)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Writes the metadata namespace with a "meta" prefix. File.Create overwrites any
            // existing file.
            ns.Add("meta", "http://schemas.microsoft.com/xbox/instrumentation/1/metadata");
            using (FileStream fileStream = File.Create(filePath))
            {
                SchemaSerializer.Serialize(fileStream, this, ns);
            }
        }

        /// <summary>
        /// Adds a new schema using the short name and version as the identifier for checking for duplicates.
        /// 
        /// Schema does the following checks for adding and updating schema:
        /// Checks if short name and version already exists,
        /// If found, the particular SchemaPart is updated, otherwise it is added as a new SchemaPart.
        /// </summary>
        /// <param name="schemaToAdd">A SchemaPart with Short Name and Versions specified. The collection will be updated.</param>
        public void AddSchemaByShortNameVersion(SchemaPart schemaToAdd)
        {
            if (schemaToAdd == null)
            {
                throw new ArgumentNullException("schemaToAdd");
            }

            // This checks for whitespace, while the collection classes only check for empty, so "
            // " passes there but not here.
            if (string.IsNullOrWhiteSpace(schemaToAdd.ShortName) || string.IsNullOrWhiteSpace(schemaToAdd.Version))
            {
                throw new ArgumentException("schemaToAdd must have valid ShortName and Version");
            }

            // SingleOrDefault throws if the list already holds duplicate ShortName/Version pairs,
            // which can happen through deserialization or direct edits of SchemaParts.
            SchemaPart schemaPart = this.SchemaParts.SingleOrDefault(s => s.ShortName == schemaToAdd.ShortName && s.Version == schemaToAdd.Version);

            if (schemaPart == null)
            {
                this.SchemaParts.Add(schemaToAdd);
            }
            else
            {
                // Only Fields and Description are copied. Other properties of the existing part
                // are kept, and schemaToAdd itself is not stored.
                schemaPart.Fields = schemaToAdd.Fields;
                schemaPart.Description = schemaToAdd.Description;
            }
        }
    }
}
