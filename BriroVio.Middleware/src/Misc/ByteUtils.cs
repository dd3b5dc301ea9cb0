/*
 * Orders byte ranges lexicographically, treating a shorter range that matches the other's start as
 * smaller. It also hashes the first bufferLength bytes, so that ranges Compare finds equal get the
 * same hash.
 */
namespace BriroVio.Middleware.Misc
{
    public class ByteUtils
    {
        public static int Compare(byte[] lhsBuffer, int lOffset, byte[] rhsBuffer, int rOffset, int bufferLength)
        {
            for (int i = 0; i < bufferLength; ++i)
            {
                // C# bytes are unsigned, so bytes compare as 0 to 255: 0x80 sorts after 0x7F.
                int result = (lhsBuffer[i + lOffset] == rhsBuffer[i + rOffset]) ? 0 :
                                (lhsBuffer[i + lOffset] < rhsBuffer[i + rOffset]) ? -1 : 1;

                if (result != 0)
                    return result;
            }

            return 0;
        }

        public static int Compare(byte[] lhsBuffer, int lOffset, int lhsBufferLength, byte[] rhsBuffer, int rOffset, int rhsBufferLength)
        {
            int result;

            if (lhsBufferLength == rhsBufferLength)
            {
                result = Compare(lhsBuffer, lOffset, rhsBuffer, rOffset, lhsBufferLength);
            }
            else if (lhsBufferLength < rhsBufferLength)
            {
                // Only the shared prefix is compared, and an equal prefix puts the shorter range
                // first: {1,2} against {1,2,3} gives -1.
                result = Compare(lhsBuffer, lOffset, rhsBuffer, rOffset, lhsBufferLength);
                if (result == 0)
                    result = -1;
            }
            else
            {
                result = Compare(lhsBuffer, lOffset, rhsBuffer, rOffset, rhsBufferLength);
                if (result == 0)
                    result = 1;
            }

            return result;
        }

        /// <summary>
        /// Both ranges start at offset zero.
        /// </summary>
        public static int Compare(byte[] lhsBuffer, int lhsBufferLength, byte[] rhsBuffer, int rhsBufferLength)
        {
            return Compare(lhsBuffer, 0, lhsBufferLength, rhsBuffer, 0, rhsBufferLength);
        }

        /// <summary>
        /// Hash of the first bufferLength bytes, so buffers that Compare finds equal hash alike
        /// whatever their capacity.
        /// </summary>
        public static int GetHashCode(byte[] buffer, int bufferLength)
        {
            int hash = 17;
            for (int i = 0; i < bufferLength; ++i)
            {
                // unchecked lets the hash wrap around on overflow rather than throw in a checked
                // build.
                hash = unchecked(hash * 31 + buffer[i]);
            }
            return hash;
        }
    }
}
