/*
 * Computes a running Adler-32 checksum over a byte range. Two sums are carried in the packed
 * value, updated for each byte and reduced modulo BASE after each block of at most NMAX bytes.
 */
namespace ComponentAce.Compression.Libs.zlib
{
	/// <summary>
	/// Implements an Adler-32 checksum.
	/// </summary>
	internal sealed class Adler32
	{
		// largest prime smaller than 65536
		private const int BASE = 65521;
		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		private const int NMAX = 5552;

		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			if (buf == null)
			{
				// A null buffer yields 1, the Adler-32 checksum of no data.
				return 1L;
			}
			// The low 16 bits hold the byte sum and the high 16 bits hold the sum of sums.
			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;
			while (len > 0)
			{
				int k = len < NMAX ? len : NMAX;
				len -= k;
				while (k >= 16)
				{
					unchecked
					{
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
						s1 += (buf[index++] & 0xff); s2 += s1;
					}
					k -= 16;
				}
				if (k != 0)
				{
					do
					{
						unchecked
						{
							s1 += (buf[index++] & 0xff); s2 += s1;
						}
					}
					while (--k != 0);
				}
				// Reducing once per block is enough because NMAX bounds how far the sums can grow.
				s1 %= BASE;
				s2 %= BASE;
			}
			// Example: adler 1 with one byte 97 gives s1 98 and s2 98, so the result is 98 << 16 |
			// 98.
			return (s2 << 16) | s1;
		}
	}
}
