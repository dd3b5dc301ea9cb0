using System;
using System.Text;

namespace BriroVio.Middleware.BrivaTec
{
    /// <summary>
    /// Reads fields in sequence from a received message buffer. Each Validate call bounds-checks
    /// against Length, which is measured from the initial offset, then decodes the field and
    /// advances Offset past it. When a call throws, Offset is left where it was, so the caller can
    /// report or retry from the failing field.
    /// </summary>
    public class MessageValidator : MessageHandler
    {
        /// <summary>
        /// The caller's array is held by reference and read in place. Changes the caller makes to
        /// the array after Initialize show up in later reads.
        /// </summary>
        private byte[] message;
        /// <summary>
        /// This is the number of message bytes counted from initialOffset, not the end index in the
        /// array. With initialOffset 10 and length 20, the readable bytes are message[10] through
        /// message[29].
        /// </summary>
        private int length;
        private int offset;
        /// <summary>
        /// This is the start of the message inside the buffer. Both Reset overloads move the read
        /// position back here, and every bounds check measures consumed bytes as offset minus
        /// initialOffset.
        /// </summary>
        private int initialOffset;

        /// <summary>
        /// This leaves the reader without a buffer. Initialize must be called before any read, or
        /// the first read will dereference a null array.
        /// </summary>
        public MessageValidator()
        {

        }
        public MessageValidator(byte[] message, int length, int messageVersion, int initialOffset)
        {
            Initialize(message, length, messageVersion, initialOffset);
        }
        public MessageValidator(byte[] message, int length, int messageVersion)
        {
            Initialize(message, length, messageVersion, 0);
        }
        public MessageValidator(byte[] message, int length)
        {
            Initialize(message, length, MessageVersionUndefined, 0);
        }

        /// <summary>
        /// This can be called again on the same instance to reuse it for a new message. It sets the
        /// buffer, the length and the start position together, then resets the version in the base
        /// handler.
        /// </summary>
        public void Initialize(byte[] message, int length, int messageVersion, int initialOffset)
        {
            this.message = message;
            this.length = length;
            this.initialOffset = initialOffset;
            this.offset = initialOffset;
            Reset(messageVersion);
        }
        public void Initialize(byte[] message, int length, int messageVersion)
        {
            Initialize(message, length, messageVersion, 0);
        }
        public void Initialize(byte[] message, int length)
        {
            Initialize(message, length, MessageVersionUndefined, 0);
        }
        /// <summary>
        /// This resets the base handler's message version and also moves the read position back to
        /// the start. Only one statement here is tied to this class.
        /// </summary>
        public override void Reset(int messageVersion)
        {
            base.Reset (messageVersion);
            offset = initialOffset;
            return;
        }
        /// <summary>
        /// This moves the read position back to the start of the message and keeps the current
        /// message version.
        /// </summary>
        public void Reset()
        {
            offset = initialOffset;
        }
        public int Length
        {
            get { return this.length; }
        }
        public byte[] Message
        {
            get { return this.message; }
        }
        /// <summary>
        /// The setter allows any position up to one past the last message byte, so setting value to
        /// initialOffset + length marks the end of the message. It has no lower bound, so a value
        /// below initialOffset is accepted.
        /// </summary>
        public int Offset
        {
            get { return offset; }
            set
            {
                // Subtracting initialOffset changes the absolute array index into a count of
                // message bytes. With initialOffset 10 and length 20, the largest accepted value
                // is 30.
                if((value - this.initialOffset) >this.length)
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                this.offset = value;
            }

        }
        /// <summary>
        /// This returns true only when every byte has been consumed exactly. A position moved past
        /// the end some other way would not report as the end.
        /// </summary>
        public bool IsEndOfMessage()
        {
            return ((length == (offset - initialOffset))?true:false);
        }

        #region private methods that copy data
        /// <summary>
        /// The endian argument is accepted so all copy helpers share one shape. A single byte has
        /// no byte order, so the argument has no effect here.
        /// </summary>
        private static byte CopyUnsignedBinaryIntegralByte(Byte[] data, int offset, Endian endian)
        {
            byte result = data[offset];
            return result;
        }

        /// <summary>
        /// This assembles two bytes into a ushort. For the bytes 0x34 0x12, little endian gives
        /// 0x1234 and big endian gives 0x3412. The offset is a local copy, so the caller's position
        /// does not move.
        /// </summary>
        private static ushort CopyUnsignedBinaryIntegralShort(Byte[] data, int offset, Endian endian)
        {

            ushort	result = 0;
            if(Endian.EndianLittle == endian)
            {
                result |= data[offset++];
                result |= (ushort)(data[offset++] << 8);
            }
            else
            {		
                result |= (ushort)(data[offset++] << 8);
                result |= data[offset++];
            }
            return result;
        }

