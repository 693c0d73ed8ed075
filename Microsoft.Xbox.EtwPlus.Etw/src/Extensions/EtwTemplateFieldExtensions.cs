using Microsoft.Xbox.CommonSchema.Library.Manifest;
using Microsoft.Xbox.EtwPlus.Etw;

namespace Microsoft.Xbox.EtwPlus.Extensions
{
    /// <summary>
    /// How template fields are handed to the XSAPI in-game event calls.
    /// </summary>
    public static class EtwTemplateFieldExtensions
    {
        /// <summary>
        /// Numeric fields go into the event's measurements; every other field is a property.
        /// </summary>
        public static bool IsXsapiMeasurement(this EtwTemplateField field)
        {
            switch (field.EtxFieldType.TypeEnum)
            {
                case FieldTypeEnum.Int8:
                case FieldTypeEnum.UInt8:
                case FieldTypeEnum.Int16:
                case FieldTypeEnum.UInt16:
                case FieldTypeEnum.Int32:
                case FieldTypeEnum.UInt32:
                case FieldTypeEnum.Int64:
                case FieldTypeEnum.UInt64:
                case FieldTypeEnum.Float:
                case FieldTypeEnum.Double:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The expression that hands the field's parameter on in the given flavour's generated code.
        /// The C flavour streams values into JSON text, so its strings and GUIDs are quoted.
        /// </summary>
        public static string GetXsapiParameterReference(this EtwTemplateField field, EtwManifest.XSAPI_Ver version)
        {
            string value;
            switch (field.EtxFieldType.TypeEnum)
            {
                case FieldTypeEnum.GUID:
                    value = "__eventvalue_StringFromGuid(" + field.Name + ")";
                    break;
                case FieldTypeEnum.UnicodeString:
                case FieldTypeEnum.CountedUnicodeString:
                    if (version == EtwManifest.XSAPI_Ver.XSAPI_CPP)
                    {
                        return field.Name;
                    }

                    if (version == EtwManifest.XSAPI_Ver.XSAPI_WinRT)
                    {
                        return "ref new Platform::String(" + field.Name + ")";
                    }

                    value = "__eventvalue_StringFromWString(" + field.Name + ")";
                    break;
                default:
                    return field.Name;
            }

            return version == EtwManifest.XSAPI_Ver.XSAPI_C ? "\"\\\"\" << " + value + " << \"\\\"\"" : value;
        }
    }
}
