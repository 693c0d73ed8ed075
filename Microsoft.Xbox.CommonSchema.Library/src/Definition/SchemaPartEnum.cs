/*
 * Lists the kinds of schema part; None marks a missing or unrecognized name.
 */
namespace Microsoft.Xbox.CommonSchema.Library.Definition
{
    public enum SchemaPartEnum
    {
        None,
        Ac,
        As,
        B,
        C
    }
}
