/*
 * Adapts zlib deflate and inflate to the compressor interface and turns zlib result codes into
 * StatusCode values. Each instance keeps one stream per direction and reuses it on every call. The
 * stream is pointed at the caller's buffers and runs a full one-shot init, process and end cycle.
 * Empty input short-circuits to a zero length without calling zlib.
 */
using System;
using BriroVio.Middleware.BrivaTec;
using ComponentAce.Compression.Libs.zlib;

namespace BriroVio.Middleware.Compressors
{
    public class ZlibCompressor : ICompressor
    {
        public const String CompressorId = "Zlib";

        ZStream uncompressStream = new ZStream();
        ZStream compressStream = new ZStream();

        public StatusCode Decompress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int decompressedLength)
        {
            StatusCode returnCode = StatusCode.StatusCodeSuccess;
            if (sourceLength == 0)
            {
                decompressedLength = 0;
                return returnCode;
            }
            int errorCode = Uncompress(destination, destinationOffset, destinationLength, source, sourceOffset, sourceLength, ref decompressedLength);
            if (errorCode != 0)
            {
                returnCode = ZlibErrorToStatusCode(errorCode);
            }
            return returnCode;
        }

        public StatusCode Compress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int compressedLength)
        {
            StatusCode returnCode = StatusCode.StatusCodeSuccess;
            if (sourceLength == 0)
            {
                compressedLength = 0;
                return returnCode;
            }
            // Level 1 is zlib's fastest compression setting.
            int errorCode = Compress2(destination, destinationOffset, destinationLength, source, sourceOffset, sourceLength, ref compressedLength, 1);
            if (errorCode != 0)
            {
                returnCode = ZlibErrorToStatusCode(errorCode);
            }
            return returnCode;
        }


        /// <summary>
        /// Returns 0 on success, because the final inflateEnd result is passed back.
        /// </summary>
        private int Uncompress(byte[] dest, int destOffset, int destLen, byte[] source, int sourceOffset, int sourceLen, ref int decompressedLength)
        {
            int err;

            uncompressStream.next_in = source;
            uncompressStream.next_in_index = sourceOffset;
            uncompressStream.avail_in = sourceLen;
            uncompressStream.next_out = dest;
            uncompressStream.next_out_index = destOffset;
            uncompressStream.avail_out = destLen;

            err = uncompressStream.inflateInit();
            if (err != zlibConst.Z_OK) return err;

            // Z_FINISH with the whole input and output supplied asks inflate to finish in one
            // call. Any result other than Z_STREAM_END means it could not.
            err = uncompressStream.inflate(zlibConst.Z_FINISH);
            if (err != zlibConst.Z_STREAM_END)
            {
                uncompressStream.inflateEnd();
                // && binds tighter than ||, so this reads: a dictionary is needed, or output
                // stalled after all input was consumed. Both become Z_DATA_ERROR and then
                // InvalidFormat. A buffer error with input left over stays an overflow.
                if (err == zlibConst.Z_NEED_DICT || err == zlibConst.Z_BUF_ERROR && uncompressStream.avail_in == 0)
                {
                    return zlibConst.Z_DATA_ERROR;
                }
                // On other failures the bytes produced so far are still reported.
                decompressedLength = (int)(uncompressStream.total_out);
                return err;
            }
            decompressedLength = (int)(uncompressStream.total_out);
            err = uncompressStream.inflateEnd();
            return err;
        }

        private int Compress2(byte[] dest, int destOffset, int destLen, byte[] source, int sourceOffset, int sourceLen, ref int compressedLength, int level)
        {
            int err;

            compressStream.next_in = source;
            compressStream.next_in_index = sourceOffset;
            compressStream.avail_in = sourceLen;
            compressStream.next_out = dest;
            compressStream.next_out_index = destOffset;
            compressStream.avail_out = destLen;

            err = compressStream.deflateInit(level);
            if (err != zlibConst.Z_OK) return err;

            err = compressStream.deflate(zlibConst.Z_FINISH);
            if (err != zlibConst.Z_STREAM_END)
            {
                compressStream.deflateEnd();
                compressedLength = (int)(compressStream.total_out);
                // deflate returning Z_OK under Z_FINISH means it stopped because the output space
                // ran out. That becomes Z_BUF_ERROR and then BufferOverflow.
                if (err == zlibConst.Z_OK)
                {
                    return zlibConst.Z_BUF_ERROR;
                }
                return err;
            }

            err = compressStream.deflateEnd();
            compressedLength = (int)(compressStream.total_out);
            return err;
        }

        /// <summary>
        /// Memory errors become HeapEmpty, buffer errors BufferOverflow, data errors InvalidFormat,
        /// and every other nonzero code Failure.
        /// </summary>
        static StatusCode ZlibErrorToStatusCode(int errorCode)
        {
            switch (errorCode)
            {
                case zlibConst.Z_MEM_ERROR:
                    return StatusCode.StatusCodeHeapEmpty;
                case zlibConst.Z_BUF_ERROR:
                    return StatusCode.StatusCodeBufferOverflow;
                case zlibConst.Z_DATA_ERROR:
                    return StatusCode.StatusCodeInvalidFormat;
                default:
                    return StatusCode.StatusCodeFailure;
            }
        }
    }
}
