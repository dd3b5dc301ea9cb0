using System.Collections;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	// Defines a list of fields which use the type defined length encoding
	//
	public class ManagedFieldList : FieldList
	{
		/// <summary>
		/// Layout is the bitmap length slot, the bitmap bytes, every field's length slot, then
		/// every field's data.
		/// </summary>
		public ManagedFieldList( IList<FieldSpecification> fieldSpecificationList )
		{
			bitmap = new Field( new FieldSpecification( 0, "Bitmap", DatabaseFieldType.TypeBitmap, 0) );

			// empty?

			if ( fieldSpecificationList.Count == 0 )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, "empty field specification list" );
			}

			int offset = 0;

			// Initialize the bitmap field as the first item in the list and at offset 0.

			bitmap.LengthOffset = offset;
			offset += bitmap.LengthSize;

			bitmap.Offset = offset;
			// One bit per field, rounded up to whole bytes, so 9 fields give 2 bytes.
			bitmap.MaxLength = ( fieldSpecificationList.Count + 7 ) / 8;
			offset += (int)bitmap.MaxLength;

			// Detect repeated field ids
			//
			IDictionary<int, int> fieldIdMap = new Dictionary<int, int>();

			// Initialize the fields in the field list.  The position of a field within
			// the field list and the field id are directly related.
			//
			for ( int i = 0; i < fieldSpecificationList.Count; i++ )
			{
				// Detect repeated field ids
				//
				if ( fieldIdMap.ContainsKey( fieldSpecificationList[i].id ) )
				{
					// Rejects a repeated field id and names the field in the message.
					throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, 
						string.Format( "repeated field id <{0}> at field <{1}>", fieldSpecificationList[i].id, fieldSpecificationList[i].name ) );
				}
				fieldIdMap[fieldSpecificationList[i].id] = 0;

				// Initialize the field

				fieldList.Add( new Field( fieldSpecificationList[i] ) );

				fieldList[i].LengthOffset = offset;
				offset += fieldList[i].LengthSize;
			}

			// Second pass through fields for offset data.
			// Note that all of the field length items must be initialized first
			for ( int i = 0; i < fieldSpecificationList.Count; i++ )
			{
				// This second pass keeps all data areas after every length slot, which is why it
				// cannot merge with the first loop.
				fieldList[i].Offset = offset;
				offset += (int)fieldList[i].MaxLength;
			}

			CreateFieldIdLookupList( fieldSpecificationList );
			CreateFieldIdMap( fieldSpecificationList );

			nFields = fieldSpecificationList.Count;
			DataLength = offset;
		}

		/// <summary>
		/// Clearing the bitmap marks every field undefined. The field bytes themselves are left as
		/// they were.
		/// </summary>
		public override void ResetData( byte[] data )
		{
			// Only initialize the field definition bitmap.

			for ( int i = (int)bitmap.Offset;
				  i < bitmap.Offset + bitmap.MaxLength;
				  i++ )
			{
				data[i] = 0;
			}
		}

		/// <summary>
		/// The bitmap is read first because it decides which field values follow. Undefined fields
		/// are not read.
		/// </summary>
		public override void Deserialize( MessageValidator messageValidator,
			byte[] targetData )
		{
			// Deserialize the field bitmap

			messageValidator.ValidateBytesCopy( bitmap.GetLength( targetData ),
				targetData, (int)bitmap.Offset );

			// Deserialize the defined field values

			for ( int i = 0; i < nFields; i++ )
			{
				if ( IsFieldDefined( i, targetData ) )
				{
					fieldList[i].Deserialize( messageValidator, targetData );
				}
			}
		}

		public override bool IsFieldDefined( int fieldNo, byte[] data )
		{
			// Bits run most significant first: field 0 is 0x80 of the first byte and field 9 is
			// 0x40 of the second.
			return 0 < ( data[bitmap.Offset + (fieldNo / 8) ] & (0x80 >> (fieldNo % 8)) );
		}

		public override void DefineField( int fieldNo, byte[] data )
		{
			// Only sets the bit and never clears it.
			data[bitmap.Offset + (fieldNo / 8)] |= (byte)( 0x80 >> (fieldNo % 8) );
		}
		
		// bitmap doesn't have to be stored in field list, but it is convenient for copying	
		//
		Field bitmap;
	}
}
