using System.Collections;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	// Defines a list of fixed length fields at given offsets
	//
	public class UnmanagedFieldList : FieldList
	{
		public UnmanagedFieldList( IList<FieldSpecification> fieldSpecificationList )
		{
			// empty?

			if ( fieldSpecificationList.Count == 0 )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, "empty field specification list" );
			}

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
					throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, 
						string.Format( "repeated field id <{0}> at field <{1}>", fieldSpecificationList[i].id, fieldSpecificationList[i].name ) );
				}
				fieldIdMap[fieldSpecificationList[i].id] = 0;

				// Initialize the field

				fieldList.Add( new Field( fieldSpecificationList[i] ) );

				// Check if the field is a variable length field.  The unmanaged field
				// schema only supports fixed length fields.
				//
				if ( FieldTypeList.IsVariableLengthField( fieldSpecificationList[i].type ) )
				{
					throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, 
						string.Format( "variable length field <{0}> in unmanaged table", fieldSpecificationList[i].name ) );
				}

				DataLength = global::System.Math.Max( DataLength,
					(int)( fieldList[i].Offset + fieldList[i].MaxLength ) );
			}

			CreateFieldIdLookupList( fieldSpecificationList );
			CreateFieldIdMap( fieldSpecificationList );

			nFields = fieldSpecificationList.Count;
		}

		public UnmanagedFieldList( IList<FieldSpecification> fieldSpecificationList,
			int dataLength )
		{
			// empty?
			if ( fieldSpecificationList.Count == 0 )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, "empty field specification list" );
			}

			DataLength = dataLength;
			long maxOffsetPlusLength = 0;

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
					throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter,
						string.Format( "repeated field id <{0}> at field <{1}>", fieldSpecificationList[i].id, fieldSpecificationList[i].name ) );
				}
				fieldIdMap[fieldSpecificationList[i].id] = 0;

				// Initialize the field

				fieldList.Add( new Field( fieldSpecificationList[i] ) );

				// Check if the field is a variable length field.  The unmanaged field
				// schema only supports fixed length fields.
				//
				if ( FieldTypeList.IsVariableLengthField( fieldSpecificationList[i].type ) )
				{
					throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, 
						string.Format( "variable length field <{0}> in unmanaged table", fieldSpecificationList[i].name ) );
				}

				maxOffsetPlusLength = global::System.Math.Max( maxOffsetPlusLength,
					fieldList[i].Offset + fieldList[i].MaxLength );
			}

			if ( maxOffsetPlusLength > DataLength )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter, "max offset greater than data length in unmanaged table" );
			}

			CreateFieldIdLookupList( fieldSpecificationList );
			CreateFieldIdMap( fieldSpecificationList );

			nFields = fieldSpecificationList.Count;
		}

		public override void ResetData( byte[] targetData )
		{
			for ( int i = 0; i < DataLength; i++ )
			{
				targetData[i] = 0;
			}
		}

		public override void Deserialize( MessageValidator messageValidator, byte[] targetData )
		{
			// Deserialize the defined field values

			for ( int i = 0; i < nFields; i++ )
			{
				fieldList[i].Deserialize( messageValidator, targetData );
			}
		}

		public override bool IsFieldDefined( int fieldNo, byte[] sourceData )
		{
			return true;
		}

		public override void DefineField( int fieldNo, byte[] data )
		{
			return;
		}
	}
}
