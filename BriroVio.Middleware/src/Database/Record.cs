/*
 * One table row sized to the table's RecordLength. Deserialize checks the version, initializes and
 * resets the buffer through the table, reads the row data, then the record id.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	public class Record : FieldListObject
	{
		private int DataLength
		{
			get
			{
				if ( !IsInitialized )
				{
					return 0;
				}
				else
				{
					return table.RecordLength;
				}
			}
		}

		public void Initialize( ITable table )
		{
			if ( table == null )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter );
			}

			Initialize( table, table.FieldList, table.RecordLength );
			table.ResetRecord( this );
		}

		public void Deserialize( ITable table, MessageValidator messageValidator )
		{
			// validate version

			byte version = messageValidator.ValidateUnsignedBinaryIntegralByte(
				Endian.EndianLittle );
			if ( version != Version )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidVersion );
			}

			Initialize( table );

			// validate data

			int dataLength = DataLength;
			// Rows over 2048 bytes are read field by field through the field list, which for
			// managed lists means the bitmap then only defined fields; a 3000-byte row takes that
			// path, a 500-byte row is copied raw.
			if ( dataLength > MaxUnserializedLength )
			{
				FieldList.Deserialize( messageValidator, Get() );
			}
			else
			{
				messageValidator.ValidateBytesCopy( dataLength, Get(),  0 );
			}

			Id = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
		}

		const int Version = 1;
		const int MaxUnserializedLength = 2048;
	}
}
