/*
 * Satisfies the compressor interface without transforming data. Both directions copy the source
 * bytes unchanged into the destination and report the source length as the output length.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Compressors
{
    public class NullCompressor : ICompressor
    {
        public const String CompressorId = "Null";

        public StatusCode Decompress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int decompressedLength)
        {
            StatusCode returnCode = StatusCode.StatusCodeSuccess;
            // When the destination is shorter than the source, this returns a buffer overflow
            // before copying anything, and decompressedLength keeps its incoming value.
            if (destinationLength < sourceLength)
            {
                returnCode = StatusCode.StatusCodeBufferOverflow;
            }
            else
            {
                Array.Copy(source, sourceOffset, destination, destinationOffset, sourceLength);
                decompressedLength = sourceLength;
    	    }
            return returnCode;
        }

        public StatusCode Compress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int compressedLength)
        {
            StatusCode returnCode = StatusCode.StatusCodeSuccess;
            // Same rule as decompression: equal lengths succeed, so a 100-byte source needs at
            // least 100 destination bytes.
            if (destinationLength < sourceLength)
            {
                returnCode = StatusCode.StatusCodeBufferOverflow;
            }
            else
            {
                Array.Copy(source, sourceOffset, destination, destinationOffset, sourceLength);
                compressedLength = sourceLength;
            }
            return returnCode;
        }
    }
}
