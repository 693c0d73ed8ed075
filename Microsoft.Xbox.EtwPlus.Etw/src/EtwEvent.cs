using System.Xml.Serialization;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// An event element of an instrumentation manifest.
    /// </summary>
    public class EtwEvent
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("symbol")]
        public string Symbol { get; set; }

        [XmlAttribute("template")]
        public string Template { get; set; }

        [XmlAttribute("channel")]
        public string Channel { get; set; }

        [XmlAttribute("level")]
        public string Level { get; set; }

        [XmlAttribute("opcode")]
        public string Opcode { get; set; }

        [XmlAttribute("task")]
        public string Task { get; set; }

        [XmlAttribute("keywords")]
        public string Keywords { get; set; }

        [XmlAttribute("message")]
        public string MessageId { get; set; }

        /// <summary>
        /// The event's template, for code generation; the manifest refers to it by Template.
        /// </summary>
        [XmlIgnore]
        public EtwTemplate TemplateObject { get; set; }
    }
}