        /// <summary>
        /// This always reads exactly four bytes. The size argument is ignored.
        /// </summary>
        private static uint CopyUnsignedBinaryIntegralInt(Byte[] data, int offset, Endian endian, int size)
        {

            uint result = 0;
            if(Endian.EndianLittle == endian)
            {
                result |= data[offset++];
                result |= (((uint)data[offset++])<< 8);
                result |= (((uint)data[offset++])<< 16);
                result |= (((uint)data[offset++])<< 24);
            }
            else
            {
                result |= (((uint)data[offset++])<< 24);
                result |= (((uint)data[offset++])<< 16);
                result |= (((uint)data[offset++])<< 8);
                result |= data[offset++];
            }
            return result;
        }

        /// <summary>
        /// This gives the size to the general loop without the 8-byte limit that the other overload
        /// checks.
        /// </summary>
        private static ulong CopyUnsignedBinaryIntegralLong(Byte[] data, int offset, Endian endian, int size)
        {
            ulong result = CopyUnsignedBinaryIntegral(data, offset, size, endian);

            return result;
        }
        /// <summary>
        /// This rejects sizes above 8, because a wider value would shift bytes beyond the 64 bits a
        /// ulong holds.
        /// </summary>
        private static ulong CopyUnsignedBinaryIntegralLong(int size,Byte[] data, int offset, Endian endian)
        {
            // Sizes of 0 or less fall through and the loop runs zero times, so the result is 0.
            if(size > 8)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            return  CopyUnsignedBinaryIntegral(data, offset, size, endian);
        }

        /// <summary>
        /// This decodes size bytes as an unsigned number in the given byte order. With size 3, the
        /// bytes 01 02 03 decode to 0x030201 in little endian and 0x010203 in big endian.
        /// </summary>
        private static ulong CopyUnsignedBinaryIntegral(Byte[] data, int offset, int size, Endian endian)
        {

            ulong result = 0;
            if(Endian.EndianLittle == endian)
            {
                int dataOffset = offset;

                for(int i = 0; i < size; i++)
                {
                    result |= ((ulong)(data[dataOffset++])<<(i*8));
                }
            }
            	
            else
            {
                int dataOffset = offset;

                for(int i = 0; i < size; i++)
                {
                    // In big endian the first byte is the most significant, so byte i is shifted
                    // left by (size-i-1)*8 bits.
                    result |= ((ulong)(data[dataOffset++])<<((size-i-1)*8));
                }
            }

            return result;
        }
        #endregion


        // Overloads without an endian argument read in Endian.Default (network order).
        public byte ValidateUnsignedBinaryIntegralByte() { return ValidateUnsignedBinaryIntegralByte(Endian.Default); }
        public ushort ValidateUnsignedBinaryIntegralShort() { return ValidateUnsignedBinaryIntegralShort(Endian.Default); }
        public uint ValidateUnsignedBinaryIntegralInt() { return ValidateUnsignedBinaryIntegralInt(Endian.Default); }
        public ulong ValidateUnsignedBinaryIntegral(int size) { return ValidateUnsignedBinaryIntegral(size, Endian.Default); }
        public byte ValidateUnsignedBinaryIntegralByte(byte lower, byte upper) { return ValidateUnsignedBinaryIntegralByte(lower, upper, Endian.Default); }
        public ushort ValidateUnsignedBinaryIntegralShort(ushort lower, ushort upper) { return ValidateUnsignedBinaryIntegralShort(lower, upper, Endian.Default); }

