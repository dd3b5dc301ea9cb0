namespace BriroVio.Middleware.BrivaTec
{
	/// <summary >The Compressed Nibble Builder class builds a compressed nibble buffer
	/// from multiple values.  The nibbles are grouped in a way such that a group of four
	/// bits is considered a nibble and each two nibbles form a byte, the first nibble
	/// being stored in the high half of the byte.  Each value is stored using only as
	/// many nibbles as it needs.</summary>
	[global::System.CLSCompliant (false)]
	public class CompressedNibbleBufferBuilder
	{
		private byte[] message;
		private int offset;
		private int length;
		private bool highNibble;

		/// <summary >The Initialize method prepares the nibble buffer class for building
		/// a compressed nibble message.  The buffer and the offset of the message are
		/// passed to the method.</summary>
		/// <param name="message">A byte buffer is passed for the message where compression
		/// information will be loaded.</param>
		/// <param name="offset">An integer is passed specifying the offset from the beginning
		/// of the buffer where the compressed nibble information begins.</param>
		public void Initialize (byte[] message, int offset)
		{
			this.message = message;
			this.offset = offset;
			this.length = 0;
			// The first nibble goes into the high half of the byte at offset.
			this.highNibble = true;
		}

		/// <summary >The AppendUnsignedShort method is called to add the next unsigned
		/// short integer.  The method determines how many nibbles are necessary, one,
		/// two or four, and stores the value starting with its lowest nibble.</summary>
		/// <param name="value">An unsigned short integer is passed indicating the value to
		/// compress.</param>
		/// <returns>An integer is returned indicates the number of nibbles used for
		/// storing the value after compression.</returns>
		public int AppendUnsignedShort (ushort value)
		{
			int nibbleLength;
			// Three-nibble values are not produced; anything above 0xFF uses all four nibbles,
			// which matches the validator rejecting a length of 3.
			if (value <= 0xF)
			{
				nibbleLength = 1;
			}
			else if (value <= 0xFF)
			{
				nibbleLength = 2;
			}
			else
			{
				nibbleLength = 4;
			}
			// Nibbles are written from the lowest upward; for 0x1A2 this writes 2, A, 1, 0.
			for (int idx = 0; idx < nibbleLength; idx++)
			{
				AppendNibble ((byte)(value & 0xF));
				value >>= 4;
			}
			return nibbleLength;
		}

		private void AppendNibble (byte value)
		{
			if (this.highNibble)
			{
				// Assigning, rather than OR-ing, clears the stale low half of the byte, so the
				// low-nibble write that follows can use |= without first zeroing the buffer.
				message [this.offset] = (byte)(value << 4);
			}
			else
			{
				// The offset advances only after the low half, once the byte is complete.
				message [this.offset++] |= value;
			}
			this.highNibble = ! this.highNibble;
			this.length++;
		}

		/// <summary >The LengthInBytes property obtains the length in bytes for the
		/// compressed nibbles to see how much space is used to encode the message
		/// in the buffer.</summary>
		public int LengthInBytes
		{
			get
			{
				// A trailing odd nibble still occupies a whole byte, so 3 nibbles take 2 bytes.
				return (this.length + 1) / 2;
			}
		}
	}
}
