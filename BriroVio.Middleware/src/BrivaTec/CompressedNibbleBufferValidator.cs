using System;

namespace BriroVio.Middleware.BrivaTec
{
	/// <summary >The Compressed Nibble Validator Class is used by message handlers to
	/// validate compressed nibble buffers and extract their data using bit level compression.
	/// It is assumed that the buffer passed to the message handler is properly prepared
	/// for validation before any compressed nibble data is validated.</summary>
	[CLSCompliant (false)]
	public class CompressedNibbleBufferValidator
	{
		private byte[] message;
		private int offset;
		private int nibbleLength;
		private bool highNibble;
		private int nibbleOffset;

		/// <summary >The Initialize method prepares the nibble validator to extract
		/// compressed nibble data from a message.  The message, the offset of the
		/// compressed data and its length in bytes are passed in.</summary>
		/// <param name="message">An array of bytes is passed for the message passed
		/// in for extracting the bit compressed nibble data.</param>
		/// <param name="offset">An integer is passed specifying the offset from the beginning
		/// of the message where the compressed nibble data begins.</param>
		/// <param name="byteLength">An integer is passed specifying the number of bytes
		/// holding compressed nibble data.</param>
		public void Initialize (byte[] message, int offset, int byteLength)
		{
			this.message = message;
			this.offset = offset;
			// The validator reads whole bytes only, so the usable nibble count is always even.
			this.nibbleLength = byteLength * 2;
			this.highNibble = true;
			this.nibbleOffset = 0;
		}

		/// <summary >The OffsetInBytes property obtains the length in bytes that the
		/// message handler has consumed thus far.  The value is rounded up to the
		/// next byte as needed.</summary>
		public int OffsetInBytes
		{
			get
			{
				// A partly read byte counts as consumed, so 3 nibbles read report 2 bytes.
				return (this.nibbleOffset + 1) / 2;
			}
		}

		/// <summary >The ValidateUnsignedBinaryIntegralShort method validates an unsigned
		/// short integer which is stored in using bit compression.  The message handler
		/// is expected to know how many nibbles it uses to store the value.</summary>
		/// <param name="nibbleLength">An integer is passed indicating the length in nibbles
		/// that the expected value consumes.</param>
		/// <exception cref="MiddlewareException">Thrown if the nibble length is not
		/// supported or if the remaining data does not hold that many nibbles.</exception>
		/// <returns>An unsigned short is returned indicating the value that was validated.</returns>
		public ushort ValidateUnsignedBinaryIntegralShort (int nibbleLength)
		{
			// A length of zero reads nothing and returns 0 without touching the buffer.
			if (0 == nibbleLength)
			{
				return 0;
			}
			else if (4 < nibbleLength || 3 == nibbleLength)
			{
				throw new MiddlewareException (StatusCode.StatusCodeInvalidParameter);
			}
			return InternalValidateUnsignedBinaryIntegralShort (nibbleLength);
		}

		private ushort InternalValidateUnsignedBinaryIntegralShort (int nibbleLength)
		{
			// The bound is checked before any nibble is read, so a failed read leaves the position
			// unchanged.
			if (this.nibbleOffset + nibbleLength > this.nibbleLength)
			{
				throw new MiddlewareException (StatusCode.StatusCodeInvalidParameter);
			}
			ushort value = 0;
			for (int idx = 0; idx < nibbleLength; idx++)
			{
				byte nibble = ValidateNibble ( );
				// Nibbles arrive lowest first, so nibble idx is shifted left by 4 * idx, which
				// reverses the builder's order.
				value |= (ushort)(nibble << (idx * 4));
			}
			return value;
		}

		private byte ValidateNibble ( )
		{
			byte nibble = 0;
			if (this.highNibble)
			{
				// Reading the high half does not advance offset; the byte is consumed only after
				// its low half is read.
				nibble = (byte)(message [offset] >> 4);
			}
			else
			{
				nibble = (byte)(message [offset++] & 0xF);
			}
			this.highNibble = !this.highNibble;
			this.nibbleOffset++;
			return nibble;
		}
	}
}
