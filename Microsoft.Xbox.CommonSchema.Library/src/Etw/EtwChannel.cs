/*
 * Describes an ETW channel entry read from XML attributes and maps channel names to value strings,
 * checking the reserved names below before any caller-supplied channels.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    public class EtwChannel : EtwItem
    {
        public static readonly ReadOnlyCollection<string> PredefinedNames =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "<default>", "TraceClassic", "System", "Application", "Security"
                    });

        /// <summary>
        /// Paired with PredefinedNames by index, so both lists must keep the same length and order;
        /// "&lt;default&gt;" and "TraceClassic" both give "0".
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedValues =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "0", ////<default>
                        "0", //"TraceClassic", 
                        "8", //"System", 
                        "9", //"Application", 
                        "10", //"Security"
                    });

        [XmlAttribute("chid")]
        public string Chid { get; set; }

        [XmlAttribute("type")]
        public string ChannelType { get; set; }

        [XmlAttribute("enabled")]
        public string Enabled { get; set; }

        [XmlIgnore]
        public override ulong MinValue => 0x10;
        [XmlIgnore]
        public override ulong MaxValue => 0xff;
        public static string NameToValue<T>(string targetName, IEnumerable<T> items) 
            where T : EtwItem
        {
            // For example, "System" returns "8" from the reserved table even if a supplied channel
            // is also named "System".
            return NameToValue(targetName, items, PredefinedNames, PredefinedValues);
        }
    }
}
