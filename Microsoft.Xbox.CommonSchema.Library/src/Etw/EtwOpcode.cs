/*
 * Describes an ETW opcode and resolves opcode names to value strings, trying the reserved win:
 * names first and then the supplied items' Name attributes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    public class EtwOpcode : EtwItem
    {
        public static readonly ReadOnlyCollection<string> PredefinedNames =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "<default>", "win:Info", "win:Start", "win:Stop", "win:DC_Start", "win:DC_Stop", "win:Extension", "win:Reply", "win:Resume", "win:Suspend", "win:Send", "win:Receive"
                    });

        /// <summary>
        /// Each entry belongs to the name at the same index, so inserting or reordering one list
        /// without the other shifts every later mapping; "win:Receive" is "240", not the next
        /// number in sequence.
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedValues =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "0", //"<default>", 
                        "0", //"win:Info", 
                        "1", //"win:Start", 
                        "2", //"win:Stop", 
                        "3", //"win:DC_Start", 
                        "4", //"win:DC_Stop", 
                        "5", //"win:Extension", 
                        "6", //"win:Reply", 
                        "7", //"win:Resume", 
                        "8", //"win:Suspend", 
                        "9", //"win:Send",
                        "240" //"win:Receive"
                    });

        [XmlIgnore]
        public override ulong MinValue => 0x0A;
        [XmlIgnore]
        public override ulong MaxValue => 0xef;
        public static string NameToValue<T>(string targetName, IEnumerable<T> items) 
            where T : EtwItem
        {
            // The generic items can be any EtwItem type; names are compared exactly, so
            // "win:start" misses the reserved table and falls through to the items.
            return NameToValue(targetName, items, PredefinedNames, PredefinedValues);
        }
    }
}
