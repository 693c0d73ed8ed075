using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Etw;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// A provider element of an instrumentation manifest.
    /// </summary>
    public class EtwProvider
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("guid")]
        public string Guid { get; set; }

        [XmlAttribute("symbol")]
        public string Symbol { get; set; }

        [XmlAttribute("resourceFileName")]
        public string ResourceFileName { get; set; }

        [XmlAttribute("messageFileName")]
        public string MessageFileName { get; set; }

        /// <summary>
        /// Not part of the instrumentation manifest schema, so it is not written.
        /// </summary>
        [XmlIgnore]
        public string ProjectionNamespace { get; set; }

        [XmlArray("events")]
        [XmlArrayItem("event")]
        public Collection<EtwEvent> Events { get; set; }

        [XmlArray("levels")]
        [XmlArrayItem("level")]
        public Collection<EtwLevel> Levels { get; set; }

        [XmlArray("tasks")]
        [XmlArrayItem("task")]
        public Collection<EtwTask> Tasks { get; set; }

        [XmlArray("opcodes")]
        [XmlArrayItem("opcode")]
        public Collection<EtwOpcode> Opcodes { get; set; }

        /// <summary>
        /// User channels are channel elements; predefined channels that events use are importChannel elements.
        /// </summary>
        [XmlArray("channels")]
        [XmlArrayItem("channel", typeof(EtwChannel))]
        [XmlArrayItem("importChannel", typeof(EtwImportChannel))]
        public Collection<EtwItem> Channels { get; set; }

        [XmlArray("keywords")]
        [XmlArrayItem("keyword")]
        public Collection<EtwKeyword> Keywords { get; set; }

        [XmlArray("templates")]
        [XmlArrayItem("template")]
        public Collection<EtwTemplate> Templates { get; set; }

        /// <summary>
        /// Imports a predefined channel that an event names, once; a channel already listed adds nothing.
        /// </summary>
        /// <param name="name">channel name</param>
        public void AddImportChannel(string name)
        {
            if (!EtwChannel.PredefinedNames.Contains(name) || (this.Channels != null && this.Channels.Any(c => c.Name == name)))
            {
                return;
            }

            if (this.Channels == null)
            {
                this.Channels = new Collection<EtwItem>();
            }

            this.Channels.Add(new EtwImportChannel { Name = name, Chid = name });
        }
    }
}
