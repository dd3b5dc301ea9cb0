/*
 * Handles a three-byte table message header: version, split index and search type.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	public class TableMessage
	{
		/// <summary>
		/// Static and writable: Serialize writes, and Deserialize accepts only, whatever value it
		/// currently holds.
		/// </summary>
		protected static byte currentVersion = 1;

		protected byte splitIndex;
		protected byte searchType;

		public void Serialize( MessageBuilder messageBuilder )
		{
			messageBuilder.AppendByte( currentVersion, Endian.EndianLittle );
			messageBuilder.AppendByte( splitIndex, Endian.EndianLittle );
			messageBuilder.AppendByte( searchType, Endian.EndianLittle );
		}

		public void Deserialize( MessageValidator messageValidator )
		{
			byte version = messageValidator.ValidateUnsignedBinaryIntegralByte(
					Endian.EndianLittle );
			if ( version != currentVersion )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidVersion ) ;
			}

			splitIndex = messageValidator.ValidateUnsignedBinaryIntegralByte(
					Endian.EndianLittle );

			searchType = messageValidator.ValidateUnsignedBinaryIntegralByte(
					Endian.EndianLittle );
		}
	}
}
