using System;

namespace BriroVio.Middleware.BrivaTec
{
	/// <summary>
	/// The MessageBuilder class builds an outgoing binary message in a buffer, appending
	/// integral values in the requested byte order, and optionally growing the buffer.
	/// </summary>
	public class MessageBuilder : MessageHandler
	{
		/// <summary>
		/// When this is false, running out of room throws a buffer overflow exception instead of
		/// growing the buffer.
		/// </summary>
		private bool shouldAdjustSize;
		private byte[] userMessage;
		private int userMessageSize;
		private byte[] message;
		/// <summary>
		/// This is the capacity of the buffer currently in use, which may be the caller's buffer or
		/// an internal one.
		/// </summary>
		private int size;
		private int length;

		/// <summary >The Length property gains access to the length of the message
		/// built so far.</summary>
		public int Length
		{
			get
			{
				return this.length;
			}
			set
			{
				this.length = value;
			}
		}

		/// <summary>
		/// The Message property returns the actual message being built by this instance.
		/// </summary>
		public byte[] Message
		{
			get { return message; }
		}

		/// <summary>
		/// The ShouldAdjustSize read-only property indicates whether the message builder will throw an
		/// exception if the buffer overflows or whether the builder will resize to accommodate arbitrarily
		/// long messages.
		/// </summary>
		public bool ShouldAdjustSize
		{
			get { return shouldAdjustSize; }
		}

		/// <summary>
		/// The Size read-only property indicates the current available space in the message buffer.
		/// </summary>
		public int Size
		{
			get { return size; }
		}

		/// <summary>
		/// The UserMessage read-only property indicates the original buffer which was passed to the
		/// message builder by the user to use for building the message.
		/// </summary>
		public byte[] UserMessage
		{
			get { return userMessage; }
		}

		/// <summary>
		/// The UserMessageSize read-only property indicates the current size of the original
		/// external buffer passed to the message builder for building the message.
		/// </summary>
		public int UserMessageSize
		{
			get { return userMessageSize; }
		}

		/// <summary>
		/// Constructs a message builder with an initial size buffer, a bool value for determining
		/// whether to adjust the size dynamically and a message version.
		/// </summary>
		/// <param name="initialSize">An int value is passed to use for creating a working buffer
		/// to use for formatting the outgoing message.</param>
		/// <param name="shouldAdjustSize">A bool value is passed which determines whether to dynamically
		/// adjust the message size or whether to throw an exception of buffer overflow when the builder
		/// comes up to the end of the buffer.</param>
		/// <param name="messageVersion">An integer is passed as the message version for this message builder.</param>
		public MessageBuilder(int initialSize, bool shouldAdjustSize, int messageVersion): 
			base(messageVersion)
		{
			this.shouldAdjustSize = shouldAdjustSize;
			userMessage = null;
			userMessageSize = 0;
			message = null;
			size = 0;
			length = 0;

			// A zero size leaves message null until the first append, which grows it through
			// CheckSpace.
			if (0 != initialSize)
			{
				AdjustSize(initialSize);
			}
		}

		/// <summary>
		/// Constructs a message builder with an initial size buffer and a bool value for determining
		/// whether to adjust the size dynamically.
		/// </summary>
		/// <param name="initialSize">An int value is passed to use for creating a working buffer
		/// to use for formatting the outgoing message.</param>
		/// <param name="shouldAdjustSize">A bool value is passed which determines whether to dynamically
		/// adjust the message size or whether to throw an exception of buffer overflow when the builder
		/// comes up to the end of the buffer.</param>
		public MessageBuilder(int initialSize, bool shouldAdjustSize):
			this(initialSize, shouldAdjustSize, MessageVersionUndefined)
		{
		}

		/// <summary>
		/// Constructs a message builder with an initial size buffer and whether to adjust the
		/// size dynamically.
		/// </summary>
		/// <param name="initialSize">An int value is passed to use for creating a working buffer
		/// to use for formatting the outgoing message.</param>
		public MessageBuilder(int initialSize):
			this(initialSize, true, MessageVersionUndefined)
		{
		}

		/// <summary>
		/// Constructs a message builder with no initial size and a default for whether to adjust
		/// the size dynamically.
		/// </summary>
		public MessageBuilder():
			this(0, true, MessageVersionUndefined)
		{
		}

