/*
 * Describes an ETW level and converts level names to value strings, matching the reserved win:
 * names by exact, case-sensitive comparison before caller-supplied levels.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    public class EtwLevel : EtwItem
    {
        public static readonly ReadOnlyCollection<string> PredefinedNames =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "<default>", "win:LogAlways", "win:Critical", "win:Error", "win:Warning", "win:Informational", "win:Verbose"
                    });

        /// <summary>
        /// Aligned by index with PredefinedNames; "win:Warning", the fifth name, gives "3", and
        /// "&lt;default&gt;" and "win:LogAlways" both give "0".
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedValues =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "0", //"<default>", 
                        "0", //"win:LogAlways", 
                        "1", //"win:Critical", 
                        "2", //"win:Error", 
                        "3", //"win:Warning", 
                        "4", //"win:Informational", 
                        "5", //"win:Verbose"
                    });

        [XmlIgnore]
        public override ulong MinValue => 0x10;
        [XmlIgnore]
        public override ulong MaxValue => 0xff;
        public static string NameToValue<T>(string targetName, IEnumerable<T> items) 
            where T : EtwItem
        {
            // Because a miss also returns "0", a result of "0" does not tell an unknown name from
            // "<default>".
            return NameToValue(targetName, items, PredefinedNames, PredefinedValues);
        }
    }
}
