/*
 * Reads an index definition from a message: number, name, type, property flags, then a counted
 * list of fields, each a field id and its own property flags, all little-endian. Index turns the
 * flags into IsUnique, IsDuplicate and IsPrimaryUnique tests. Deserialize leaves CachedFieldIdList
 * as it is.
 */
using System.Collections.Generic;
using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Database
{
	// Defines an index and the fields within it
	//
	public class IndexSpecification
	{
		/// <summary>
		/// 65535; Table.IsPrimaryIndexDefined treats a primary index number equal to this as not
		/// defined.
		/// </summary>
		public const int UndefinedIndexNumber = global::System.UInt16.MaxValue;

		/// <summary>
		/// Each value is its own bit, so Properties 6 means unique and duplicate are both set.
		/// </summary>
		public const int PropertyNone      = 1;  // Default index
		public const int PropertyUnique    = 2; // Only one duplicate key is allowed
		public const int PropertyDuplicate = 4; // Index sorted by data id
		public const int PropertyPrimaryUnique = 8; // Unique and used by tables with no explicitly defined primary

		// Defines the type of the index.
		//
		public enum TypeEnum : short
		{
			[EnumDescription( "None" )]
			TypeNone,
			[EnumDescription( "Red Black Tree" )]
			TypeRedBlackTree,
			[EnumDescription( "Hash" )]
			TypeHash
		}

		public TypeEnum Type;
		public string Name;
		public int Number;
		public int Properties;
		public IList<Field> IndexFieldSpecificationList = new List<Field>();
		public IList<int> CachedFieldIdList = new List<int>();

		public void Deserialize( MessageValidator messageValidator )
		{
			Number = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			Name = messageValidator.ValidateString();

			Type = (TypeEnum)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			Properties = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			int nFields = (int)messageValidator.ValidateUnsignedBinaryIntegralInt( 
				Endian.EndianLittle );
			// Cleared first so a reused specification gets exactly nFields entries instead of
			// appending to old ones.
			IndexFieldSpecificationList.Clear();
			for ( int i = 0; i < nFields; i++ )
			{
				IndexSpecification.Field field = new IndexSpecification.Field();
				field.Deserialize( messageValidator );
				IndexFieldSpecificationList.Add( field );
			}
		}

		public class Field
		{
			public const long PropertyNone       = 0L;
			public const long PropertyAscending  = 0L;
			/// <summary>
			/// Ascending and none are both 0, so direction lives only in the top bit: 0x80000000
			/// set means descending.
			/// </summary>
			public const long PropertyDescending = 0x80000000;

			public int FieldId;
			public long Properties;

			public void Deserialize( MessageValidator messageValidator )
			{
				FieldId = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
					Endian.EndianLittle );

				// Narrowing to int turns 0x80000000 negative, but widening back sign-extends, so
				// the descending bit still tests as set.
				Properties = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
					Endian.EndianLittle );
			}

			public static bool IsAscending( long properties )
			{
				return !IsDescending( properties );
			}

			public static bool IsDescending( long properties )
			{
				return 0 != (properties & PropertyDescending);
			}
		}
	}
}