		/// <summary >The MessageBuilder constructor is called to initialize a message builder from a message
		/// buffer and a size of the established buffer.  In addition, the constructor is called with
		/// the shouldAdjustSize boolean value which indicates whether the MessageBuilder should
		/// throw a buffer overflow exception when the builder gets to the end of the buffer or whether
		/// the message builder should dispose of the old message buffer and allocate a new one.</summary>
		/// <param name="message">A byte array is passed as the buffer containing the outgoing
		/// message for the message builder.</param>
		/// <param name="size">An integer is passed indicating the size of the buffer being passed to the builder.</param>
		/// <param name="shouldAdjustSize">A Boolean value is passed indicating whether the message
		/// buffer dynamically resizes to handle the overrun (true) or throws an exception (false).</param>
		/// <param name="messageVersion">An integer is passed as the message version for this message builder.</param>
		public MessageBuilder(byte[] message, int size, bool shouldAdjustSize, int messageVersion):
			base(messageVersion)
		{
			this.shouldAdjustSize = shouldAdjustSize;
			// The caller's buffer is written in place until a write would exceed size.
			userMessage = message;
			userMessageSize = size;
			this.message = message;
			this.size = size;
			length = 0;
		}

		/// <summary >The MessageBuilder constructor is called to initialize a message builder from a message
		/// buffer and a size of the established buffer.  In addition, the constructor is called with
		/// the shouldAdjustSize boolean value which indicates whether the MessageBuilder should
		/// throw a buffer overflow exception when the builder gets to the end of the buffer or whether
		/// the message builder should dispose of the old message buffer and allocate a new one.</summary>
		/// <param name="message">A byte array is passed as the buffer containing the outgoing
		/// message for the message builder.</param>
		/// <param name="size">An integer is passed indicating the size of the buffer being passed to the builder.</param>
		/// <param name="shouldAdjustSize">A Boolean value is passed indicating whether the message
		/// buffer dynamically resizes to handle the overrun (true) or throws an exception (false).</param>
		public MessageBuilder(byte[] message, int size, bool shouldAdjustSize)
			: this(message, size, shouldAdjustSize, MessageVersionUndefined)
		{
		}

		/// <summary >The MessageBuilder constructor is called to initialize a message builder from a message
		/// buffer and a size of the established buffer.  With this form of the MessageBuilder constructor,
		/// the message builder is established to assume that it should adjust to messages which overrun
		/// the buffer being passed.</summary>
		/// <param name="message">A byte array is passed as the buffer containing the outgoing
		/// message for the message builder.</param>
		/// <param name="size">An integer is passed indicating the size of the buffer being passed to the builder.</param>
		public MessageBuilder(byte[] message, int size)
			: this(message, size, true, MessageVersionUndefined)
		{
		}

		/// <summary >The Initialize method is called to initialize a message builder from a message
		/// buffer and a size of the established buffer.  The length of the message is reset to zero.
		/// </summary>
		/// <param name="message">A byte array is passed as the buffer for the outgoing message.</param>
		/// <param name="size">An integer is passed indicating the size of the buffer.</param>
		/// <param name="shouldAdjustSize">A Boolean value is passed indicating whether the message
		/// buffer dynamically resizes to handle the overrun (true) or throws an exception (false).</param>
		public void Initialize(byte[] message, int size, bool shouldAdjustSize)
		{
			this.shouldAdjustSize = shouldAdjustSize;
			userMessage = message;
			userMessageSize = size;
			this.message = message;
			this.size = size;
			this.length = 0;
		}

		/// <summary >The Reset method is called to reinitialize the builder to reuse
		/// the same message buffer for a new message</summary>
		public override void Reset(int messageVersion)
		{
			// Only the write position is cleared; the buffer and its contents are kept.
			base.Reset(messageVersion);
			length = 0;
		}

		/// <summary >The Reset method is called to reinitialize the builder to reuse
		/// the same message buffer for a new message</summary>
		public void Reset()
		{
			length = 0;
		}

