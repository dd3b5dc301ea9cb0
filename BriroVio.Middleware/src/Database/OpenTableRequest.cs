/*
 * Open-table request: the open-service request fields followed by one more version byte.
 */
namespace BriroVio.Middleware.Database
{
   using BriroVio.Middleware.BrivaTec;
	using BriroVio.Middleware.Service;

	public class OpenTableRequest : OpenServiceRequest
	{
		/// <summary>
		/// new hides the base static CurrentVersion; Serialize writes this class's value.
		/// </summary>
		public new const byte CurrentVersion = 1;

		public override void Serialize(MessageBuilder messageBuilder)
		{
			// serialize base
			base.Serialize( messageBuilder );

			// Serialize message.
			messageBuilder.AppendByte( CurrentVersion, Endian.EndianLittle );
		}
	}
}
