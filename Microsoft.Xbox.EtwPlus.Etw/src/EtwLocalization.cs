using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// The localization element of an instrumentation manifest: one resources element per culture.
    /// </summary>
    public class EtwLocalization
    {
        [XmlElement("resources")]
        public Collection<EtwResource> Resources { get; set; }
    }

    /// <summary>
    /// A resources element: the string table of one culture.
    /// </summary>
    public class EtwResource
    {
        [XmlAttribute("culture")]
        public string Culture { get; set; }

        [XmlArray("stringTable")]
        [XmlArrayItem("string")]
        public Collection<EtwString> StringTable { get; set; }
    }

    /// <summary>
    /// A string of a string table, referred to as $(string.Id).
    /// </summary>
    public class EtwString
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
