/*
 * Lists the kinds of field a database record can hold, each tagged with a text label through
 * EnumDescription. Values are numbered by position from TypeNone at 0, so inserting a member
 * anywhere but just before NumberOfFieldTypes renumbers every member after it.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Database
{
    /// <summary>
    /// defines database field types
    /// </summary>
    public enum DatabaseFieldType
    {
        [EnumDescription("None")]
        TypeNone, 
        [EnumDescription("BinaryArray")]
        TypeBinaryArray, 
        [EnumDescription("BinaryString")]
        TypeBinaryString, 
        [EnumDescription("Bitmap")]
        TypeBitmap, 
        [EnumDescription("Blob")]
        TypeBlob, 
        [EnumDescription("Date")]
        TypeDate, 
        [EnumDescription("DateTime")]
        TypeDateTime, 
        [EnumDescription("Pointer")]
        TypePointer, 
        [EnumDescription("Rational")]
        TypeRational, 
        [EnumDescription("SInt")]
        TypeSignedIntegral, 
        [EnumDescription("TextArray")]
        TypeTextArray, 
        [EnumDescription("TextString")]
        TypeTextString, 
        [EnumDescription("Time")]
        TypeTime, 
        [EnumDescription("TRational")]
        TypeTrational, 
        [EnumDescription("UInt")]
        TypeUnsignedIntegral, 
        [EnumDescription("Boolean")]
        TypeBoolean, 
        [EnumDescription("CrcBlob")] 
        TypeCrcBlob, 
        /// <summary>
        /// Count sentinel: its value, 17, equals the number of members above it, and its label is
        /// empty.
        /// </summary>
        [EnumDescription("")]
        NumberOfFieldTypes
    }
}
