using Microsoft.Xbox.CommonSchema.Library.Etw;

namespace Microsoft.Xbox.EtwPlus.Etw
{
    /// <summary>
    /// An importChannel element: a predefined channel that the provider's events write to.
    /// </summary>
    public class EtwImportChannel : EtwChannel
    {
    }
}
