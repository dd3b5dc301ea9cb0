// Stand-in for the part of the managed zlib port that is absent from this tree (only Adler32 and
// ZStreamException of it are here): the ZStream members that ZlibCompressor calls, for one-shot
// use with Z_FINISH. The zlib format itself is read and written by System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
	public sealed class ZStream
	{
		public byte[] next_in;
		public int next_in_index;
		public int avail_in;
		public byte[] next_out;
		public int next_out_index;
		public int avail_out;
		public long total_out;

		private int level;

		public int inflateInit()
		{
			total_out = 0;
			return zlibConst.Z_OK;
		}

		public int inflate(int flush)
		{
			MemoryStream input = new MemoryStream(next_in, next_in_index, avail_in);
			int length = 0;
			try
			{
				using (ZLibStream zlib = new ZLibStream(input, CompressionMode.Decompress))
				{
					int read;
					while (length < avail_out && (read = zlib.Read(next_out, next_out_index + length, avail_out - length)) > 0)
					{
						length += read;
					}
					bool hasMoreOutput = length == avail_out && zlib.Read(new byte[1], 0, 1) > 0;
					Advance(length, (int)(avail_in - input.Position));
					if (hasMoreOutput)
					{
						// The output is full before the stream ends: input is left over.
						avail_in = Math.Max(avail_in, 1);
						return zlibConst.Z_BUF_ERROR;
					}
				}
			}
			catch (InvalidDataException)
			{
				return zlibConst.Z_DATA_ERROR;
			}
			// A stream ends with the Adler-32 of its data; input cut short ends without it.
			byte[] data = next_out;
			int end = next_in_index + avail_in;
			if (end < 4 || new Adler32().adler32(1, data, next_out_index - length, length) !=
				((long)next_in[end - 4] << 24 | (long)next_in[end - 3] << 16 | (long)next_in[end - 2] << 8 | next_in[end - 1]))
			{
				avail_in = 0;
				return zlibConst.Z_BUF_ERROR;
			}
			return zlibConst.Z_STREAM_END;
		}

		public int inflateEnd()
		{
			return zlibConst.Z_OK;
		}

		public int deflateInit(int level)
		{
			this.level = level;
			total_out = 0;
			return zlibConst.Z_OK;
		}

		public int deflate(int flush)
		{
			MemoryStream output = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(output, level == 0 ? CompressionLevel.NoCompression
				: level == 1 ? CompressionLevel.Fastest : level == 9 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal, true))
			{
				zlib.Write(next_in, next_in_index, avail_in);
			}
			int length = (int)Math.Min(output.Length, avail_out);
			Array.Copy(output.GetBuffer(), 0, next_out, next_out_index, length);
			if (length < output.Length)
			{
				Advance(length, avail_in);
				return zlibConst.Z_OK;
			}
			Advance(length, 0);
			return zlibConst.Z_STREAM_END;
		}

		public int deflateEnd()
		{
			return zlibConst.Z_OK;
		}

		private void Advance(int outputLength, int inputLeft)
		{
			next_in_index += avail_in - inputLeft;
			avail_in = inputLeft;
			next_out_index += outputLength;
			avail_out -= outputLength;
			total_out += outputLength;
		}
	}
}
