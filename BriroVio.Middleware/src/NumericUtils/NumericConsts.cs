/*
 * Holds byte sizes, value limits and bit widths of the integral types. Each bit width is the size
 * multiplied by CharBit.
 */
using System;

namespace BriroVio.Middleware.NumericUtils
{
    public class NumericConsts
    {
        public const int MaxIntLength = 8;

        public const int CharBit = 8;

        //Unsigned
        public const int SizeUnsignedByte = 1;
        public const byte MaxValueUnsignedByte = 0xFF;
        public const int SizeUnsignedShort = 2;
        [CLSCompliant(false)]
        public const ushort MaxValueUnsignedShort = 0xFFFF;
        public const int SizeUnsignedInt = 4;
        [CLSCompliant(false)]
        public const uint MaxValueUnsignedInt = 0xFFFFFFFF;
        public const int SizeUnsignedLong = 8;
        [CLSCompliant(false)]
        public const ulong MaxValueUnsignedLong = 0xFFFFFFFFFFFFFFFF;

        //Signed
        public const int SizeSignedByte = 1;
        [CLSCompliant(false)]
        public const sbyte MaxValueSignedByte = 0x7F;
        /// <summary>
        /// The unchecked cast keeps the bit pattern, so 0x80 becomes -128. A checked constant
        /// conversion of 128 to sbyte would not compile.
        /// </summary>
        [CLSCompliant(false)]
        public const sbyte MinValueSignedByte = unchecked((sbyte)0x80);
        public const int SizeSignedShort = 2;
        public const short MaxValueSignedShort = 0x7FFF;
        public const short MinValueSignedShort = unchecked((short)0x8000);
        public const int SizeSignedInt = 4;
#pragma warning disable 0429
        public const int MaxValueSignedInt = 0x7FFFFFFF;
        /// <summary>
        /// 0x80000000 is a uint literal, and the unchecked cast turns it into -2147483648.
        /// </summary>
        public const int MinValueSignedInt = unchecked((int)0x80000000);
#pragma warning restore 0429
        public const int SizeSignedLong = 8;
        public const long MaxValueSignedLong = 0x7FFFFFFFFFFFFFFF;
        public const long MinValueSignedLong = unchecked((long)0x8000000000000000);

        /// <summary>
        /// Every 18-digit decimal fits in a long, but 19-digit values above 9223372036854775807 do
        /// not. Every 19-digit value fits in a ulong.
        /// </summary>
        public const long SignedLongDigits10 = 18;
        public const long UNSignedLongDigits10 = 19;


        /// <summary>
        /// For example, SizeUnsignedShort 2 times CharBit 8 gives 16 bits.
        /// </summary>
        public const int SizeUnsignedByteCharBit = SizeUnsignedByte * CharBit;
        public const int SizeUnsignedShortCharBit = SizeUnsignedShort * CharBit;
        public const int SizeUnsignedIntCharBit = SizeUnsignedInt * CharBit;
        public const int SizeUnsignedLongCharBit = SizeUnsignedLong * CharBit;

        public const int SizeSignedByteCharBit = SizeSignedByte * CharBit;
        public const int SizeSignedShortCharBit = SizeSignedShort * CharBit;
        public const int SizeSignedIntCharBit = SizeSignedInt * CharBit;
        public const int SizeSignedLongCharBit = SizeSignedLong * CharBit;
    };
}
