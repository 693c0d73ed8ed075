/*
 * Lists the data types a manifest field can take, from signed and unsigned integers and floats to
 * strings, binary, GUIDs, pointers, time values and IP addresses; warning 1591 (missing XML
 * comment) is turned off for the members below.
 */
#pragma warning disable 1591

namespace Microsoft.Xbox.CommonSchema.Library.Manifest
{
    public enum FieldTypeEnum {
        
        UnicodeString,
        
        Int8,
        
        UInt8,
        
        Int16,
        
        UInt16,
        
        Int32,
        
        UInt32,
        
        Int64,
        
        UInt64,
        
        Float,
        
        Double,
        
        Boolean,
        
        Binary,
        
        GUID,
        
        Pointer,
        
        FILETIME,
        
        SYSTEMTIME,
        
        CountedUnicodeString,
        
        IPv4,
        
        IPv6,
    }
}