		/// <summary>
		/// Requests that fit the caller's buffer move the data back into it. Larger requests
		/// allocate a fresh array and carry over the current this.size bytes. The call order
		/// matters, because this.size still holds the old capacity while the copy runs.
		/// </summary>
		private void AdjustSize(int size)
		{

			// Copying size bytes assumes that the internal buffer holds at least that many.
			if (size <= userMessageSize)
			{
				// if the old buffer belongs to the message builder, in that it's not the buffer
				// that came in from outside...
				if (userMessage != message && message != null)
				{
					Array.Copy(message, 0, userMessage, 0, size);
				}
				message = userMessage;
				this.size = size;
				return;
			}

			// new size is greater than the initial buffer passed to the constructor
			byte[] newMessage = null;

			// if the old buffer belongs to the message builder,
			// in that it's not the buffer that came in from outside, 
			// create a buffer big enough to copy the old one into
			if (userMessage != message && message != null)
			{
				newMessage = new byte[size];

				// copy the old buffer into the larger buffer
				Array.Copy(message, 0, newMessage, 0, this.size);

			}
			else
			{
				// otherwise no copy is necessary because the buffer is initially empty
				newMessage = new byte[size];
			}

			// if buffer that was receivd from outside is the one being used...
			if ((userMessage == message) && message != null)
			{
				// copy it up
				Array.Copy(message, 0, newMessage, 0, this.size);
			}

			// switch buffers
			message = newMessage;
			this.size = size;
		}

		private void CheckSpace(int length)
		{
			// Growth happens only through this check, and every append calls it before writing, so
			// no write goes past the buffer.
			if (!IsSpaceAvailable(length))
			{
				if (!shouldAdjustSize)
				{
					throw new MiddlewareException(StatusCode.StatusCodeBufferOverflow);
				}
				AdjustSize(GetSpaceRequired(length));
			}
		}

		private int GetSpaceRequired(int size)
		{
			// not enough space in the user's buffer, add more
			if (this.length + size > this.userMessageSize)
			{
				// grow by at least half of the current size, or to the length actually
				// required if that is larger, rounded up to the next multiple of four
				return ((global::System.Math.Max(this.size + this.size / 2, this.length + size) - 1) / 4 + 1) * 4;
			}
			return this.userMessageSize;
		}

		/// <summary >The IsSpaceAvailable method indicates whether the message buffer
		/// has the specified amount of space left for additional message data.  If the
		/// specified amount of space is larger than the buffer can hold, the method
		/// returns false.</summary>
		/// <param name="size">An integer value specifying the size of the message in bytes</param>
		/// <returns>A Boolean value containing true if there is at least as much message space
		/// left in the buffer as indicated by the size.  False is returned otherwise, in which the
		/// buffer adjusts depending upon the issues discussed above.</returns>
		public bool IsSpaceAvailable(int size)
		{
			if (this.length + size > this.size)
			{
				return false;
			}
			return true;
		}

		// Overloads without an endian argument write in Endian.Default (network order).
		public void AppendByte(byte value) { AppendByte(value, Endian.Default); }
		public void AppendUShort(ushort value) { AppendUShort(value, Endian.Default); }
		public void AppendUInt(uint value) { AppendUInt(value, Endian.Default); }
		public void AppendInt(int value) { AppendInt(value, Endian.Default); }

		/// <summary >The AppendByte method adds a byte value to the ongoing message being build.</summary>
		/// <param name="value">A byte value is passed to transmit</param>
		/// <param name="endian">The byte order of byte value being passed</param>
		public void AppendByte(byte value, Endian endian)
		{
			int size = sizeof(byte);
			CheckSpace(size);
			message[this.length] = value;
			this.length += size;
		}

