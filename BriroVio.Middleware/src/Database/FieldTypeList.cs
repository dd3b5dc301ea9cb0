/*
 * Describes each DatabaseFieldType with a display name, whether its stored length varies, whether
 * it holds string data, and a short type code. Both lookups index the array directly with the
 * enum's integer value and do no search, so row i must describe the enum member whose value is i.
 * UnmanagedFieldList relies on the variable-length flag to reject fields it cannot lay out.
 */
namespace BriroVio.Middleware.Database
{
	using global::System;

	// must line up with database.h DatabaseFieldType
	public class FieldTypeList
	{
		private class FieldType
		{
			public FieldType(DatabaseFieldType type, string name, bool isVariableLength, bool isString, short fieldType)
			{
				Type = type;
				Name = name;
				IsVariableLength = isVariableLength;
				IsString = isString;
				FldType = fieldType;
			}

			public String Name;
			public bool IsVariableLength;
			public bool IsString;
			public DatabaseFieldType Type;
			public short FldType;
		}

		/// <summary>
		/// Order is significant: IsVariableLengthField(TypeBlob) simply reads row (int)TypeBlob, so
		/// inserting or moving a row silently gives every later enum value another type's flags.
		/// </summary>
		private static FieldType[] fieldTypeList = {
			new FieldType( DatabaseFieldType.TypeNone,             "None",       false, false, 13 ),
			new FieldType( DatabaseFieldType.TypeBinaryArray,      "BinaryArray", false, true,  10 ),
			new FieldType( DatabaseFieldType.TypeBinaryString,     "BinaryString",true,  true,  9 ),
			new FieldType( DatabaseFieldType.TypeBitmap,           "Bitmap",      false, false, 13 ),
			new FieldType( DatabaseFieldType.TypeBlob,             "Blob",        true,  false, 11 ),
			new FieldType( DatabaseFieldType.TypeDate,             "Date",        false, false, 0 ),
			new FieldType( DatabaseFieldType.TypeDateTime,         "DateTime",    false, false, 2 ),
			new FieldType( DatabaseFieldType.TypePointer,          "Pointer",     false, false, 13 ),
			new FieldType( DatabaseFieldType.TypeRational,         "Rational",    true,  false, 5 ),
			new FieldType( DatabaseFieldType.TypeSignedIntegral,   "SInt",        false, false, 3 ),
			new FieldType( DatabaseFieldType.TypeTextArray,        "TextArray",   false, true,  8 ),
			new FieldType( DatabaseFieldType.TypeTextString,       "TextString",  true,  true,  7 ),
			new FieldType( DatabaseFieldType.TypeTime,             "Time",        false, false, 1 ),
			new FieldType( DatabaseFieldType.TypeTrational,        "TRational",   true,  false, 6 ),
			new FieldType( DatabaseFieldType.TypeUnsignedIntegral, "UInt",        false, false, 4 ),
			new FieldType( DatabaseFieldType.TypeBoolean,          "Boolean",     false, false, 13 ),
			new FieldType( DatabaseFieldType.TypeCrcBlob,          "CrcBlob",     true,  false, 12 )
		};

		/// <summary>
		/// An enum value beyond the last row makes the array access throw IndexOutOfRangeException.
		/// </summary>
		public static bool IsVariableLengthField( DatabaseFieldType type )
		{
			return fieldTypeList[(int)type].IsVariableLength;
		}

		public static bool IsStringField( DatabaseFieldType type )
		{
			return fieldTypeList[(int)type].IsString;
		}
	}
}
