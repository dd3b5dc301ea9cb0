/*
 * Describes each of the eight integral types by byte size, maximum value held as ulong, minimum
 * value held as long, and the number of decimal digits it can always hold. The descriptors are
 * shared static instances made through a private constructor, so other code reads them but cannot
 * create new ones.
 */
using System.Diagnostics.CodeAnalysis;

namespace BriroVio.Middleware.BrivaTec
{
	internal class ConvertedNumericType
	{
		// Minimum number of bits necessary to store 10^X is log2(10^X) = X*log2(10) = X*3.32 = X*301/1000
		private static int CalculateDigits10( int bits )
		{
			// Integer division truncates, so 16 bits gives 16*301/1000 = 4: every 4-digit decimal
			// fits, but not every 5-digit one. 64 bits gives 19.
			return ( bits * 301 / 1000 );
		}

		public static ConvertedNumericType UnsignedByte = new ConvertedNumericType( sizeof( byte ),
			byte.MaxValue, byte.MinValue, CalculateDigits10( 8 * sizeof( byte ) ) );

		public static ConvertedNumericType UnsignedShort = new ConvertedNumericType( sizeof( ushort ),
			ushort.MaxValue, ushort.MinValue, CalculateDigits10( 8 * sizeof( ushort ) ) );

		public static ConvertedNumericType UnsignedInt = new ConvertedNumericType( sizeof( uint ),
			uint.MaxValue, uint.MinValue, CalculateDigits10( 8 * sizeof( uint ) ) );

		public static ConvertedNumericType UnsignedLong = new ConvertedNumericType( sizeof( ulong ),
			ulong.MaxValue, (long)ulong.MinValue, CalculateDigits10( 8 * sizeof( ulong ) ) );

		public static ConvertedNumericType SignedByte = new ConvertedNumericType( sizeof( sbyte ),
			(ulong)sbyte.MaxValue, sbyte.MinValue, CalculateDigits10( 8 * sizeof( sbyte ) ) );

		/// <summary>
		/// The signed types pass one bit fewer because the sign bit holds no magnitude, so 15 bits
		/// gives 4 digits and 63 bits gives 18.
		/// </summary>
		public static ConvertedNumericType SignedShort = new ConvertedNumericType( sizeof( short ),
			(ulong)short.MaxValue, short.MinValue, CalculateDigits10( ( 8 * sizeof( short ) ) - 1 ) );

		public static ConvertedNumericType SignedInt = new ConvertedNumericType( sizeof( int ),
			int.MaxValue, int.MinValue, CalculateDigits10( ( 8 * sizeof( int ) ) - 1 ) );

		public static ConvertedNumericType SignedLong = new ConvertedNumericType( sizeof( long ),
			long.MaxValue, long.MinValue, CalculateDigits10( ( 8 * sizeof( long ) ) - 1 ) );

		private ConvertedNumericType( int size,
			ulong maxValue,
			long minValue,
			int digits10 )
		{
			this.size = size;
			this.maxValue = maxValue;
			this.minValue = minValue;
			this.digits10 = digits10;
		}

		/// <summary>
		/// The maximum is a ulong and the minimum a long so that both extremes of every listed type
		/// fit without overflow, such as ulong.MaxValue and long.MinValue.
		/// </summary>
		public ulong MaxValue
		{
			get { return maxValue; }
		}

		public long MinValue
		{
			get { return minValue; }
		}

		public int Size
		{
			get { return size; }
		}

		public int Digits10
		{
			get { return digits10; }
		}

		private int size;
		private ulong maxValue;
		private long minValue;
		private int digits10;
	}
}
