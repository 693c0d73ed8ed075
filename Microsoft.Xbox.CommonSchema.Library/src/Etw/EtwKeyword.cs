/*
 * Describes an ETW keyword whose number lives in the mask attribute, and resolves keyword names to
 * mask strings, reserved win: names first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.CommonSchema.Library.Etw
{
    public class EtwKeyword : EtwItem
    {
        public static readonly ReadOnlyCollection<string> PredefinedNames =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "win:EventLogClassic", "win:CorrelationHint", "win:AuditSuccess", "win:AuditFailure",
                        "win:SQM", "win:WDIDiag", "win:WDIContext", "win:ResponseTime"
                    });

        /// <summary>
        /// Index i here is the mask for PredefinedNames[i]; the values are hexadecimal strings and
        /// are returned unparsed.
        /// </summary>
        public static readonly ReadOnlyCollection<string> PredefinedValues =
            new ReadOnlyCollection<string>(
                new[]
                    {
                        "0x80000000000000", // EventLogClassic
                        "0x40000000000000", // CorrelationHint 
                        "0x20000000000000", // AuditSuccess 
                        "0x10000000000000", // AuditFailure 
                        "0x8000000000000", // SQM 
                        "0x4000000000000", // WDIDiag 
                        "0x2000000000000", // WDIContext 
                        "0x1000000000000", // ResponseTime
                    });

        /// <summary>
        /// Returned by the shared NameToValue in place of Value when a matched item is an
        /// EtwKeyword, so a keyword without a mask yields null rather than its value.
        /// </summary>
        [XmlAttribute("mask")]
        public string Mask { get; set; }

        [XmlIgnore]
        public override ulong MinValue => 1;
        [XmlIgnore]
        public override ulong MaxValue => 0x800000000000;

        public static string NameToValue<T>(string targetName, IEnumerable<T> items)
            where T : EtwItem
        {
            // An unknown name, or a null name, returns "0".
            return NameToValue(targetName, items, PredefinedNames, PredefinedValues);
        }
    }
}
