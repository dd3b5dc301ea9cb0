/*
 * Lists the compression algorithms by numeric tag and declares a compressor. The compressor turns
 * a source byte range into a destination range, reports the length it produced through a ref
 * argument and returns the outcome as a StatusCode.
 */
namespace BriroVio.Middleware.Compressors
{
    public enum CompressionType
    {
        CompressionTypeNull = 0,
        CompressionTypeRdc  = 1,
        CompressionTypeZlib = 2,
        /// <summary>
        /// Counts the three entries above it and is not an algorithm itself.
        /// </summary>
        NumCompressionTypes = 3
    }

    public interface ICompressor
    {
        StatusCode Decompress(byte[] destination, int destinationOffset, int destinationLength,
                              byte[] source, int sourceOffset, int sourceLength,
                              ref int decompressedLength);
        StatusCode Compress(byte[] destination, int destinationOffset, int destinationLength,
                            byte[] source, int sourceOffset, int sourceLength,
                            ref int compressedLength);
    }
}
