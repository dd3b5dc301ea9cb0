/*
 * Packs a field header byte as a 5-bit content type at offset 0 with a 2-bit length code above it,
 * and maps byte counts 1, 2, 4 and 8 to codes 0 to 3 and back.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
namespace BriroVio.Middleware.GenericMessage
{
	internal class FieldHeader
	{
		internal static readonly BitField contentType = new BitField(0, 5);
		internal static readonly BitField length = new BitField(contentType.OffsetPlusLength, 2);

		/// <summary>
		/// Any other byte count, such as 3, throws an invalid-parameter exception.
		/// </summary>
		public static int IntegralLengthToLengthBits(int numberOfBytes)
		{
			switch (numberOfBytes)
			{
				case 1:
					return 0;
				case 2:
					return 1;
				case 4:
					return 2;
				case 8:
					return 3;
				default:
					throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}
		}

		public static int LengthBitsToIntegralLength(int bits)
		{
			switch (bits)
			{
				case 0:
					return 1;
				case 1:
					return 2;
				case 2:
					return 4;
				case 3:
					return 8;
				default:
					throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}
		}
	}
}
