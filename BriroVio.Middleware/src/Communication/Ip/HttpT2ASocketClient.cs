using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Diagnostics;
using System.Threading;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication.Ip
{
	/// <summary>
	/// Summary description for HttpT2ASocketClient.
	/// </summary>
	public class HttpT2ASocketClient : ICommunicationComponent
	{
		#region public interface

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="isSSLTunnel">True if SSLTunnel connection is required</param>
		public HttpT2ASocketClient(bool isSSLTunnel)
		{
			this.isSSLTunnel = isSSLTunnel;

			// generate unique client ID
			MessageBuilder messageBuilder = new MessageBuilder();
			new BrivaTec.Uuid().Serialize(messageBuilder);
			clientUuid = Base64Converter.Encode(messageBuilder.Message, 0, messageBuilder.Length);
		}

        /// <summary>
        /// Attempts connection to the server
        /// </summary>
        /// <param name="location">host name or IP address</param>
        /// <param name="port">port</param>
        /// <param name="callback">callback object</param>
        public void InitiateConnection(string location, int port, ICommunicationComponentCallback callback, 
            IDictionary<string, string> parameterMap, int timeout)
		{
			this.callback = callback;
			if( port == 0 )
			{
				if( !isSSLTunnel )
				{
					port = 80;
				} 
				else
				{
					port = 443;
				}
			}

			readLocation = location;
			readPort = port;

			try
			{
				// support proxies
				// we know we are only connecting to one location host
				string proxyHost = GetProperty("melvilix.proxyHost", parameterMap);
				if (proxyHost != null)
				{
					int proxyPort = 80;
					string proxyPortAsString = GetProperty("melvilix.proxyPort", parameterMap);
					if (proxyPortAsString != null)
					{
						proxyPort = int.Parse(proxyPortAsString);
					}
					proxy = new WebProxy(proxyHost, proxyPort);
				}

				
				// open primary connection
				StringBuilder b = new StringBuilder(isSSLTunnel ? "https://" : "http://");
				b.Append(location);
				if (!isSSLTunnel )
				{
					if (port != 80)
					{
						b.Append(":");
						b.Append(port);
					}
				} 
				else
				{
					if (port != 443)
					{
						b.Append(":");
						b.Append(port);
					}
				}
				b.Append("/P");
				b.Append(ProtocolVersion);
				b.Append("@");
				b.Append(clientUuid);
				b.Append("@");

				try
				{
					IPAddress[] ipAddresses = Dns.GetHostAddresses(Dns.GetHostName());
					if (ipAddresses.Length > 0)
					{
						b.Append(ipAddresses[0]);
					}
				} 
				catch (Exception)
				{
				}
                
				b.Append("@");
				string protocol = GetProperty("melvilix.protocol", parameterMap);
				b.Append(protocol);

				if (traceHttpCalls.Enabled)
				{
					Trace.TraceInformation("Sending 'primary' HTTP GET: " + b.ToString());
				}

				Uri target = new Uri(b.ToString());
				readConnection = (HttpWebRequest) WebRequest.Create(target);
				if( proxy != null )
				{
					readConnection.Proxy = proxy;
				}
				readConnection.Method = "GET";
				readConnection.CachePolicy = NoCachePolicy;
				if (timeout != 0)
				{
					readConnection.Timeout = timeout;
				}
				else
				{
					readConnection.Timeout = 30000;
				}
				readConnectionResponse = (HttpWebResponse) readConnection.GetResponse();
				readConnectionInputStream = readConnectionResponse.GetResponseStream();
				ReadWriteIPAddress();
			}
			catch (Exception e)
			{
				LoggerHelper.TraceError("Failed to open Http connection with exception: " + e.ToString());
				callback.OnDisconnected();
				return;
			}

			callback.OnConnected();
		}

        /// <summary>
        /// Sets the nagle disable setting.
        /// </summary>
		public int NoDelay
		{
            // do nothing for set
			set
			{
			}
		}

        /// <summary>
        /// Sends data to the remote endpoint.
        /// </summary>
        public void Send(byte[] data, int arrayOffset, int numWrite)
		{
			if (terminateRequested || sendFailed || readConnectionTerminated)
			{
				return;
			}

			// open secondary "write" connection
			StringBuilder baseUrlBuilder = new StringBuilder(isSSLTunnel ? "https://" : "http://");
			baseUrlBuilder.Append(writeLocation);
			if (!isSSLTunnel )
			{
				if (writePort != 80)
				{
					baseUrlBuilder.Append(":");
					baseUrlBuilder.Append(writePort);
				}
			} 
			else
			{
				if (writePort != 443)
				{
					baseUrlBuilder.Append(":");
					baseUrlBuilder.Append(writePort);
				}
			}
			baseUrlBuilder.Append("/S");
			baseUrlBuilder.Append(ProtocolVersion);
			baseUrlBuilder.Append("@");
			baseUrlBuilder.Append(clientUuid);
			baseUrlBuilder.Append(HttpUrlEncoder.HttpParametersSeparator);
			baseUrlBuilder.Append(serverEndPointAddress);
			baseUrlBuilder.Append(HttpUrlEncoder.HttpParametersSeparator);
			string baseUrl = baseUrlBuilder.ToString();

			// note this is probably broken for multi-threaded send calls but
			// we are a client library really so we don't expect this to occur
			httpUrlEncoder.BuildRequestUrls(requestUrls, baseUrl, data, arrayOffset, numWrite);
			foreach(string url in requestUrls)
			{
				// make the GET calls with the encoded data
				bool retry = false;
				int sendRetryCount = 0;
				do 
				{
					// send the request
					try
					{
						if (retry)
						{
							Thread.Sleep(SendRetryTimeout);
						}

						if (traceHttpCalls.Enabled)
						{
							Trace.TraceInformation("Sending 'secondary' HTTP GET: " + url);
						}

						Uri target = new Uri(url);
						HttpWebRequest writeConnection = (HttpWebRequest) WebRequest.Create(target);
						if( proxy != null )
						{
							writeConnection.Proxy = proxy;
						}
						writeConnection.Method = "GET";
						writeConnection.Timeout = 30000;
						writeConnection.CachePolicy = NoCachePolicy;

						// ignore the response
						HttpWebResponse webResponse = (HttpWebResponse) writeConnection.GetResponse();
						using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
						{
							streamReader.ReadToEnd();
						}

						retry = false;
					} 
					catch (Exception e)
					{
						retry = true;
						if (!terminateRequested && !readConnectionTerminated)
						{
							LoggerHelper.TraceWarning("Failed to send HTTP GET command with exception: " + e.ToString());
							// sometimes retries can just clog up the system, also HTTP is not guaranteed delivery anyway
							if (++sendRetryCount > RetryAttempts)
							{
								sendFailed = true;
								// close read connection to terminate read thread. We have to close
								// connection as we cannot close an io stream while it is blocked :-(
								CloseReadConnection();
								return;
							}
						}
						else 
						{
							sendFailed = true;
							return;
						}
					} 
				} while (retry && !terminateRequested && !readConnectionTerminated);
			}
		}

        /// <summary>
        /// Sends data to the remote endpoint.
        /// </summary>
        /// <param name="dataList">data to be send</param>
        public void Send(IList<byte[]> dataList)
		{
			// use our utility function to combine the underlying buffer pieces into one contiguous
			// send buffer
			byte[] data = GetWriteBuffer(dataList);

			// use existing method for processing
			Send(data, 0, data.Length);
		}

        /// <summary>
        /// Terminates the component.
        /// </summary>
		public void Terminate()
		{
			terminateRequested = true;

			// close the read connection and its response, which ends the read thread's
			// blocked read.
			CloseReadConnection();
		}

        /// <summary>
        /// Closes the read connection.
        /// </summary>
        public void CloseReadConnection()
        {
            try
			{
				if (readConnection != null)
				{
					readConnection.Abort();
				}
				if (readConnectionResponse != null)
				{
					readConnectionResponse.Close();
				}
			}
			catch (Exception)
			{
			}
        }

        /// <summary>
        /// Runs the server
        /// </summary>
		public void Run()
		{
			int numRead = 0;
			try
			{
				while ((numRead = readConnectionInputStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
				{
					callback.OnDataRead(readBuffer, numRead);
				}
			}
			catch (Exception e)
			{
				readConnectionTerminated = true;
				if (!terminateRequested)
				{
					LoggerHelper.TraceWarning("Primary HTTP connection closed with exception: " + e.Message);
					callback.OnDisconnected();
				}
				return;
			}
			readConnectionTerminated = true;
			CloseReadConnection();
			if (!terminateRequested)
			{
				callback.OnDisconnected();
			}
		}

        /// <summary>
        /// Returns the tunnel type.
        /// </summary>
        public TunnelType TunnelType
        {
            get
            {
                return TunnelType.HttpT2;
            }
        }
		#endregion 

		#region private implementation
		private void ReadWriteIPAddress()
		{
			MessageValidator validator = new MessageValidator();

			// read string - the read destination - packetized on "\n\r"
			StringBuilder sb = new StringBuilder();
			bool seenTerminatingSequence = false;
			while (!seenTerminatingSequence)
			{
				int read = readConnectionInputStream.ReadByte();
				switch (read)
				{
					case '\n':	// hit both \n and \r in separate iterations therefore terminates at both \n and \r\n
						seenTerminatingSequence = true;
						break;
					case '\r':	
						break;
					case -1:
						throw new EndOfStreamException("Connection closed before the write destination was received");
					default:
						sb.Append((char) read);
						break;
				}
			}
			string writeDestinationString = sb.ToString();

			// chops off the "http:\\" etc
			writeDestinationString = writeDestinationString.Substring(writeDestinationString.IndexOf(':') + 1);
			writeDestinationString = writeDestinationString.Trim();
			if (writeDestinationString == "")
			{
				writeLocation = readLocation;
				writePort = readPort;
			} 
			else
			{
				// whopee use a single location for writes as well as reads
				if (writeDestinationString.IndexOf(':') != -1)
				{
					string[] components = writeDestinationString.Split(':');
					writeLocation = components[0];
					writePort = int.Parse(components[1]);
				}
				else
				{
					writeLocation = writeDestinationString;
					writePort = 80;
					if (isSSLTunnel)
					{
						writePort = 443;
					}
				}
			}
			
			// validate the server endpoint address
			byte[] srcAddressLengthBytes = new byte[2];
			srcAddressLengthBytes[0] = (byte) readConnectionInputStream.ReadByte();
			srcAddressLengthBytes[1] = (byte) readConnectionInputStream.ReadByte();
			validator.Initialize(srcAddressLengthBytes, srcAddressLengthBytes.Length);
			ushort srcAddressLength = validator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);

			StringBuilder sb2 = new StringBuilder();
			for (int i = 0; i < srcAddressLength; i++)
			{
				sb2.Append((char) readConnectionInputStream.ReadByte());
			}
			serverEndPointAddress = sb2.ToString();

			// skip rest
			byte[] extraBytesLengthBytes = new byte[2];
			extraBytesLengthBytes[0] = (byte) readConnectionInputStream.ReadByte();
			extraBytesLengthBytes[1] = (byte) readConnectionInputStream.ReadByte();
			validator.Initialize(extraBytesLengthBytes, extraBytesLengthBytes.Length);
			ushort extraBytesLength = validator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
			for (int i = 0; i < extraBytesLength; i++)
			{
				readConnectionInputStream.ReadByte();
			}
		}

		private string GetProperty(string propertyName, IDictionary<string, string> parameterMap)
		{
			string result;
			parameterMap.TryGetValue(propertyName, out result);
			if (result != null && result.Length == 0)
			{
				result = null;
			}
			return result;
		}

		private byte[] GetWriteBuffer(IList<byte[]> dataList)
		{
			// Ok, this bit's a workaround to save an extra O(N) copy operation in the component. We
			// have a 'list' of buffer pieces to be written together into one contiguous whole.
			// In this circumstance we concatenate the list into one linear buffer (the 'extra copy'
			// is necessary). We then call through the 'standard' API. If the list is 1 entry 
			// (the typical case) then no copy is required.
			int listLength = dataList.Count;
			if (listLength == 1)
			{
				return dataList[0];
			}
			else
			{
				int totalLength = 0;
				for (int i = 0; i < listLength; i++)
				{
					totalLength += dataList[i].Length;
				}
				byte[] data = new byte[totalLength];

				int offset = 0;
				for (int i = 0; i < listLength; i++)
				{
					byte[] chunk = dataList[i];
					Array.Copy(chunk, 0, data, offset, chunk.Length);
					offset += chunk.Length;
				}
				return data;
			}
		}

		private const int ProtocolVersion = 0;
		private const int ReadBufferSize = 65536;
		private const int SendRetryTimeout = 500;
		// There is inefficiency here. The send operation is called for a buffer and the buffer
		// is sent to the router in multiple 'chunks' of maximum size 2047, when each 'chunk' can
		// fail the send operation. This means that when you tunnel with a slightly lossy link you
		// can sometimes see a large number of disconnects (when 1 or more chunks fail).
		// The per request reties should help significantly. In any case, see the standard for
		// notes about reliability in HTTP tunnels. Connection should recover in the end.
		private const int RetryAttempts = 3;
		private static readonly HttpRequestCachePolicy NoCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

		private ICommunicationComponentCallback callback = null;
		private volatile bool terminateRequested = false;
		private HttpWebRequest readConnection = null;
		private HttpWebResponse readConnectionResponse = null;
		private Stream readConnectionInputStream = null;
		private IWebProxy proxy = null;
		private readonly string clientUuid;
		private string writeLocation;
		private int writePort;
		private string readLocation;
		private int readPort;
		private string serverEndPointAddress;
		private readonly bool isSSLTunnel;
		// We may have issues setting this variable if we have a race - I don't think we'll
		// ever fail sends from more than 1 thread. Until we fix this possible race condition
		// (data corruption is the worst case) we can survive. In any case we're a client library
		// and data corruption is kinda unlikely.
		private bool sendFailed = false;
		// These are just holders for a per-connection send operation - must be per-connection
		// rather than per-send operation since we allocate a single U/UU-ID on connect and use
		// that for all sequential sends.
		private byte[] readBuffer = new byte[ReadBufferSize];
		private byte[] writeConnectionReadBuffer = new byte[ReadBufferSize];
		private volatile bool readConnectionTerminated = false;

		// Don' need to create new collections on every send - just 'clear' existing collection.
		// Note that we are leaking synchronization requirements from our one other user
		// (@see HttpT2ASocketServer) into this path since this the client is the functional opposite
		// of the server - there's inherently some mutual link. Anyway, not very sophisticated or robust
		// but we don't need to be threadsafe for the client component since it is mono-threaded.
		private IList<string> requestUrls = new List<string>();

		// Be careful in that this encoder, like the above 'request urls' collection is not threadsafe
		private HttpUrlEncoder httpUrlEncoder = new HttpUrlEncoder();

		private static BooleanSwitch traceHttpCalls = new BooleanSwitch("Melvilix.TraceHTTPCalls", "Trace t2a HTTP calls");
		#endregion
	}
}
