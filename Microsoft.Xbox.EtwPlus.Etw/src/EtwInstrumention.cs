using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// The instrumentation element of an instrumentation manifest: the providers under its events element.
    /// </summary>
    public class EtwInstrumention
    {
        [XmlArray("events")]
        [XmlArrayItem("provider")]
        public Collection<EtwProvider> Providers { get; set; }
    }
}
