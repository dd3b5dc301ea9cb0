/*
 * Writes an open-service request: a version byte, the service id string and, for versions 0 and 1,
 * sixteen zero bytes. Version starts at CurrentVersion, and Serialize refuses anything above
 * HighestVersion. Deserialize is not supported.
 */
namespace BriroVio.Middleware.Service
{
	using global::System;
   using BriroVio.Middleware.BrivaTec;

	public class OpenServiceRequest : ISerializable
	{
		public byte Version;

		private string serviceId;

		private int returnEndPointAddress;
		private int sourceEndPointAddress;
		private ProxyConnectionParameters proxyConnectionParameters = new ProxyConnectionParameters();

		public OpenServiceRequest()
		{
			Version = CurrentVersion;
		}

		public string ServiceId
		{
			get { return serviceId; }
			set { serviceId = value; }
		}

		public int ReturnEndPointAddress
		{
			get { return returnEndPointAddress; }
			set { returnEndPointAddress = value; }
		}

		public int SourceEndPointAddress
		{
			get { return sourceEndPointAddress; }
			set { sourceEndPointAddress = value; }
		}

		public ProxyConnectionParameters ProxyConnectionParameters
		{
			get { return proxyConnectionParameters; }
			set { proxyConnectionParameters = value; }
		}

		public virtual void Serialize( MessageBuilder messageBuilder )
		{
			// With HighestVersion 2, version 3 throws while 2 is written without the sixteen
			// bytes.
			if ( Version > HighestVersion )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidVersion );
			}

			// Serialize the open service message
			messageBuilder.AppendByte( Version, Endian.EndianLittle );
			messageBuilder.AppendString( serviceId );

			// Version 0 compatibility. Old versions serialized additional information
			// onto the open service request. The server side no longer deserializes
			// this information so this is all that is required.
			if (Version <= 1)
			{
				// A new byte array is zero-filled, so the padding is sixteen zero bytes.
				byte[] tempArray = new byte[16];
				messageBuilder.AppendBytes(tempArray, 0, tempArray.Length);
			}
		}

		public virtual void Deserialize(MessageValidator messageValidator)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Static and writable; changing CurrentVersion alters new requests and which branch
		/// OpenServiceResponse reads.
		/// </summary>
		public static byte HighestVersion = 2;
		public static byte CurrentVersion = 1;
	}
}