        /// <summary>
        /// Validate an unsigned binary integral byte (8-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral byte</returns>
        public byte ValidateUnsignedBinaryIntegralByte(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 1;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // The position is recorded and advanced only after the read succeeds. This keeps
            // offset unchanged when a read fails, and the same order is used in every read below.
            byte result = CopyUnsignedBinaryIntegralByte(message, offset, endian);
            // savedOffset receives the absolute array index where the field starts, not a position
            // relative to initialOffset.
            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral byte (8-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral byte</returns>
        public byte ValidateUnsignedBinaryIntegralByte(Endian endian)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + 1) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // This reads one byte and advances the position in one step, because a single byte has
            // no byte order.
            byte result = message[offset++];
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral short (16-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedBinaryIntegralShort(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 2;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ushort result = CopyUnsignedBinaryIntegralShort(message, offset, endian);
            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral short (16-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedBinaryIntegralShort(Endian endian)
        {
            int numberOfBytes = 2;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // This does the same work as CopyUnsignedBinaryIntegralShort but inline, and it
            // advances the field offset directly. The bounds check above has already made sure
            // both bytes exist.
            ushort result = 0;
            if (Endian.EndianLittle == endian)
            {
                result |= message[offset++];
                result |= (ushort)(message[offset++] << 8);
            }
            else
            {
                result |= (ushort)(message[offset++] << 8);
                result |= message[offset++];
            }
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral int (32-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedBinaryIntegralInt(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 4;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyUnsignedBinaryIntegralInt(message, offset, endian, numberOfBytes);
            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral int (32-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedBinaryIntegralInt(Endian endian)
        {
            int numberOfBytes = 4;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyUnsignedBinaryIntegralInt(message, offset, endian, numberOfBytes);
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral long (64-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedBinaryIntegralLong(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 8;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedBinaryIntegralLong(message, offset, endian, numberOfBytes);
            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral long (64-bit)
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedBinaryIntegralLong(Endian endian)
        {
            int numberOfBytes = 8;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedBinaryIntegralLong(message, offset, endian, numberOfBytes);
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral (most common usages are for byte, short, int or long)
        /// </summary>
        /// <param name="size"></param>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedBinaryIntegral(int size, Endian endian)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + size) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = 0;
            switch (size)
            {
                case 1:
                    result = CopyUnsignedBinaryIntegralByte(message, offset, endian);
                    break;

                case 2:
                    result = CopyUnsignedBinaryIntegralShort(message, offset, endian);
                    break;

                case 4:
                    result = CopyUnsignedBinaryIntegralInt(message, offset, endian, size);
                    break;

                case 8:
                    result = CopyUnsignedBinaryIntegralLong(message, offset, endian, size);
                    break;
                default:
                    result = CopyUnsignedBinaryIntegralLong(size, message, offset, endian);
                    break;
            }

            offset += size;

            return result;
        }

        /// <summary>
        ///  Validate an unsigned binary integral byte in a specified range (8-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral byte</returns>
        public byte ValidateUnsignedBinaryIntegralByte(byte lower, byte upper, Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 1;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            byte result = CopyUnsignedBinaryIntegralByte(message, offset, endian);
            // The range check runs before the position is saved or advanced. Because of this, a
            // value out of range leaves Offset pointing at the field that was rejected.
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            
            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral byte in a specified range (8-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <returns></returns>
        public byte ValidateUnsignedBinaryIntegralByte(byte lower, byte upper, Endian endian)
        {
            int numberOfBytes = 1;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // The position has already moved here before the range check. An out-of-range value
            // throws after consuming the byte, which is unlike the savedOffset overload above.
            byte result = message[offset++];
            if ((result < lower) || (result > upper))
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            return result;
        }

        /// <summary>
        ///  Validate an unsigned binary integral short in a specified range (16-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedBinaryIntegralShort(ushort lower, ushort upper, Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 2;
            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ushort result = CopyUnsignedBinaryIntegralShort(message, offset, endian);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }
                
        /// <summary>
        /// Validate an unsigned binary integral short in a specified range (16-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedBinaryIntegralShort(ushort lower, ushort upper, Endian endian)
        {
            // The ref overload is called with a placeholder so the checks stay in one place. The
            // reported start index is thrown away.
            int savedOffset = 0;

            ushort result = ValidateUnsignedBinaryIntegralShort(lower, upper, endian, ref savedOffset);
            return result;
        }

        /// <summary>
        ///  Validate an unsigned binary integral int in a specified range (32-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedBinaryIntegralInt(uint lower, uint upper, Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 4;
            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyUnsignedBinaryIntegralInt(message, offset, endian, numberOfBytes);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral int in a specified range (32-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedBinaryIntegralInt(uint lower, uint upper, Endian endian)
        {
            int savedOffset = 0;

            uint result = ValidateUnsignedBinaryIntegralInt(lower, upper, endian, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral long in a specified range (64-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned binary integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedBinaryIntegralLong(ulong lower, ulong upper, Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 8;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedBinaryIntegralLong(message, offset, endian, numberOfBytes);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate an unsigned binary integral long in a specified range (64-bit)
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <returns>unsigned binary integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedBinaryIntegralLong(ulong lower, ulong upper, Endian endian)
        {
            int savedOffset = 0;

            ulong result =  ValidateUnsignedBinaryIntegralLong(lower, upper, endian, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate an unsigned boolean
        /// </summary>
        /// <returns>true/false</returns>
        public bool ValidateBoolean()
        {
            // Any nonzero byte counts as true, not only 1. This consumes exactly one byte.
            return (ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle) == 0)? false : true;
        }

        /// <summary>
        /// Validate a generic bytes
        /// </summary>
        /// <param name="length"></param>
        /// <returns>offset</returns>
        public int ValidateBytes(int length)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            int result = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate a generic bytes in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <returns>offset</returns>
        public int ValidateBytes(int length, int lower, int upper)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // Every byte is checked before the position moves. The first byte outside [lower,
            // upper] throws OutOfRange and nothing is consumed.
            for (int i = 0; i < length; i++)
            {
                int index = i+offset;
                if (message[index] < lower || message[index] > upper)
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            int result = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate generic bytes and copy into user provided buffer
        /// </summary>
        /// <param name="length"></param>
        /// <param name="copyBuffer"></param>
        /// <param name="copyOffset"></param>
        public void ValidateBytesCopy(int length, byte[] copyBuffer, int copyOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            if (copyBuffer != null)
                Array.Copy(message, offset, copyBuffer, copyOffset, length);
            offset += length;
        }

        /// <summary>
        /// Validate single byte
        /// </summary>
        /// <returns>byte</returns>
        public byte ValidateByteCopy()
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + 1) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            byte b = message[offset];
            offset += 1;
            return b;
        }

        /// <summary>
        /// A one-byte value sign-extended from the message always fits in sbyte, so this range
        /// check never fails in practice. The same holds for the short, int and long helpers.
        /// </summary>
        private static sbyte CopySignedBinaryIntegralByte(Byte[] data, int offset, Endian endian)
        {
            int numberOfBytes = 1;

            long result = CopySignedBinaryIntegral(data, offset, numberOfBytes, endian);

            if (result > sbyte.MaxValue || result < sbyte.MinValue)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            
            return (sbyte)result;

       }

        private static short CopySignedBinaryIntegralShort(Byte[] data, int offset, Endian endian)
        {
            int numberOfBytes = 2;
            long result = CopySignedBinaryIntegral(data, offset, numberOfBytes, endian);

            if (result > short.MaxValue || result < short.MinValue)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            return (short)result;
        }

        private static int CopySignedBinaryIntegralInt(Byte[] data, int offset, Endian endian)
        {
            int numberOfBytes = 4;
            long result = CopySignedBinaryIntegral(data, offset, numberOfBytes, endian);

            if (result > int.MaxValue || result < int.MinValue)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            return (int)result;

        }

        private static long CopySignedBinaryIntegralLong(Byte[] data, int offset, Endian endian)
        {
            int numberOfBytes = 8;

            long result = CopySignedBinaryIntegral(data, offset, numberOfBytes, endian);
            if (result > long.MaxValue || result < long.MinValue)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            return result;
        }

        /// <summary>
        /// This decodes size bytes as a two's-complement number and sign-extends it to 64 bits.
        /// With size 2, the bytes FF FE in big endian become 0xFFFE, which is returned as -2.
        /// </summary>
        private static long CopySignedBinaryIntegral(Byte[] data, int offset, int size, Endian endian)
        {

            long result = 0;

            if (Endian.EndianLittle == endian)
            {
                int dataOffset = offset;

                for (int i = 0; i < size; i++)
                {
			        // Masking with 255L makes each byte an unsigned long before the shift, so a
			        // high bit in the byte does not spread into bits that belong to other bytes.
			        result |= ((255L & data[dataOffset++])<<(i*8));
                }
            }
	
            else
            {
                for (int i = 0; i < size; i++)
                {
			        result |= ((255L & data[i+offset])<<((size-i-1)*8));
                }
            }

            // Eight bytes already fill a long, so the sign bit is in place and no extension is
            // needed.
            if (8 != size)
            {
                // This tests the top bit of the highest byte. For size 2 that is bit 15.
                if ((result & (1L<<(((size-1)*8)+7))) > 0)
                {
                    // This fills every bit above the decoded width with ones. With size 2, -1L >>
                    // 48 is still -1, because the shift is arithmetic, and shifting it left by 16
                    // sets bits 16 to 63.
                    result |= (-1L >> ((8-size)*8)) << (size*8);
                }
            }

            return result;
        }

        /// <summary>
        /// Validate signed binary integral of an arbitrary length
        /// </summary>
        /// <param name="size"></param>
        /// <param name="endian"></param>
        /// <returns>signed binary integral</returns>
        public long ValidateSignedBinaryIntegral(int size, Endian endian)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + size) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            long result = 0;
            switch (size)
            {
                case 1:
                    result = CopySignedBinaryIntegralByte(message, offset, endian);
                    break;

                case 2:
                    result = CopySignedBinaryIntegralShort(message, offset, endian);
                    break;

                case 4:
                    result = CopySignedBinaryIntegralInt(message, offset, endian);
                    break;

                case 8:
                    result = CopySignedBinaryIntegralLong(message, offset, endian);
                    break;
                default:
                    result = CopySignedBinaryIntegral(message, offset, size, endian);
                    break;
            }

            offset += size;

            return result;
        }
       
        /// <summary>
        /// Validate signed binary integral
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>signed binary integral</returns>
        public int ValidateSignedBinaryIntegralInt(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 4;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            int result = CopySignedBinaryIntegralInt(message, offset, endian);
            savedOffset = offset;
            offset += numberOfBytes;

            return result;
        }

        /// <summary>
        ///  Validate string
        /// </summary>
        /// <param name="savedOffset"></param>
        /// <param name="stringLength"></param>
        /// <returns>string</returns>
        public string ValidateString(ref int savedOffset, ref int stringLength)
        {
            // Check if we're past the end of the message (unable to get length indicator)
            if (((offset - initialOffset) + 2) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // Get string length 
            ushort lengthIndicatorSize = CopyUnsignedBinaryIntegralShort(message, offset, Endian.EndianLittle);

            // Check if we're past the end of the message
            if (((offset - initialOffset) + 2 + lengthIndicatorSize) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                        
            // Create a string
            char[] chars = new char[lengthIndicatorSize];
            // The characters start right after the 2-byte length prefix.
            int from = offset+2;
            for(int i=0; i < lengthIndicatorSize; i++)
            {
                chars[i]=((char)message[from+i]); 
            }

            string str = new string(chars);
            // savedOffset points at the first character, not at the length prefix. stringLength is
            // the character count, so a zero-length string gives 0 and an empty string.
            savedOffset = offset + 2;
            stringLength = lengthIndicatorSize;
            // The position moves past the prefix and the characters together. For the string "AB",
            // it moves 4 bytes.
            offset +=(2 + lengthIndicatorSize);

            return str;
        }

        /// <summary>
        ///  Validate string
        ///  <returns>string</returns>
        /// </summary>
        public string ValidateString()
        {
            // Check if we're past the end of the message (unable to get length indicator)
            if (((offset - initialOffset) + 2) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // Get string length 
            ushort lengthIndicatorSize = CopyUnsignedBinaryIntegralShort(message, offset, Endian.EndianLittle);

            // Check if we're past the end of the message
            if (((offset - initialOffset) + 2 + lengthIndicatorSize) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            
            // Create a string
            char[] chars = new char[lengthIndicatorSize];
            int from = offset + 2;

            for(int i=0; i < lengthIndicatorSize; i++)
            {
                chars[i] = (char)message[from+i]; 
            }

            string str = new string(chars);
            offset += (2 + lengthIndicatorSize);
            return str;
        }

        /// <summary>
        /// Copy string into StringBuilder
        /// </summary>
        /// <param name="sb"></param>
        public void ValidateString(StringBuilder sb)
        {
            // Check if we're past the end of the message (unable to get length indicator)
            if (((offset - initialOffset) + 2) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // Get string length 
            ushort lengthIndicatorSize = CopyUnsignedBinaryIntegralShort(message, offset, Endian.EndianLittle);

            // Check if we're past the end of the message
            if (((offset - initialOffset) + 2 + lengthIndicatorSize) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            // The builder is cleared only after both bounds checks pass, so a message that is too
            // short leaves the caller's contents unchanged.
            sb.Length = 0;

            // Append  chars
            int from = offset + 2;

            for(int i=0; i < lengthIndicatorSize; i++)
            {
                sb.Append((char)message[from+i]);
            }

            offset += (2 + lengthIndicatorSize);
        }

        #region private methods that copy ASCII data
        /// <summary>
        /// Each hex byte value is written as two ASCII characters. The size given here is a
        /// character count, so only even counts up to 16 (8 bytes) are accepted. A byte takes two.
        /// </summary>
        private static byte CopyAsciiHexadecimalIntegralUnsignedByte(byte[] data, int offset, Endian endian)
        {

            int length = 2;
            if (( length %2 != 0) || (length > 16))
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyAsciiHexadecimalIntegral(data, offset, endian, length);
            return (byte)result;
        }

        /// <summary>
        /// Two characters decode to one byte. For "1F" the result is 0x1F.
        /// </summary>
        private static ushort CopyAsciiHexadecimalIntegralUnsignedShort(byte[] data, int offset, Endian endian)
        {
            int length = 2;
            if ((length % 2 != 0) || (length > 16))
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyAsciiHexadecimalIntegral(data, offset, endian, length);
            return (ushort)result;
        }

        /// <summary>
        /// Four characters decode to two bytes. Big endian "1234" gives 0x1234, and little endian
        /// gives 0x3412, because the pairs are read in order "12", "34".
        /// </summary>
        private static uint CopyAsciiHexadecimalIntegralUnsignedInt(byte[] data, int offset, Endian endian)
        {

            int length = 4;
            if ((length % 2 != 0) || (length > 16))
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyAsciiHexadecimalIntegral(data, offset, endian, length);
            return (uint)result;
        }

        /// <summary>
        /// Eight characters decode to four bytes. The result never goes beyond 32 bits even though
        /// the return type is ulong.
        /// </summary>
        private static ulong CopyAsciiHexadecimalIntegralUnsignedLong(byte[] data, int offset, Endian endian)
        {
            int length = 8;
            if ((length % 2 != 0) || (length > 16))
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyAsciiHexadecimalIntegral(data, offset, endian, length);
            return result;
        }

        /// <summary>
        /// size is the number of ASCII characters and must be even. Each pair of characters becomes
        /// one byte, in the byte order given.
        /// </summary>
        private static ulong CopyAsciiHexadecimalIntegral(byte[] data, int offset, Endian endian, int size)
        {
            ulong result = 0;
            for (int i= 0; i<size; i+=2)
            {
                int upper ;
                int lower;
                int index = offset + i;

                // Digits 0-9 (48-57), uppercase A-F (65-70) and lowercase a-f (97-102) are
                // accepted in either case. Any other character throws InvalidFormat.
                if (data[index] >= 48 && data[index] <= 57)
                    upper = (data[index] - 48);
                else if (data[index] >= 65 && data[index] <= 70)
                    upper = (data[index] - 65) + 10;
                else if (data[index] >= 97 && data[index] <= 102)
                    upper = (data[index] - 97) + 10;
                else
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);

                if (data[index+1] >= 48 && data[index + 1] <= 57)
                    lower = (data[index + 1] - 48);
                else if (data[index + 1] >= 65 && data[index + 1] <= 70)
                    lower = (data[index + 1] - 65) + 10;
                else if (data[index + 1] >= 97 && data[index + 1] <= 102)
                    lower = (data[index + 1] - 97) + 10;
                else
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);

                // In little endian, pair i/2 goes into byte i/2. In big endian, the first pair
                // goes into the highest byte. With size 4, pair 0 is shifted left by 8 bits and
                // pair 1 by 0 bits.
                result |= ((endian == Endian.EndianLittle) ? ((ulong)((upper << 4) | lower) << (((i / 2) * 8)))
                    : ((ulong)((upper << 4) | lower) << (((size - i) / 2 - 1) * 8)));

            }

            return result;
        }

        /// <summary>
        ///  Validate ascii hexadecimal byte
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>ascii hexadecimal byte</returns>
        public byte ValidateAsciiHexadecimalByte(Endian endian, int[] savedOffset)
        {
            // One byte is written as two hexadecimal characters.
            int numberOfBytes = 2;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            byte result = CopyAsciiHexadecimalIntegralUnsignedByte(message, offset, endian);
            // Here the start index is written through an array argument instead of a ref. A null
            // array skips recording it.
            if (savedOffset != null)
                savedOffset[0] = offset;
            offset += numberOfBytes;
            return result;
        }


        /// <summary>
        /// Validate ascii hexadecimal short
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>hexadecimal short</returns>
        [CLSCompliant(false)]
        public ushort ValidateAsciiHexadecimalShort(Endian endian, ref int savedOffset)
        {
            int numberOfBytes = 2;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ushort result = CopyAsciiHexadecimalIntegralUnsignedShort(message, offset, endian);
            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate ascii hexadecimal short
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>ascii hexadecimal short</returns>
        [CLSCompliant(false)]
        public ushort ValidateAsciiHexadecimalShort(Endian endian)
        {
            int savedOffset = 0;
            ushort result = ValidateAsciiHexadecimalShort(endian, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate ascii hexadecimal int
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>ascii hexadecimal int</returns>
        [CLSCompliant(false)]
        public uint ValidateAsciiHexadecimalInt(Endian endian, ref int savedOffset)
        {
            // numberOfBytes counts characters in the message, so this field takes 4 bytes and
            // decodes to a value of at most 0xFFFF.
            int numberOfBytes = 4;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyAsciiHexadecimalIntegralUnsignedInt(message, offset, endian);
            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }
       
        /// <summary>
        /// Validate ascii hexadecimal long
        /// </summary>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>ascii hexadecimal long</returns>
        [CLSCompliant(false)]
        public ulong ValidateAsciiHexadecimalLong(Endian endian, ref int savedOffset)
        {
            // This field takes 8 characters and decodes to a value of at most 0xFFFFFFFF.
            int numberOfBytes = 8;

            // Check if we're past the end of the message
            if (((offset - initialOffset) + numberOfBytes) > length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyAsciiHexadecimalIntegralUnsignedLong(message, offset, endian);
            savedOffset = offset;
            offset += numberOfBytes;
            return result;
        }

        /// <summary>
        /// Validate ascii hexadecimal long
        /// </summary>
        /// <param name="endian"></param>
        /// <returns>ascii hexadecimal long</returns>
        [CLSCompliant(false)]
        public ulong ValidateAsciiHexadecimalLong(Endian endian)
        {
            int savedOffset = 0;
            ulong result = ValidateAsciiHexadecimalLong(endian, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Compute byte in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>byte</returns>
        private static byte CopyUnsignedAsciiIntegralByte(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.UnsignedByte;
            byte result = 0;
            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (data[index] >= 48 && data[index] <= 57)
                {
                    // The overflow test runs only once the digit count reaches Digits10, so
                    // shorter inputs cannot overflow. It throws OutOfRange when result*10 + digit
                    // would go past MaxValue.
                    if (i >= digitCounts.Digits10  && result > (digitCounts.MaxValue - (byte)(data[index] - 48)) / 10)
                         throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    
                    // The cast back to byte follows a check that keeps the value within range, so
                    // the truncation does not lose anything.
                    result = (byte)(10 * result + (byte)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }

            }

            return result;
        }




        /// <summary>
        /// Compute ushort in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>ushort</returns>
        private static ushort CopyUnsignedAsciiIntegralShort(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.UnsignedShort;
            ushort result = 0;

            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (data[index] >= 48 && data[index] <= 57)
                {
                    // This uses the same Digits10 guard as the byte version, with the ushort
                    // limits, for example "65535" is accepted and "65536" is rejected.
                    if (i >= digitCounts.Digits10 && result > (digitCounts.MaxValue - (byte)(data[index] - 48)) / 10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

                    result = (ushort)(10 * result + (byte)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }

            }


            return result;
        }

        /// <summary>
        /// Compute int in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>int</returns>
        private static uint CopyUnsignedAsciiIntegralInt(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.UnsignedInt;
            uint result = 0;
            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (data[index] >= 48 && data[index] <= 57)
                {
                    if (i >= digitCounts.Digits10 && result > (digitCounts.MaxValue - (byte)(data[index] - 48)) / 10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

                    result = (10 * result + (byte)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }
            }
            return result;
        }

        /// <summary>
        /// Compute long in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>long</returns>
        private static ulong CopyUnsignedAsciiIntegralLong(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.UnsignedLong;
            ulong result = 0;
            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (data[index] >= 48 && data[index] <= 57)
                {
                    if (i >= digitCounts.Digits10 && result > (digitCounts.MaxValue - (byte)(data[index] - 48)) / 10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

                    // In ulong arithmetic, any overflow would wrap silently. The guard above has
                    // to reject it before this multiplication happens.
                    result = 10 * result + (byte)(data[index] - 48);
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }
            }


            return result;
        }

       /// <summary>
        /// Validate unsigned ascii integral byte
       /// </summary>
       /// <param name="length"></param>
       /// <param name="savedOffset"></param>
       /// <returns>unsigned ascii integral byte</returns>
        public byte ValidateUnsignedAsciiIntegralByte(int length, int[] savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            byte result = CopyUnsignedAsciiIntegralByte(length, message, offset);
            if (savedOffset != null)
                savedOffset[0] = offset;
            offset += length;
            return result;
        }
              
        
        /// <summary>
        /// Validate unsigned ascii integral byte
        /// </summary>
        /// <param name="length"></param>
        /// <returns>unsigned ascii integral byte</returns>
        public byte ValidateUnsignedAsciiIntegralByte(int length)
        {
            // Passing null skips recording the start index.
            return ValidateUnsignedAsciiIntegralByte(length, null);
        }
        
        /// <summary>
        /// Validate unsigned ascii integral short
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedAsciiIntegralShort(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ushort result = CopyUnsignedAsciiIntegralShort(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral short
        /// </summary>
        /// <param name="length"></param>
        /// <returns>unsigned ascii integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedAsciiIntegralShort(int length)
        {
            int savedOffset = 0;
            ushort result = ValidateUnsignedAsciiIntegralShort(length, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral int
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedAsciiIntegralInt(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyUnsignedAsciiIntegralInt(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral int
        /// </summary>
        /// <param name="length"></param>
        /// <returns>unsigned ascii integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedAsciiIntegralInt(int length)
        {
            int savedOffset = 0;
            uint result = ValidateUnsignedAsciiIntegralInt(length, ref savedOffset);
            return result; 
        }
        
        /// <summary>
        /// Validate unsigned ascii integral long
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedAsciiIntegralLong(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedAsciiIntegralLong(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }
                
        /// <summary>
        /// Validate unsigned ascii integral long
        /// </summary>
        /// <param name="length"></param>
        /// <returns>unsigned ascii integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedAsciiIntegralLong(int length)
        {
            int savedOffset = 0;
            ulong result = ValidateUnsignedAsciiIntegralLong(length, ref savedOffset);
            return result;
        }
        
        /// <summary>
        /// Validate unsigned ascii integral
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedAsciiIntegral(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedAsciiIntegralLong(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral
        /// </summary>
        /// <param name="length"></param>
        /// <returns>unsigned ascii integral</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedAsciiIntegral(int length)
        {
            int savedOffset = 0;
            ulong result = ValidateUnsignedAsciiIntegral(length, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral byte in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="endian"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral byte</returns>
        public byte ValidateUnsignedAsciiIntegralByte(int length, byte lower, byte upper, Endian endian, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            byte result = CopyUnsignedAsciiIntegralByte(length, message, offset);
            // The range check runs after decoding and before the position moves. A value out of
            // range leaves the field unconsumed.
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += length;
            return result;
        }
        
        /// <summary>
        /// Validate unsigned ascii integral short in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedAsciiIntegralShort(int length, ushort lower, ushort upper, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ushort result = CopyUnsignedAsciiIntegralShort(length, message, offset);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += length;
            return result;
        }
        
        /// <summary>
        /// Validate unsigned ascii integral short in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <returns>unsigned ascii integral short</returns>
        [CLSCompliant(false)]
        public ushort ValidateUnsignedAsciiIntegralShort(int length, ushort lower, ushort upper)
        {

            int savedOffset = 0;
            ushort result = ValidateUnsignedAsciiIntegralShort(length, lower, upper, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral int in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedAsciiIntegralInt(int length, uint lower, uint upper, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            uint result = CopyUnsignedAsciiIntegralInt(length, message, offset);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral int in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <returns>unsigned ascii integral int</returns>
        [CLSCompliant(false)]
        public uint ValidateUnsignedAsciiIntegralInt(int length, uint lower, uint upper)
        {
            int savedOffset = 0;
            uint result = ValidateUnsignedAsciiIntegralInt(length, lower, upper, ref savedOffset);
            return result;
        }

        /// <summary>
        /// Validate unsigned ascii integral long in a specified range
        /// </summary>
        /// <param name="length"></param>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="savedOffset"></param>
        /// <returns>unsigned ascii integral long</returns>
        [CLSCompliant(false)]
        public ulong ValidateUnsignedAsciiIntegralLong(int length, ulong lower, ulong upper, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            ulong result = CopyUnsignedAsciiIntegralLong(length, message, offset);
            if (result < lower || result > upper)
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);

            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Compute signed short in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>signed short</returns>
        private static short CopySignedAsciiIntegralShort(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.SignedShort;
            bool isNegative = false;

            short result = 0;

            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (43 == data[index] || 45 == data[index])
                {
                    if (i > 0)
                        throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                    
                    if (45 == data[index])
                        isNegative = true;
                }
                else if (data[index] >= 48 && data[index] <= 57)
                {
                    // The overflow guard compares the magnitude with MaxValue only, so a magnitude
                    // equal to the absolute value of MinValue is rejected. For example "-32768"
                    // throws OutOfRange. The index i includes a sign character, so a signed field
                    // gets one more digit before the guard starts.
                    if (i >= digitCounts.Digits10 && result > ((short)digitCounts.MaxValue - (short)(data[index] - 48)) / 10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    
                    result = (short)(10 * result + (short)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }

            }
            // A field made of only a sign, or of nothing, decodes to 0.
            if (true == isNegative)
                result = (short)(result * -1);

            return result;
        }
        /// <summary>
        /// Compute signed int in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>signed int</returns>
        private static int CopySignedAsciiIntegralInt(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.SignedInt;
            var isNegative = false;

            int result = 0;

            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (43 == data[index] || 45 == data[index])
                {
                    if (i > 0)
                        throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                    
                    if (45 == data[index])
                        isNegative = true;
                }
                else if (data[index] >= 48 && data[index] <= 57)
                {
                    // For ints, a magnitude up to 2147483647 is accepted. A negative value is made
                    // by multiplying by -1 after all the digits are read.
                    if (i >= digitCounts.Digits10 && result > ((int)digitCounts.MaxValue - (short)(data[index] - 48))/10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    
                    result = (10 * result + (short)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }

            }
            if (true == isNegative)
                result = (result * -1);

            return result;
        }

        /// <summary>
        /// Compute long in ASCII format
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns>signed long</returns>
        private static long CopySignedAsciiIntegralLong(int length, byte[] data, int offset)
        {
            ConvertedNumericType digitCounts = ConvertedNumericType.SignedLong;
            var isNegative = false;

            long result = 0;

            for (int i = 0; i < length; i++)
            {
                int index = i + offset;
                if (43 == data[index] || 45 == data[index])
                {
                    if (i > 0)
                        throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                   
                    if (45 == data[index])
                        isNegative = true;
                }
                else if (data[index] >= 48 && data[index] <= 57)
                {
                    if (i >= digitCounts.Digits10 && result > ((long)digitCounts.MaxValue - (short)(data[index] - 48)) / 10)
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    
                    result = (10 * result + (short)(data[index] - 48));
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                }

            }
            if (true == isNegative)
                result = (result * -1);

            return result;
        }

        /// <summary>
        /// Validate signed ascii integral short
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>signed ascii integral short</returns>
        public short ValidateSignedAsciiIntegralShort(int length, int[] savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            short result = CopySignedAsciiIntegralShort(length, message, offset);
            if (savedOffset != null)
                savedOffset[0] = offset;
            offset += length;
            return result;
        }


        /// <summary>
        /// Validate signed ascii integral int
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>signed ascii integral int</returns>
        public int ValidateSignedAsciiIntegralInt(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            int result = CopySignedAsciiIntegralInt(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }

        /// <summary>
        /// Validate signed ascii integral long
        /// </summary>
        /// <param name="length"></param>
        /// <param name="savedOffset"></param>
        /// <returns>signed ascii integral long</returns>
        public long ValidateSignedAsciiIntegralLong(int length, ref int savedOffset)
        {
            // Check if we're past the end of the message
            if (((offset - initialOffset) + length) > this.length)
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            long result = CopySignedAsciiIntegralLong(length, message, offset);
            savedOffset = offset;
            offset += length;
            return result;
        }
               
        /// <summary>
        /// Validate signed ascii integral long
        /// </summary>
        /// <param name="length"></param>
        /// <returns>signed ascii integral long</returns>
        public long ValidateSignedAsciiIntegralLong(int length)
        {
            // The start index from the ref overload is discarded.
            int savedOffset = 0;
            long result = ValidateSignedAsciiIntegralLong(length, ref savedOffset);
            return result;
        }
        #endregion


        }

}
