/*
 * Hands out compressors for CompressionType values through one static shared factory. Null, Rdc
 * and Zlib each get a fresh instance on every call, and any other value yields null.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Compressors
{
    class CompressorFactory
    {
        static CompressorFactory instance = new CompressorFactory();
        CompressorFactory() { }
        internal static CompressorFactory Instance { get { return instance; } }
        public ICompressor Create(CompressionType compressionType)
        {
            switch (compressionType)
            {
                case CompressionType.CompressionTypeNull:
                    return new NullCompressor();

                case CompressionType.CompressionTypeRdc:
                    return new RdcCompressor();

                case CompressionType.CompressionTypeZlib:
                    return new ZlibCompressor();

                default:
                    // Callers must check the result for null before using it.
                    return null;
            }
        }
    }

}
