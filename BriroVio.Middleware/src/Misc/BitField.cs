using System;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// This is intended to read from a bitfield upto 64 bits length
    /// and used within offsets available in a single long. 
    /// </summary>
    [CLSCompliant(false)]
    public class BitField
    {
        private int offset;
        private int length;
        private long mask;

        /// <summary>
        /// Constructor sets the mask based on offset + length
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public BitField(int offset, int length)
        {
            this.offset = offset;
            this.length = length;
            // The shift is done on int, so offset plus length must stay within 31 bits. Example:
            // offset 3, length 2 gives mask 0b11000, which is 0x18.
            mask = ((1 << this.length) - 1) << this.offset;

        }
        /// <summary>
        /// Gets the shifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>bitfield for 8 bit bitmap</returns>
        public byte GetShifted(byte bitmap)
        {
            // Masks first, then shifts the field down to bit 0. Example: bitmap 0x1C with offset
            // 3, length 2 gives (0x1C & 0x18) >> 3 = 3.
            return (byte)((bitmap & mask) >> offset);
        }

        /// <summary>
        /// Gets the shifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>bitfield for 16 bit bitmap</returns>
        public ushort GetShifted(ushort bitmap)
        {
            return (ushort)((bitmap & mask) >> offset);
        }

        /// <summary>
        /// Gets the shifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>bitfield for 32 bit bitmap</returns>
        public uint GetShifted(uint bitmap)
        {
            return (uint)((bitmap & mask) >> offset);
        }

        /// <summary>
        /// Gets the unshifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public byte GetUnshifted(byte bitmap)
        {
            // Keeps the field at its original bit position, so the result is comparable with other
            // masked values but not with MaxValue.
            return (byte)((bitmap & mask));
        }

        /// <summary>
        /// Gets the shifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>bitfield for 16 bit bitmap</returns>
        public char GetShifted(char bitmap)
        {
            return (char)((bitmap & mask) >> offset);
        }

        /// <summary>
        /// Gets the unshifted value
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public char GetUnshifted(char bitmap)
        {
            return (char)((bitmap & mask));
        }
        /// <summary>
        /// Sets the field in the buffer passed
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="idx"></param>
        /// <param name="value"></param>
        public void Set(byte[] buffer, int idx, byte value)
        {
            // Only ORs the value in, so bits already set in the field stay set; the buffer byte
            // must be zeroed before writing a new value. The value is not masked to the field
            // length.
            buffer[idx] |= (byte)(value << offset);
        }
        /// <summary>
        /// Sets a field in the bitmap passed
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="value"></param>
        /// <returns>Byte GetBitmap</returns>
        public byte Set(byte bitmap, int value)
        {
            // The parameter is a copy, so the caller must use the returned value; the argument
            // itself is not changed.
            return (bitmap = (byte)(bitmap | value << offset));
        }

        /// <summary>
        /// Sets a field in the bitmap passed
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="value"></param>
        /// <returns>UShort GetBitmap</returns>
        public ushort Set(ushort bitmap, int value)
        {
            return (bitmap = (ushort)(bitmap | value << offset));
        }

        /// <summary>
        /// Sets a field in the bitmap passed
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="value"></param>
        /// <returns>GetUInt GetBitmap</returns>
        public uint Set(uint bitmap, long value)
        {
            // The long value is shifted before narrowing to uint, so bits pushed above bit 31 are
            // dropped.
            return (bitmap = (uint)(bitmap | value << offset));
        }
        /// <summary>
        /// GetLength - Number of BitsPerWord in word, 
        /// </summary>
        public int Length
        {
            get { return length; }
        }
        /// <summary>
        /// GetOffset
        /// </summary>
        public int Offset
        {
            get { return offset; }
        }
        /// <summary>
        /// Offset + Length - for iteration
        /// </summary>
        public int OffsetPlusLength
        {
            // First bit position after this field; the next adjacent field can start here.
            get { return offset + length; }
        }
        /// <summary>
        /// Get Max value possible given length, i.e. Length = 8 would give 255
        /// </summary>
        public int MaxValue
        {
            // Example: length 3 gives 7. Like the mask, this is computed on int.
            get { return (1 << length) - 1; }
        }
    }

}
