/*
 * A key bound to one table index, sized to that index's KeyLength. Initialize looks up the index,
 * allocates the buffer through the base class, then resets it through the index. The wire format
 * is a version byte, the index number, KeyLength raw bytes and a unique id. Deserialize reads the
 * index number first because the buffer size depends on it.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	public class Key : FieldListObject
	{
		private const byte VERSION = 1;

		private int indexNo;
		private IIndex index;

		public void Initialize( ITable table, int indexNo )
		{
			if ( table == null )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidParameter );
			}

			IIndex index = table.GetIndex( indexNo );
			Initialize( table, index.FieldList, index.KeyLength );
			this.index = index;
			this.indexNo = indexNo;

			// Runs last because ResetKey reads the buffer allocated by the base Initialize.
			index.ResetKey( this );
		}

		public void Deserialize( ITable table, MessageValidator messageValidator )
		{
			// validate version

			short version = messageValidator.ValidateUnsignedBinaryIntegralByte(
				Endian.EndianLittle );
			if ( VERSION != version )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidVersion );
			}

			int indexNumber = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				0, (uint)table.NumberOfIndexes - 1, Endian.EndianLittle );

			// Must precede the byte copy: it allocates data and sets index, which DataLength
			// reads.
			Initialize( table, indexNumber );

			// validate data

			messageValidator.ValidateBytesCopy( DataLength, data, 0 );

			Id = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
		}

		public void Serialize( MessageBuilder messageBuilder )
		{
			if ( !IsInitialized )
			{
				throw new MiddlewareException( StatusCode.StatusCodeNotInitialized );
			}

			// serialize version

			messageBuilder.AppendByte( VERSION, Endian.EndianLittle );

			// serialize index number

			messageBuilder.AppendUInt( (uint)indexNo, Endian.EndianLittle );

			// serialize data

			messageBuilder.AppendBytes(data, 0, DataLength);

			// serialize unqiue id

			messageBuilder.AppendUInt( (uint)Id, Endian.EndianLittle );
		}

		/// <summary>
		/// Zero before initialization, so nothing is copied; afterwards the full key, including any
		/// duplicate id slot.
		/// </summary>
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
					return index.KeyLength;
				}
			}
		}
	}
}
