/*
 * Describes an ETW task and maps task names to value strings, with two reserved names that both
 * resolve to "0".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    public class EtwTask : EtwItem
    {
        /// <summary>
        /// Predefined/reserved etw task names.
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedNames =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "<default>", "win:None"
                    });

        /// <summary>
        /// Index-aligned with PredefinedNames above; both lists must stay the same length.
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedValues =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "0", //"<default>", 
                        "0", //"win:None", 
                    });

        [XmlIgnore]
        public override ulong MinValue => 1;
        [XmlIgnore]
        public override ulong MaxValue => 0xffff;
        public static string NameToValue<T>(string targetName, IEnumerable<T> items) 
            where T : EtwItem
        {
            // A task named "win:None" among the items is never reached, since the reserved table
            // is checked first and returns "0".
            return NameToValue(targetName, items, PredefinedNames, PredefinedValues);
        }
    }
}
