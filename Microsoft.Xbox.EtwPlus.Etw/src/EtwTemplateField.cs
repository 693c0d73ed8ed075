using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Manifest;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// A data element of a template.
    /// </summary>
    public class EtwTemplateField
    {
        public EtwTemplateField()
        {
        }

        public EtwTemplateField(string name, FieldType fieldType, string length)
        {
            this.Name = name;
            this.EtxFieldType = fieldType;
            this.InType = fieldType.EtwName;
            this.Length = length;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("inType")]
        public string InType { get; set; }

        [XmlAttribute("length")]
        public string Length { get; set; }

        [XmlIgnore]
        public FieldType EtxFieldType { get; set; }

        /// <summary>
        /// Gets a value indicating whether the field's length is given by the count field before it.
        /// </summary>
        [XmlIgnore]
        public bool IsImplicitLength
        {
            get { return this.EtxFieldType != null && this.EtxFieldType.IsImplicitLength; }
        }
    }
}
