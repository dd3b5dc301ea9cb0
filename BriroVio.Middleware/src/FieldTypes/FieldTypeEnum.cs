/*
 * Identifies a field value's type as a 16-bit code, labelled through EnumDescription and reported
 * by IFieldType.Type. Codes run by position from FieldTypeDate at 0 to FieldTypeCrcBlob at 12;
 * FieldTypeUnknown is 13 and NumberOfFieldTypes is 14.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    public enum FieldTypeEnum : short
    {
        [EnumDescription("Date")]
        FieldTypeDate,
        [EnumDescription("")]
        FieldTypeTime,
        [EnumDescription("DateTime")]
        FieldTypeDateTime,
        [EnumDescription("SInt")]
        FieldTypeSInt,
        [EnumDescription("UInt")]
        FieldTypeUInt,
        [EnumDescription("Rational")]
        FieldTypeRational,
        [EnumDescription("TRational")]
        FieldTypeTRational,
        [EnumDescription("TextString")]
        FieldTypeTextString,
        [EnumDescription("TextArray")]
        FieldTypeTextArray,
        [EnumDescription("BinaryString")]
        FieldTypeBinaryString,
        [EnumDescription("BinaryArray")]
        FieldTypeBinaryArray,
        [EnumDescription("Blob")]
        FieldTypeBlob,
        [EnumDescription("CrcBlob")]
        FieldTypeCrcBlob,
        [EnumDescription("Unknown")]
        FieldTypeUnknown, 
        NumberOfFieldTypes,

        // Lowest and highest type ids of a serialized field.
        AsciiLong = FieldTypeDate,
        /// <summary>
        /// Equals 12, so a range from AsciiLong to this value takes in neither FieldTypeUnknown nor
        /// the count.
        /// </summary>
        UnsignedLongLong = FieldTypeCrcBlob
    };
}
