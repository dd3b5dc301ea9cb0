// Stand-in for the part of the managed zlib port that is absent from this tree (only Adler32 and
// ZStreamException of it are here): the constants that ZlibCompressor uses, with zlib's values.
namespace ComponentAce.Compression.Libs.zlib
{
	public sealed class zlibConst
	{
		public const int Z_OK = 0;
		public const int Z_STREAM_END = 1;
		public const int Z_NEED_DICT = 2;
		public const int Z_DATA_ERROR = -3;
		public const int Z_MEM_ERROR = -4;
		public const int Z_BUF_ERROR = -5;

		public const int Z_FINISH = 4;
	}
}
