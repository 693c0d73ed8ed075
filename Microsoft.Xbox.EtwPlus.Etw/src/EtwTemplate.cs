using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Manifest;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// A template element of an instrumentation manifest: the data fields of an event.
    /// </summary>
    public class EtwTemplate
    {
        [XmlAttribute("tid")]
        public string TId { get; set; }

        [XmlElement("data")]
        public Collection<EtwTemplateField> Datas { get; set; }

        /// <summary>
        /// Adds the fields of a schema part. An implicit-length field is preceded by its UInt32 count
        /// field, named as in FieldType.GetPrototype, which gives its length.
        /// </summary>
        /// <param name="schemaPart">schema part, may be null</param>
        public void AddFields(SchemaPart schemaPart)
        {
            if (schemaPart == null || schemaPart.Fields == null)
            {
                return;
            }

            foreach (SchemaField schemaField in schemaPart.Fields)
            {
                FieldType fieldType = schemaField.FetchFieldType();
                string length = null;
                if (fieldType.IsImplicitLength)
                {
                    length = schemaField.Name + "_len";
                    this.Datas.Add(new EtwTemplateField(length, FieldType.GetFieldType("UInt32"), null));
                }
                else if (fieldType.TypeEnum == FieldTypeEnum.IPv6)
                {
                    length = "16";
                }

                this.Datas.Add(new EtwTemplateField(schemaField.Name, fieldType, length));
            }
        }
    }
}
