/*
 * Reads an open-service response: a service id and sixteen reserved bytes, only while
 * OpenServiceRequest.CurrentVersion is 1 or less. Serialize is not supported.
 */
namespace BriroVio.Middleware.Service
{
	using global::System;
   using BriroVio.Middleware.BrivaTec;

	public class OpenServiceResponse : ISerializable
	{
		public virtual void Serialize(MessageBuilder messageBuilder)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual void Deserialize(MessageValidator messageValidator)
		{
			if (OpenServiceRequest.CurrentVersion <= 1)
			{
				// deserialize optional service identifier
				serviceId = messageValidator.ValidateString();

				// deserialize optional reserved bytes
				messageValidator.ValidateBytes(16);
			}
		}

		private string serviceId;
	}
}
