using System;

namespace BriroVio.Middleware.BrivaTec
{
	/// <summary>
	/// The MessageHandler class holds the message version of a message and contains
	/// helper methods to read and write integral values in byte buffers in little endian
	/// and network order.
	/// </summary>
	public class MessageHandler
	{
		/// <summary>
		/// 0xFFFF marks a builder that was created without an explicit version.
		/// </summary>
		internal const int MessageVersionUndefined = 0xFFFF;
		/// <summary>
		/// This matches the two-byte count prefix that AppendString writes.
		/// </summary>
		internal const int StringLengthSize = 2;

		private int messageVersion;
		
		/// <summary>
		/// Creates a bare instance
		/// </summary>
		public MessageHandler( )
		{
		}

		/// <summary>
		/// Creates an instance initialized with the specified message version value
		/// </summary>
		/// <param name="messageVersion"><see cref="MessageVersion"/></param>
		public MessageHandler( int messageVersion )
		{
			// This goes through the virtual Reset, so an override such as MessageBuilder.Reset
			// runs here before the derived constructor body.
			Reset( messageVersion );
		}

		/// <summary>
		/// Instance response to are reset indication
		/// </summary>
		/// <param name="messageVersion">The new message verion value</param>
		/// <see cref="MessageVersion"/>
		public virtual void Reset( int messageVersion )
		{
			SetMessageVersion( messageVersion );
		}

		/// <summary>
		/// Gets or sets the message version for this instance
		/// </summary>
		public int MessageVersion
		{
			get { return messageVersion; }
			set { messageVersion = value; }
		}

		/// <summary>
		/// Sets the message version value for this instance
		/// </summary>
		/// <param name="messageVersion">The new message version value</param>
		/// <returns>The previous message version value</returns>
		/// <see cref="MessageVersion"/>
		public int SetMessageVersion( int messageVersion )
		{
			// The previous value is returned so that callers can restore it later.
			int oldMessageVersion = this.messageVersion;
			this.messageVersion = messageVersion;
			return oldMessageVersion;
		}

		/// <summary>
		/// The ReadLittleEndianToUByte method extracts a byte value from the buffer
		/// of the message handler assuming that the value is in little endian 
		/// format in which index 0 of the source buffer is the least significant byte.
		/// </summary>
		/// <param name="buffer">A byte array containing the data to parse</param>
		/// <param name="offset">An integer offset containing the offset to the buffer</param>
		/// <returns>An unsigned byte is returned to the caller</returns>
		public static byte ReadLittleEndianToUByte( byte[] buffer, int offset)
		{
			return buffer[ offset ];
		}
		
		/// <summary>
		/// The ReadLittleEndianToUShort method extracts an unsinged short value from the buffer
		/// of the message handler.
		/// </summary>
		/// <param name="buffer">A byte array containing the data to parse</param>
		/// <param name="offset">An integer offset containing the offset to the buffer</param>
		/// <returns>An unsigned short is returned to the caller</returns>
		[ CLSCompliant( false ) ]
		public static UInt16 ReadLittleEndianToUShort( byte[] buffer, int offset)
		{
			UInt16 low = buffer[ offset + 0 ];
			UInt16 high = buffer[ offset + 1 ];
			// For the bytes 34 12 this returns 0x1234.
			return ( UInt16 )(low | ( high << 8 ));
		}

		/// <summary>
		/// The ReadLittleEndianToUInt method extracts an unsigned integer value from the buffer
		/// of the message handler.
		/// </summary>
		/// <param name="buffer">A byte array containing the data to parse</param>
		/// <param name="offset">An integer offset containing the offset to the buffer</param>
		/// <returns>An unsigned integer is returned to the caller</returns>
		[ CLSCompliant( false ) ]
		public static UInt32 ReadLittleEndianToUInt( byte[] buffer, int offset)
		{
			UInt32 byte0 = buffer[ offset + 0 ];
			UInt32 byte1 = buffer [ offset + 1 ];
			UInt32 byte2 = buffer[ offset + 2 ];
			UInt32 byte3 = buffer [ offset + 3 ];
			// Each byte is widened to UInt32 before shifting, so byte3 << 24 keeps the top bit
			// instead of becoming negative; for the bytes 78 56 34 12 this returns 0x12345678.
			return byte0 | (byte1 << 8) | (byte2 << 16) | (byte3 << 24);
		}
		
