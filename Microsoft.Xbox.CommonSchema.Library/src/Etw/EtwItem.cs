using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    /// <summary>
    /// Base for the named event-tracing items. Value and the other attributes are kept as raw XML
    /// strings, with no numeric parsing here.
    /// </summary>
    public abstract class EtwItem
    {
        [XmlIgnore]
        public abstract ulong MinValue { get; }
        [XmlIgnore]
        public abstract ulong MaxValue { get; }

        [XmlAttribute("messageText")]
        public string MessageText { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("symbol")]
        public string Symbol { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("message")]
        public string MessageId { get; set; }

        /// <summary>
        /// Resolves a name to its value string. Reserved names win over user items with the same
        /// name. Every miss returns "0", so "not found" looks the same as a reserved zero value.
        /// </summary>
        public static string NameToValue<T>(string targetName, IEnumerable<T> items, ReadOnlyCollection<string> predefinedNames, ReadOnlyCollection<string> predefinedValues)
            where T : EtwItem
        {
            // Bailout if user either does not supply a task id / name or if no predefined name/value 
            // pairs are found
            if (targetName == null
                || predefinedNames == null
                || predefinedValues == null)
            {
                return "0";
            }

            //
            // Try to find the task id in the prefined names and values collection.
            //
            for (int i = 0; i < predefinedNames.Count; i++)
            {
                // The match is ordinal and case-sensitive, and the first hit wins.
                if (predefinedNames[i] == targetName)
                {
                    return predefinedValues[i];
                }
            }

            // Bailout if no item collection exists
            if (items == null)
            {
                return "0";
            }

            foreach (var item in items)
            {
                if (item.Name == targetName)
                {
                    //
                    // A speical case is for keywords which uses Mask instead of Value.
                    //
                    var etwKeyword = item as EtwKeyword;
                    // Keywords are looked up by Mask, not Value, and a null Mask is returned as it
                    // is. Among user items the first match wins.
                    return etwKeyword != null ? etwKeyword.Mask : item.Value;
                }
            }

            return "0";
        }

        public EtwItem Clone()
        {
            // A shallow copy; since all members are strings, the clone shares no mutable state.
            return (EtwItem)MemberwiseClone();
        }
    }
}
