using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// Used to serialize a buffer. 
    /// The buffer is unbound. 
    /// It grows to accommodate the incoming data.
    /// </summary>
    public class SerializableBuffer
    {
        public SerializableBuffer()
        {
        }

        /// <summary>
        /// Amount of data.
        /// </summary>
        public int DataLength
        {
            get { return dataLength; }
        }

        /// <summary>
        /// The buffer. Note: the buffer may be larger than the data.
        /// </summary>
        public byte[] Buffer
        {
            get { return buffer; }
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            // Reset first, so a zero-length message leaves no data and a failed read does not
            // report the earlier length.
            dataLength = 0;

            int count = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);

            if (count > 0)
            {
                // Grows before copying so the validator can write count bytes starting at 0.
                AdjustBufferSize(count);
                messageValidator.ValidateBytesCopy(count, buffer, 0);
                // The length is set only after the copy completes.
                dataLength = count;
            }
        }

        /// <summary>
        /// Makes sure that buffer is at least as long as requiredLength,
        /// </summary>
        /// <param name="requiredLength"></param>
        private void AdjustBufferSize(int requiredLength)
        {
            int oldSize = (buffer == null) ? 0 : buffer.Length;

            if (requiredLength > oldSize)
            {
                // Increase the buffer size to an estimated long term need
                // adjustment taken from string builder
                int newSize = Math.Max(requiredLength, oldSize + oldSize / 2);
                newSize += 3;
                newSize &= (~3); // Align to 4 byte boundary

                byte[] tmp = new byte[newSize];
                if (buffer != null)
                {
                    // Keeps the earlier contents; the buffer never shrinks.
                    Array.Copy(buffer, 0, tmp, 0, buffer.Length);
                }

                buffer = tmp;
            }
        }

        public void Reset()
        {
            // Keeps the buffer for reuse; only the data length goes back to zero.
            dataLength = 0;
        }

        /// <summary>
        /// Data Members
        /// </summary>
        private int dataLength;
        private byte[] buffer;
    }
}