		/// <summary >The AppendUShort method adds a unsigned short value to the ongoing message being build.</summary>
		/// <param name="value">A unsigned short value is passed to transmit</param>
		/// <param name="endian">The byte order of short value being passed</param>
		[CLSCompliant(false)]
		public void AppendUShort(ushort value, Endian endian)
		{
			int size = sizeof(ushort);
			CheckSpace(size);
			// Any value other than little endian, including unknown values, produces big-endian
			// output.
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					// Byte loop holds the bits from 8 * loop upward; big endian places it counting
					// back from the end of the field, so the most significant byte comes first.
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		/// <summary >The AppendUInt method adds a unsigned integer value to the ongoing message being built.</summary>
		/// <param name="value">A unsigned integer value is passed to transmit</param>
		/// <param name="endian">The byte order of integer value being passed</param>
		[CLSCompliant(false)]
		public void AppendUInt(uint value, Endian endian)
		{
			int size = sizeof(uint);
			CheckSpace(size);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		/// <summary >The AppendULong method adds a unsigned long value to the ongoing message being built.</summary>
		/// <param name="value">A unsigned long value is passed to transmit</param>
		/// <param name="endian">The byte order of unsigned long value being passed</param>
		[CLSCompliant(false)]
		public void AppendULong(ulong value, Endian endian)
		{
			int size = sizeof(ulong);
			CheckSpace(size);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		/// <summary >The AppendUIntegral method adds an arbitrary positive number offset
		/// integer to the outgoing message.  The method uses the length variable given
		/// to determine how much of the value is to be added.</summary>
		/// <param name="value">The long integral value is passed which is to be appended to the message buffer.</param>
		/// <param name="length">An integer is passed indicating how much of the long is to be appended
		/// to the message buffer.  0 is not allowed because otherwise the method performs no operation.</param>
		/// <param name="endian">An endian value is passed indicating the order of bytes for the value
		/// to travel over the network.</param>
		public void AppendUIntegral(long value, int length, Endian endian)
		{
			// The low length bytes of value are written, so any higher bytes are dropped; for
			// value 0x010203 with length 2 this writes 02 03 in big-endian order.
			CheckSpace(length);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < length; loop++)
			{
				if (isBigEndian)
				{
					message[this.length + length - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += length;
		}

		/// <summary >The AppendBytes method copies the given number of bytes from the
		/// given value array of bytes, starting at the given offset, and copying the
		/// number of bytes given, up to the end of the message, with oveflow support
		/// if any is enabled from the construction of the message.</summary>
		/// <param name="value">The value is a byte array from which to copy the bytes</param>
		/// <param name="offset">The offset is the first, zero-based index of the
		/// value array to use as the first byte to copy into the message being built.</param>
		/// <param name="length">The length is the number of bytes starting at the offset of
		/// the value array to copy into the message being built.</param>
		public void AppendBytes(byte[] value, int offset, int length)
		{
			CheckSpace(length);
			// The source must hold offset + length bytes, since Array.Copy throws otherwise.
			Array.Copy(value, offset, message, this.length, length);
			this.length += length;
		}

		/// <summary >The AppendShort method adds a signed short integer to the outgoing message.</summary>
		/// <param name="value">A signed type value is passed which should be appended to the message buffer.</param>
		/// <param name="endian">An endian value is passed indiciating the order of bytes on the wire.</param>
		public void AppendShort(Int16 value, Endian endian)
		{
			int size = sizeof(Int16);
			CheckSpace(size);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					// The arithmetic shift on a signed value copies the sign bit into the upper
					// bits, but the mask keeps only the byte in question, so the bytes are the
					// two's complement form.
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		/// <summary >The AppendInt method adds a signed integer to the outgoing message.</summary>
		/// <param name="value">A signed type value is passed which should be appended to the message buffer.</param>
		/// <param name="endian">An endian value is passed indiciating the order of bytes on the wire.</param>
		public void AppendInt(int value, Endian endian)
		{
			int size = sizeof(int);
			CheckSpace(size);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		/// <summary >The AppendLong method adds a signed long to the outgoing message.</summary>
		/// <param name="value">A signed type value is passed which should be appended to the message buffer.</param>
		/// <param name="endian">An endian value is passed indiciating the order of bytes on the wire.</param>
		public void AppendLong(long value, Endian endian)
		{
			int size = sizeof(long);
			CheckSpace(size);
			bool isBigEndian = Endian.EndianLittle != endian;
			for (int loop = 0; loop < size; loop++)
			{
				if (isBigEndian)
				{
					message[this.length + size - 1 - loop] = (byte)(0xFF & (value >> loop * 8));
				}
				else
				{
					message[this.length + loop] = (byte)(0xFF & (value >> loop * 8));
				}
			}
			this.length += size;
		}

		public void AppendString( string value )
		{
			// The length prefix is a two-byte little-endian count of chars, and each char is
			// stored as one byte using its low 8 bits only. Strings of 65536 chars or more wrap
			// the count.
			ushort length = (ushort)value.Length;
			AppendUShort( length, Endian.EndianLittle );
			// The space check for the characters follows the prefix, because the prefix has
			// already advanced length.
			CheckSpace( length );
			for ( int i = 0; i < length; ++i )
			{
				message[ this.length + i ] = (byte)value[ i ];
			}
			this.length += length;
		}

		public void AppendBoolean( bool value )
		{
			// A boolean is stored as one byte, 1 or 0.
			AppendByte( ( value ) ? (byte)1 : (byte)0, Endian.EndianLittle );
		}
	}
}
