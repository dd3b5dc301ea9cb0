/*
 * Maps a field-type enum value to a new concrete field object, either empty (Create) or copied
 * from an existing field (Clone). Both methods use the same switch over the enum, so the two lists
 * must stay in step when a type is added. Unknown values return null, so callers must check the
 * result.
 */
using System;
using System.Net.Sockets;
using System.Security.Principal;
namespace BriroVio.Middleware.FieldTypes
{
	/// <summary>
	/// Field type factory for creating concrete field types
	/// using <see cref="FieldTypeEnum"/> identifiers.
	/// </summary>
	public class FieldTypeFactory
	{
		/// <summary>
		/// Always returns the one factory stored in the static field below.
		/// </summary>
		public static FieldTypeFactory Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Private, so code outside the class can only reach the factory through Instance.
		/// </summary>
		private FieldTypeFactory()
		{
		}

		/// <summary>
		/// Each call returns a new object. A value the switch does not list, such as an
		/// out-of-range integer cast to the enum, yields null rather than an exception.
		/// </summary>
		public IFieldType Create(FieldTypeEnum fieldType)
		{
			switch (fieldType)
			{
			case FieldTypeEnum.FieldTypeDate:
				return new Date();
			case FieldTypeEnum.FieldTypeTime:
				return new Time();
			case FieldTypeEnum.FieldTypeDateTime:
				return new DateTime();
			case FieldTypeEnum.FieldTypeSInt:
				return new SInt();
			case FieldTypeEnum.FieldTypeUInt:
				return new UInt();
			case FieldTypeEnum.FieldTypeRational:
				return new Rational();
			case FieldTypeEnum.FieldTypeTRational:
				return new TRational();
			case FieldTypeEnum.FieldTypeTextString:
				return new TextString();
			case FieldTypeEnum.FieldTypeTextArray:
				return new TextArray();
			case FieldTypeEnum.FieldTypeBinaryString:
				return new BinaryString();
			case FieldTypeEnum.FieldTypeBinaryArray:
				return new BinaryArray();
			case FieldTypeEnum.FieldTypeBlob:
				return new Blob();
			case FieldTypeEnum.FieldTypeCrcBlob:
				return new CrcBlob();
			default:
				return null;
			}
		}

		/// <summary>
		/// Picks the class from fieldType.Type, not from the argument's runtime class, and passes
		/// the source to that class's constructor. A null argument throws when Type is read.
		/// </summary>
		public IFieldType Clone(IFieldType fieldType)
		{
			switch (fieldType.Type)
			{
			case FieldTypeEnum.FieldTypeDate:
				return new Date(fieldType);
			case FieldTypeEnum.FieldTypeTime:
				return new Time(fieldType);
			case FieldTypeEnum.FieldTypeDateTime:
				return new DateTime(fieldType);
			case FieldTypeEnum.FieldTypeSInt:
				return new SInt(fieldType);
			case FieldTypeEnum.FieldTypeUInt:
				return new UInt(fieldType);
			case FieldTypeEnum.FieldTypeRational:
				return new Rational(fieldType);
			case FieldTypeEnum.FieldTypeTRational:
				return new TRational(fieldType);
			case FieldTypeEnum.FieldTypeTextString:
				return new TextString(fieldType);
			case FieldTypeEnum.FieldTypeTextArray:
				return new TextArray(fieldType);
			case FieldTypeEnum.FieldTypeBinaryString:
				return new BinaryString(fieldType);
			case FieldTypeEnum.FieldTypeBinaryArray:
				return new BinaryArray(fieldType);
			case FieldTypeEnum.FieldTypeBlob:
				return new Blob(fieldType);
			case FieldTypeEnum.FieldTypeCrcBlob:
				return new CrcBlob(fieldType);
			default:
				return null;
			}
		}
		
		/// <summary>
		/// Built by the static initializer before any access through Instance.
		/// </summary>
		private static readonly FieldTypeFactory instance = new FieldTypeFactory();
	}
}