		/// <summary>
		/// The ReadNetworkToHostOrderUShort method extracts an unsigned short value from the buffer
		/// of the message handler assuming that the value is in network order in which index 0
		/// of the source buffer is the most significant byte.
		/// </summary>
		/// <param name="buffer">A byte array containing the data to parse</param>
		/// <param name="offset">An integer offset containing the offset to the buffer</param>
		/// <returns>An unsigned short is returned to the caller</returns>
		[ CLSCompliant( false ) ]
		public static UInt16 ReadNetworkToHostOrderUShort( byte[] buffer, int offset )
		{
			UInt16 high = buffer[ offset + 0 ];
			UInt16 low = buffer[ offset + 1 ];
			// For the bytes 12 34 this returns 0x1234, the reverse of ReadLittleEndianToUShort.
			return ( UInt16 )(( high << 8 ) | low);
		}

		/// <summary>
		/// The WriteLittleEndianFromUShort method writes an unsigned short
		/// into the buffer assuming that the value will be in little endian format
		/// in that the least significant byte will be at index 0 of the buffer.
		/// </summary>
		/// <param name="value">The value is the unsigned short to write</param>
		/// <param name="buffer">The buffer is the buffer to which the value will be written.</param>
		/// <param name="offset">The offset is the offset from the beginning of the buffer
		/// to where the value should be written.</param>
		[ CLSCompliant( false ) ]
		public static void WriteLittleEndianFromUShort( UInt16 value,
			byte[] buffer, int offset )
		{
			// The buffer must have at least offset + 2 bytes; for 0x1234 this writes 34 12.
			buffer[ offset + 0 ] = ( byte )( value & 0xFF );
			buffer[ offset + 1 ] = ( byte )(((value & 0xFF00) >> 8) & 0xFF);
		}

		/// <summary>
		/// The WriteNetworkOrderFromUShort method writes an unsigned short
		/// into the buffer assuming that the value will be in network order format
		/// in that the least significant byte will be at index 1 of the buffer and
		/// the most significant byte in the first byte of the buffer.
		/// </summary>
		/// <param name="value">The value is the unsigned short to write</param>
		/// <param name="buffer">The buffer is the buffer to which the value will be written.</param>
		/// <param name="offset">The offset is the offset from the beginning of the buffer
		/// to where the value should be written.</param>
		[ CLSCompliant( false ) ]
		public static void WriteNetworkOrderFromUShort( UInt16 value,
			byte[] buffer, int offset )
		{
			// For 0x1234 this writes 12 34.
			buffer[ offset + 0 ] = ( byte )(((value & 0xFF00) >> 8) & 0xFF);
			buffer[ offset + 1 ] = ( byte )( value & 0xFF );
		}

		/// <summary>
		/// The WriteLittleEndianFromUInt method writes an unsigned integer
		/// into the buffer assuming that the value will be in little endian format
		/// in that the least significant byte will be at index 0 of the buffer.
		/// </summary>
		/// <param name="value">The value is the unsigned integer to write</param>
		/// <param name="buffer">The buffer is the buffer to which the value will be written.</param>
		/// <param name="offset">The offset is the offset from the beginning of the buffer
		/// to where the value should be written.</param>
		[ CLSCompliant( false ) ]
		public static void WriteLittleEndianFromUInt( UInt32 value,
			byte[] buffer, int offset )
		{
			// The buffer must have at least offset + 4 bytes; for 0x12345678 this writes 78 56 34
			// 12.
			buffer[ offset + 0 ] = ( byte )( value & 0xFF );
			buffer[ offset + 1 ] = ( byte )(((value & 0xFF00) >> 8) & 0xFF);
			buffer[ offset + 2 ] = ( byte )(((value & 0xFF0000) >> 16) & 0xFF);
			buffer[ offset + 3 ] = ( byte )(((value & 0xFF000000) >> 24) & 0xFF);
		}
	}
}
