/*
 * Sizes a compression output buffer as the source length plus 0.1% plus 13 bytes, so 1000 gives
 * 1014.
 */
namespace BriroVio.Middleware.Compressors
{
    class CompressorHelper
    {
        public static int MelvilixCompressGetDestinationBufferLength(int sourceLength)
        {
            return (int)(sourceLength * 1001d / 1000d + 1 + 12);
        }
    }
}
