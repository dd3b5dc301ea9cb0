/*
 * RouterService links local end points to a remote router over one shared server connection that
 * every circuit uses, with one encoding protocol and one transport. PreInitialize stores a
 * connection request under a cookie. A later InitializeRequestType message carrying that cookie
 * runs Initialize, which parses the URL, picks the BMS or AMS encoding and a transport, and either
 * starts connecting (the open-service request then goes out from OnConnected) or adds the circuit
 * to the live connection. Outgoing messages pass through Send, which encodes them and writes them
 * to the transport. Incoming bytes arrive through CommunicationComponentCallback in ProcessRead,
 * which decodes them and posts each message to an end point. RxDatagramQueue is a reorder buffer
 * keyed by sequence number, and ServiceAccessPoint pairs a URL with an id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using IPEndPoint = System.Net.IPEndPoint;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Protocols;
using BriroVio.Middleware.Communication;
using BriroVio.Middleware.Communication.Ip;
using BriroVio.Middleware.Communication.Udp;
using BriroVio.Middleware.System;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Service
{
	/// <summary>
	/// The service passes itself as the IProtocolCallback to each protocol it creates, and it owns
	/// a single RouterServerConnection that every circuit shares.
	/// </summary>
	public class RouterService : Service, IProtocolCallback
	{
		public RouterService( TalraLin application ) 
			: base( application.ApplicationId )
		{
			this.application = application;
		}
		
		/// <summary>
		/// Stores the arguments until Initialize runs and returns the cookie that identifies them.
		/// The caller then sends an InitializeRequestType message whose body starts with this
		/// cookie as a little-endian unsigned integer. Cookies start at 1, because the counter
		/// begins at 0 and is incremented before use.
		/// </summary>
		public int PreInitialize(
			string urlString,
			OpenServiceRequest openServiceRequest,
			OpenServiceResponse openServiceResponse,
			Address clientAddress,
			int connectTimeout )
		{
			// Interlocked gives unique cookies across threads, and the dictionary write is
			// guarded by a lock on the dictionary.
			int cookie = Interlocked.Increment( ref connectionRequestsId );

			lock( connectionRequests )
			{
				connectionRequests[cookie] = new ConnectionRequest(
					urlString, openServiceRequest, openServiceResponse, clientAddress, connectTimeout );
			}

			return cookie;
		}

		/// <summary>
		/// Takes the request out of the dictionary, so each cookie can be consumed only once. It
		/// builds a circuit from the request, then either brings up the shared connection or joins
		/// the one already running.
		/// </summary>
		private StatusCode Initialize(
			int cookie )
		{
			ConnectionRequest connectionRequest;
			lock( connectionRequests )
			{
				connectionRequests.TryGetValue( cookie, out connectionRequest );
				connectionRequests.Remove( cookie );
			}
			string urlString = connectionRequest.urlString;
			OpenServiceRequest openServiceRequest = connectionRequest.openServiceRequest;
			
			RouterCircuit routerCircuit = new RouterCircuit( serverConnection, EndPoint.Id,
				openServiceRequest,
				connectionRequest.openServiceResponse, 
				connectionRequest.clientAddress );
			LoggerHelper.TraceInformation( "initializing service connection " + routerCircuit.circuitAddress.ToString() + " to '" + urlString + "'." );
			// This stays false until ProcessRead sees a successful open-service response.
			// OnDisconnected and ProcessRead check it to decide whether a failure happened during
			// login.
			routerCircuit.LoginReceived = false;

			// ParseUrl also fills routerCircuit.protocolParams with compression and Nagle options,
			// which the protocol receives later in Initialize.
			routerCircuit.url = ParseUrl( urlString, routerCircuit.protocolParams );

			// auto proxy setting
			if( openServiceRequest.ProxyConnectionParameters.ProxyAutoConfigure == ProxyAutoConfigure.ProxyAutoConfigureFromIE )
			{
				string proxyHost;
				int proxyPort;
				// The IE proxy host and port overwrite the request's settings only when the lookup
				// succeeds. Because they are written into the request itself, both the parameter
				// map below and the serialized open-service request carry them.
				if( ProxyHelper.GetIEProxySettings( 
					routerCircuit.url, out proxyHost, out proxyPort ) )
				{
					openServiceRequest.ProxyConnectionParameters.ProxyHost = proxyHost;
					openServiceRequest.ProxyConnectionParameters.ProxyPort = proxyPort;
				}
			}
			
			// This is the URL's own ParameterMap, not a copy of it, so these entries reach
			// InitiateConnection through routerCircuit.url.ParameterMap.
			IDictionary<string, string> routerParams = routerCircuit.url.ParameterMap;
			
			routerParams[ "melvilix.proxyHost" ] =
				openServiceRequest.ProxyConnectionParameters.ProxyHost;
			// The port entry is written only when it is nonzero, so a zero port leaves any value
			// the URL already gave for that key. The other proxy keys are always overwritten.
			if( openServiceRequest.ProxyConnectionParameters.ProxyPort != 0 )
				routerParams[ "melvilix.proxyPort" ] =
					openServiceRequest.ProxyConnectionParameters.ProxyPort.ToString();
			routerParams[ "melvilix.proxyAuthorization" ] =
				openServiceRequest.ProxyConnectionParameters.ProxyAuthorization;
			routerParams[ "melvilix.proxyUser" ] =
				openServiceRequest.ProxyConnectionParameters.ProxyUser;
			routerParams[ "melvilix.proxyPassword" ] =
				openServiceRequest.ProxyConnectionParameters.ProxyPassword;

			try
			{
				if( !serverConnection.connected ) 
				{
					// We cannot add a circuit to connection until we connect however we
					// can not send the open request until connected either. So
					// there is a connect callback that gets called when connected.
					// The open request is sent at this point.
	
					string protocolSuffix =
						routerCircuit.url.Protocol.ToLower();
	
					// The scheme is lower-cased and split into an encoding prefix and a transport
					// suffix. For example, "BMST2S" gives BMS encoding with suffix "t2s", and
					// "ams" gives AMS encoding with an empty suffix.
					if( protocolSuffix.StartsWith( "bms" ) )
					{
						protocolSuffix = protocolSuffix.Substring(
							"bms".Length );
						routerParams[ "melvilix.protocol" ] = "bms";
						serverConnection.protocol = new BMSProtocol( this );
						if( application.HeapMessageFactory != null )
							( (BMSProtocol)serverConnection.protocol ).HeapMessageFactory 
								= application.HeapMessageFactory;
						// isAMSProtocol decides whether Send rewrites addresses and whether
						// BuildOpenServiceMessage fills in the path fields.
						serverConnection.isAMSProtocol = false;
					}
					else if( protocolSuffix.StartsWith( "ams" ) )
					{
						protocolSuffix = protocolSuffix.Substring(
							"ams".Length );
						routerParams[ "melvilix.protocol" ] = "ams";
						serverConnection.protocol = new AMSProtocol( this );
						if( application.HeapMessageFactory != null )
							( (AMSProtocol)serverConnection.protocol ).HeapMessageFactory  
								= application.HeapMessageFactory;
						serverConnection.isAMSProtocol = true;
					}
					else
					{
						// An unknown prefix returns before any protocol or transport is set on the
						// connection.
						return StatusCode.StatusCodeInvalidProtocol;
					}
	
					// The protocol gets the compression and Nagle options from ParseUrl before the
					// transport exists.
					serverConnection.protocol.Initialize( routerCircuit.protocolParams );
						
					try
					{
	                   	serverConnection.communicationComponent =
							CreateCommunicationComponent( protocolSuffix );
					}
					catch( MiddlewareException e )
					{
						// An unknown suffix becomes the returned status. The protocol chosen above
						// stays set on the connection.
						return e.StatusCode;
					}
					
					// The circuit is added before InitiateConnection so that OnConnected and
					// ProcessRead can already find it.
					serverConnection.AddCircuit( routerCircuit );

					// The callback keeps this request and this circuit, so OnConnected sends the
					// open-service request for the circuit that started the connection.
					serverConnection.communicationComponent.InitiateConnection(
						routerCircuit.url.Location, routerCircuit.url.Port,
                       	new CommunicationComponentCallback( this, openServiceRequest, routerCircuit ),
						routerCircuit.url.ParameterMap, connectionRequest.connectTimeout );
					
					if( serverConnection.communicationComponent != null ) 
					{
						// The transport's Run loop gets its own thread. It is a background thread,
						// so it does not keep the process alive.
						serverConnection.communicationComponentThread =
							new Thread( serverConnection.communicationComponent.Run );
						serverConnection.communicationComponentThread.Name =
							"Communication component thread.";
						serverConnection.communicationComponentThread.IsBackground = true;
						serverConnection.communicationComponentThread.Start();
					}
				}
				else
				{
					try
					{
						// When the connection is already up, the open-service request and the
						// heartbeat start at once. A send failure is only logged, and Initialize
						// still reports success.
						serverConnection.AddCircuit( routerCircuit );
						SendOpenService( openServiceRequest, routerCircuit );
						StartHeartbeatTimer( routerCircuit );
					}
					catch( MiddlewareException e )
					{
						LoggerHelper.TraceError( "failed to send login with error " + e.StatusCode );
					}
				}
			}
			catch( Exception )
			{
				// Any other failure terminates the whole shared connection, not only this circuit.
				Terminate();
				return StatusCode.StatusCodeFailure;
			}
			
			return StatusCode.StatusCodeSuccess;
		}
		
		/// <summary>
		/// Maps a transport suffix to a component: "t2" and "t2s" map to HttpT2ASocketClient (the
		/// flag is true only for "t2s"), and an empty suffix maps to BlockingSocketClient. Any
		/// other suffix throws, and Initialize turns that into a status code.
		/// </summary>
		private ICommunicationComponent CreateCommunicationComponent( string protocolSuffix ) 
		{
			if( protocolSuffix == "t2" ) 
				return new HttpT2ASocketClient( false );
				
			if( protocolSuffix == "t2s" ) 
				return new HttpT2ASocketClient( true );
				
			if( protocolSuffix == "" ) 
				return new BlockingSocketClient();
				
			throw new MiddlewareException( StatusCode.StatusCodeInvalidProtocol );
		}
		
		// Methods inherited from Service.
		public override StatusCode OnResponse( HeapMessage message )
		{
			// Send drops the message without error when no protocol or transport is set, and this
			// still returns success.
			Send( message );

			// Make sure to dispose of this message.
			if( application.HeapMessageFactory != null )
				application.HeapMessageFactory.DisposeHeapMessage( message );

			return StatusCode.StatusCodeSuccess;
		}	
		
		/// <summary>
		/// Forwards the request as it is. The result is success even when Send had no transport to
		/// write to.
		/// </summary>
		public override StatusCode OnRequest( HeapMessage message )
		{
			Send( message );

			// We don't dispose of the request message as it's the response that is returned.

			return StatusCode.StatusCodeSuccess;
		}		
		
		public override StatusCode OnMessage( HeapMessage message )
		{
			switch( message.MessageType )
			{
			// StartHeartbeatTimer posts this message to the service's own end point. The circuit
			// is found by the destination set there, and the heartbeat frame is built into that
			// circuit's reusable buffer.
			case PollMessageType:
			{
				RouterCircuit routerCircuit = serverConnection.GetCircuit(
					message.DestinationEndPointId, message.DestinationPortId );
				
				IEncodingProtocol protocol = serverConnection.protocol;
				ICommunicationComponent communicationComponent = serverConnection.communicationComponent;
				if( protocol != null && communicationComponent != null )
				{
					int bufferLength = protocol.BuildHeartbeatMessage( 
						routerCircuit.txSerializedHeartbeatBuffer, 0 );
					communicationComponent.Send( 
						routerCircuit.txSerializedHeartbeatBuffer, 0, bufferLength );
				}
				break;
			}
			// The reply carries the status of Initialize. It goes to the end point found by the
			// request's RequestId address, and it is skipped when that lookup returns null.
			case InitializeRequestType:
			{
				MessageValidator validator = new MessageValidator(
					message.Message, message.Length );
				
				try
				{
					// The cookie is read as an unsigned little-endian value and cast back to the
					// int that PreInitialize handed out.
					int cookie = (int)validator.ValidateUnsignedBinaryIntegralInt(
						Endian.EndianLittle );
					StatusCode statusCode = Initialize( cookie );						
					
					// send response
					HeapMessage response = new HeapMessage();
					response.StatusCode = statusCode;
					
					EndPoint endPoint = RalmeLio.Instance.GetEndPoint(
						message.RequestId.EndPointAddress );
					if( endPoint != null ) 
						endPoint.PostMessage( response );
				}
				catch( MiddlewareException e)
				{
					LoggerHelper.TraceWarning(
						"Failed to deserialize ROUTER_REQUEST_INITIALIZE message: " + e.Message );
				}
				break;
			}
			case TerminateConnectionRequestType:
				// Closes the circuits for the sender's address and sends no reply.
				TerminateConnection( new Address( message.SourceEndPointId, message.SourcePortId ) );
				break;
			case TerminateRequestType:
			{
				// Closes the same way as TerminateConnectionRequestType, then posts an
				// OpenServiceMessageType message addressed to the sender through the application's
				// managed end point.
				TerminateConnection( new Address( message.SourceEndPointId, message.SourcePortId ) );
				
				HeapMessage response = new HeapMessage();
				response.MessageType = OpenServiceMessageType;
				EndPoint destination = this.application.ManagedEndPoint.EndPoint;
				response.SetDestinationAddress( message.SourceEndPointId, message.SourcePortId );
				destination.PostMessage( response );
				break;
			}
			// The default scenario just forwards the message to the router.
			// We want to dispose of this message.
			default:
				// Any other type is encoded and sent to the router. Afterwards it is disposed,
				// because nothing else holds it.
				Send( message );
				if( application.HeapMessageFactory != null )
					application.HeapMessageFactory.DisposeHeapMessage( message );
				break;
			}
			
			return StatusCode.StatusCodeSuccess;
		}
		
		/// <summary>
		/// Locks on this, so it runs one at a time with TerminateConnection. It is reached from the
		/// transport thread (ProcessRead and OnDisconnected) as well as from Initialize.
		/// </summary>
		public override void Terminate()
		{
			LoggerHelper.TraceInformation( "terminating service connection..." );
			
			lock( this ) 
			{
				serverConnection.Terminate();
			}// lock( this )

			LoggerHelper.TraceInformation( "service connection terminated." );		
		}
		
		public void TerminateConnection( Address clientAddress )
		{
			lock( this )
			{
				serverConnection.TerminateConnection( clientAddress );
			}
		}
		
		/// <summary>
		/// Looks up the circuit by the message's destination and drops the message if the protocol
		/// or transport is not set yet.
		/// </summary>
		private void Send( HeapMessage message )
		{
			RouterCircuit routerCircuit = serverConnection.GetCircuit(
				message.DestinationEndPointId, message.DestinationPortId );
			
			IEncodingProtocol protocol = serverConnection.protocol;
			ICommunicationComponent communicationComponent = serverConnection.communicationComponent;
			
			if( protocol == null || communicationComponent == null )
				return;

			// For AMS, the source is rewritten to the router-side circuit address and the
			// destination to the resolved address, both learned from the open-service response.
			// Until that response arrives, both are null and the message goes out unchanged.
			if( serverConnection.isAMSProtocol && routerCircuit != null )
			{
				Address remoteAddress = routerCircuit.remoteCircuitAddress;
				Address destinationAddress = routerCircuit.destinationAddress;
				
				if( remoteAddress != null && destinationAddress != null )
				{
					message.SetSourceAddress( remoteAddress.EndPointId, remoteAddress.PortId );
					message.SetDestinationAddress( destinationAddress.EndPointId, destinationAddress.PortId ); 
				}
			}

            // The buffer list belongs to the connection and is reused by every Send. Clearing it
            // first keeps pieces of the previous message from being sent again.
            serverConnection.constructedWriteBuffers.Clear();
            protocol.ConstructTxBuffers(message, serverConnection.constructedWriteBuffers);
            communicationComponent.Send(serverConnection.constructedWriteBuffers);
		}

		/// <summary>
		/// Creates a timer that posts the same poll message to this service's end point, first at
		/// once (due time 0) and then every protocolDelay milliseconds. No timer is created if the
		/// transport is missing.
		/// </summary>
		internal void StartHeartbeatTimer( RouterCircuit routerCircuit )
		{
			// start timer to check for heartbeat messages
			HeapMessage heartBeatHeapMessage = new HeapMessage();
			heartBeatHeapMessage.MessageType = PollMessageType;
			heartBeatHeapMessage.SetDestinationAddress( routerCircuit.CircuitEndPointId, routerCircuit.CircuitPort );
			
			ICommunicationComponent communicationComponent = routerCircuit.serverConnection.communicationComponent;
			if( communicationComponent == null )
				return;
			
			TunnelType tunnelType = communicationComponent.TunnelType;
			
			int protocolDelay = (tunnelType == TunnelType.HttpT2) 
				? HeartbeatDelayHttpT2
				: HeartbeatDelay;
					
			// A nonzero setting replaces the default only for its own tunnel type. For example,
			// with an HttpT2 tunnel and HeartbeatIntervalHttpT2 set to 0 the delay stays 60000 ms,
			// and with no tunnel and HeartbeatInterval set to 10000 it becomes 10000 ms. Any other
			// tunnel type keeps 5000 ms.
			if( application.Settings != null )
			{
				int adMinDelay = application.Settings.RouterServiceSettings.HeartbeatIntervalHttpT2;
				int actMinDelay = application.Settings.RouterServiceSettings.HeartbeatInterval;				
				
				switch( tunnelType )
				{
				case TunnelType.None:
					if( actMinDelay != 0 )
						protocolDelay = actMinDelay;
					break;
					
				case TunnelType.HttpT2:
					if( adMinDelay != 0 )
						protocolDelay = adMinDelay;
					break;
				}
			}
			
			// The timer is stored on the circuit, which keeps it referenced for as long as the
			// circuit holds it.
			routerCircuit.heartbeatTimer = new Timer(
				new TimerCallback( (s) => { EndPoint.PostMessage( heartBeatHeapMessage ); } ),
				"", 0, protocolDelay );
		}
		
		/// <summary>
		/// Parses the URL and copies its options into protocolParams. A missing compression key
		/// becomes an empty string. A "remoteNagle" value of on or off (in any case) sets mode 1 or
		/// 0, and any other value is ignored. A rejected Set leaves the mode unchanged. A
		/// "noRemoteNagleOverride" key with any value turns CanRemoteEndSetNagle off.
		/// </summary>
		private static Url ParseUrl(
			string s, ProtocolParams protocolParams )
		{
			Url url = new Url();
			url.Parse( s );
			
			if( !url.ParameterMap.TryGetValue( "rxCompression", out protocolParams.IncomingCompression ) )
				protocolParams.IncomingCompression = "";
				
			if( !url.ParameterMap.TryGetValue( "txCompression", out protocolParams.OutgoingCompression ) )
				protocolParams.OutgoingCompression = "";
				
			if( url.ParameterMap.ContainsKey( "remoteNagle" ) )
			{
				// nagle on = remoteNoDelay = false
				// nagle off = remoteNoDelay = true
				if( url.ParameterMap[ "remoteNagle" ].ToLower() == "on" )
				{
					try
					{
						protocolParams.RemoteNagleMode.Set( 1 );
					}
					catch( MiddlewareException )
					{
					}
				}
				if( url.ParameterMap[ "remoteNagle" ].ToLower() == "off" )
				{
					try
					{
						protocolParams.RemoteNagleMode.Set( 0 );
					}
					catch( MiddlewareException )
					{
					}
				}
			}
			
			if( url.ParameterMap.ContainsKey( "noRemoteNagleOverride" ) )
			{
				protocolParams.CanRemoteEndSetNagle = false;
			}
			
			return url;
		}

		private void SendOpenService(
			OpenServiceRequest openServiceRequest,
			RouterCircuit routerCircuit )
		{
			HeapMessage message = BuildOpenServiceMessage( openServiceRequest, routerCircuit );
			Send( message );
		}

		/// <summary>
		/// The body is a little-endian ushort length of the serialized OpenServiceRequest, then
		/// those bytes, then the serialized RouterRequestSyn. For example, a 40-byte request gives
		/// 28 00, then the 40 bytes, then the syn.
		/// </summary>
		private HeapMessage BuildOpenServiceMessage(
			OpenServiceRequest openServiceRequest,
			RouterCircuit routerCircuit )
		{
			RequestId requestId = new RequestId();
			// Bit 0 is the bit ProcessRead tests as responseExpected on the reply.
			byte attributes = 1; // Response Expected
			requestId.Attributes = attributes;
			requestId.EndPointAddress = openServiceRequest.ReturnEndPointAddress;
			ushort messageType = OpenServiceMessageType;
			
			MessageBuilder openServiceRequestBuilder = new MessageBuilder();
			openServiceRequest.Serialize( openServiceRequestBuilder );
			
			MessageBuilder routerRequestBuilder = new MessageBuilder();
			ushort openServiceRequestLength = (ushort)openServiceRequestBuilder.Length;
			routerRequestBuilder.AppendUShort( openServiceRequestLength, Endian.EndianLittle );
			if( openServiceRequestLength > 0 )
				routerRequestBuilder.AppendBytes(
					openServiceRequestBuilder.Message, 0, openServiceRequestLength );

			RouterRequestSyn routerRequestSyn = new RouterRequestSyn();

			// For AMS, the syn carries the URL path and the return end point with port 0. For BMS,
			// a default syn is serialized.
			if( serverConnection.isAMSProtocol )
			{
				routerRequestSyn.Path = routerCircuit.url.Path;
				routerRequestSyn.EndPointId = openServiceRequest.ReturnEndPointAddress;
				routerRequestSyn.PortId = 0;
			}

			routerRequestSyn.Serialize( routerRequestBuilder );
			
			HeapMessage heapMessage = new HeapMessage( 
				routerRequestBuilder.Message, routerRequestBuilder.Length,
				requestId, messageType );

			// Both addresses are set to the circuit. ProcessRead finds the circuit again through
			// the destination of the open-service response.
			heapMessage.SetSourceAddress( routerCircuit.CircuitEndPointId, routerCircuit.CircuitPort );
			heapMessage.SetDestinationAddress( routerCircuit.CircuitEndPointId, routerCircuit.CircuitPort );
			
			return heapMessage;
		}
		

		/// <summary>
		/// Runs on the transport thread. The raw bytes go to the protocol, which can yield zero or
		/// more whole messages. Each message is then matched to a circuit and posted to an end
		/// point picked from its attributes and type.
		/// </summary>
		private void ProcessRead( byte[] bs, int numRead )
		{
            try
            {
                IEncodingProtocol protocol = serverConnection.protocol;

                if (protocol == null)
                    return;

                protocol.OnRxBuffer(bs, numRead);

                List<HeapMessage> processedMessages = serverConnection.processedMessages;
                processedMessages.Clear();
                protocol.GetProcessedMessages(processedMessages);

                for (int i = 0; i < processedMessages.Count; ++i)
                {
                    HeapMessage response = processedMessages[i];

                    RouterCircuit routerCircuit;
                    // With exactly one circuit, that circuit is used whatever the message's source
                    // address.
                    if (serverConnection.circuitsNum == 1)
                    {
                        // Shortcut to save hashing...
                        routerCircuit = serverConnection.firstCircuit;
                    }
                    else
                    {
                        routerCircuit = serverConnection.GetCircuit(
                            response.SourceEndPointId, response.SourcePortId);
                    }

                    // Needed to avoid a double dispose of message when we post it to the end point below.
                    processedMessages[i] = null;

                    byte attributes = response.RequestId.Attributes;
                    int messageType = response.MessageType;

                    EndPoint endPoint;
                    // For example, attributes 0x07 set bit 0, so responseExpected is true. If the
                    // type is neither ServiceTerminated nor OpenService, the message falls into
                    // the 7 branch, which routes it by its RequestId address with port 0.
                    // Attributes 0x01 on any other type go to the circuit's client end point.
                    bool responseExpected = 1 == (attributes & 1);
                    int requestId = response.RequestId.EndPointAddress;

                    // The router ended the service. The whole connection is terminated, this
                    // circuit's client gets an event message, and the rest of this batch is not
                    // processed.
                    if (responseExpected
                        && response.MessageType == ServiceTerminatedMessageType)
                    {
                        Terminate();

                        HeapMessage eventMessage = new HeapMessage();
                        eventMessage.MessageType = EventMessageType;
                        routerCircuit.clientEndPoint.PostMessage(eventMessage);

                        return;
                    }
                    else if (responseExpected
                        && messageType == OpenServiceMessageType)
                    {
                        // Open service response
                        routerCircuit = serverConnection.GetCircuit(
                            response.DestinationEndPointId, response.DestinationPortId);
                        endPoint = RalmeLio.Instance.GetEndPoint(requestId);

                        if (response.StatusCode == StatusCode.StatusCodeSuccess)
                        {
                            RouterResponseSyn routerResponseSyn = new RouterResponseSyn();

                            try
                            {
                                MessageValidator validator = new MessageValidator(
                                    response.Message, response.Length);
                                // A decoding failure is only logged. The circuit is still marked
                                // logged in, and DestinationAddress then takes whatever
                                // resolvedAddress holds in the fresh syn.
                                routerCircuit.openServiceResponse.Deserialize(validator);
                                routerResponseSyn.Deserialize(validator);
                            }
                            catch (MiddlewareException e)
                            {
                                LoggerHelper.TraceError(e.ToString());
                            }

                            // These two addresses are what Send uses to rewrite AMS traffic for
                            // this circuit.
                            routerCircuit.RemoteCircuitAddress = new Address(
                                response.SourceEndPointId, response.SourcePortId);
                            routerCircuit.DestinationAddress = routerResponseSyn.resolvedAddress;

                            routerCircuit.LoginReceived = true;
                        }

                        // Readdressed so the client sees the response as coming from its circuit.
                        response.SetSourceAddress(
                            routerCircuit.circuitAddress.EndPointId, routerCircuit.circuitAddress.PortId);

                        response.SetDestinationAddress(
                            routerCircuit.clientAddress.EndPointId, routerCircuit.clientAddress.PortId);
                    }
                    else if ((attributes & 7) == 7)
                    {
                        endPoint = RalmeLio.Instance.GetEndPoint(requestId);
                        response.SetDestinationAddress(requestId, 0);
                    }
                    else
                    {
                        endPoint = routerCircuit.clientEndPoint;
                    }

                    if (endPoint != null)
                    {
                        endPoint.PostMessage(response);
                    }
                    else
                    {
                        LoggerHelper.TraceError("response cannot be forwarded to end point " + requestId);
                        LoggerHelper.TraceError(response.ToString());

                        // An end point that cannot be found before login is treated as a
                        // rejection: the connection is terminated and the client end point is
                        // told.
                        if (routerCircuit != null && !routerCircuit.LoginReceived)
                        {
                            // we are in the middle of connecting and got rejected
                            Terminate();

                            HeapMessage eventMessage = new HeapMessage();
                            eventMessage.MessageType = EventMessageType;
                            routerCircuit.clientEndPoint.PostMessage(eventMessage);
                        }
                    }
                }
            }
            catch( Exception e )
            {
                LoggerHelper.TraceError( e.ToString() );
                // The circuit list is read before Terminate. Then each distinct pair of client end
                // point id and client port gets a single event message, so two circuits of the
                // same client produce only one notice.
                IList<RouterCircuit> circuits = serverConnection.GetAllCircuits();

				Terminate();
				
				IDictionary<Address, Address> terminated = new Dictionary<Address, Address>();
				foreach( RouterCircuit routerCircuit in circuits )
				{
					Address address = new Address( 
						routerCircuit.clientEndPoint.Id, routerCircuit.clientAddress.PortId );
					
					if( !terminated.ContainsKey( address ) )
					{
						terminated[ address ] = address;
						
						HeapMessage message = new HeapMessage();
						message.MessageType = EventMessageType;
						message.SetDestinationAddress( 
							routerCircuit.clientEndPoint.Id, routerCircuit.clientAddress.PortId );
						routerCircuit.clientEndPoint.PostMessage( message );
					}
				}
			}
		}
                
        /// <summary>
        /// Write-only. It applies to the current transport if one exists, so a value set before
        /// Initialize creates the transport is not kept. Errors are logged and not thrown.
        /// </summary>
        public int NoDelay
        {
            set 
            {
                try 
                {
                    ICommunicationComponent cc = serverConnection.communicationComponent;
                    if( cc != null ) 
                        cc.NoDelay = value;
                } 
                catch( Exception e ) 
                {
                    LoggerHelper.TraceError( "Failed to set nagle, " + e.Message );
                }
            }
        }
            
		/// <summary>
		/// Holds the arguments of PreInitialize between the cookie being issued and Initialize
		/// consuming it.
		/// </summary>
		private class ConnectionRequest
		{
			internal ConnectionRequest( 
				string urlString, OpenServiceRequest openServiceRequest,
				OpenServiceResponse openServiceResponse,
				Address clientAddress,
				int connectTimeout )
			{
				this.urlString = urlString;
				this.openServiceRequest = openServiceRequest;
				this.openServiceResponse = openServiceResponse;
				this.clientAddress = clientAddress;
				this.connectTimeout = connectTimeout;
			}
			
			internal string urlString;
			internal OpenServiceRequest openServiceRequest;
			internal OpenServiceResponse openServiceResponse;
			internal Address clientAddress;
			internal int connectTimeout;
		}
		
		/// <summary>
		/// Forwards transport events to the service. It keeps the circuit and request that started
		/// the connection for use in OnConnected and OnDisconnected.
		/// </summary>
		private class CommunicationComponentCallback : ICommunicationComponentCallback
		{
			private readonly RouterService routerService;
			private readonly RouterCircuit routerCircuit;
			private readonly OpenServiceRequest openServiceRequest;
			
			internal CommunicationComponentCallback( 
				RouterService routerService, OpenServiceRequest openServiceRequest,  
				RouterCircuit routerCircuit )
			{
				this.routerService = routerService;
				this.routerCircuit = routerCircuit;
				this.openServiceRequest = openServiceRequest;
			}
			
			public void OnDataRead( byte [] bs, int numRead )
			{
				routerService.ProcessRead( bs, numRead );
			}

			public void OnDataRead( byte [] bs, int numRead, IPEndPoint endPoint )
			{
				// The sender's IP end point is ignored, and datagrams are processed the same way
				// as stream data.
				routerService.ProcessRead( bs, numRead );
			}
			
			/// <summary>
			/// Setting connected makes later Initialize calls take the path that adds a circuit
			/// directly. The open-service request and heartbeat here are for the circuit that
			/// opened the connection.
			/// </summary>
			public void OnConnected()
			{
				try 
				{
					// mark the service has connected
					routerService.serverConnection.connected = true;

					routerService.SendOpenService( openServiceRequest, routerCircuit );				
					routerService.StartHeartbeatTimer( routerCircuit );
				} 
				catch( MiddlewareException e ) 
				{
					LoggerHelper.TraceError( "Failed to send login with error " + e.StatusCode );
				}
			}

			/// <summary>
			/// Marks the connection down and terminates it. Each distinct client address then gets
			/// one event message.
			/// </summary>
			public void OnDisconnected()
			{
				routerService.serverConnection.connected = false;
				
				IList<RouterCircuit> circuits = routerService.serverConnection.GetAllCircuits();
				
				routerService.Terminate();
				
				IDictionary<Address, Address> terminated = new Dictionary<Address, Address>();
				foreach( RouterCircuit routerCircuit in circuits )
				{
					LoggerHelper.TraceWarning( "connection component " + 
						routerCircuit.circuitAddress.ToString() + " broken." );

					Address address = new Address( 
						routerCircuit.clientEndPoint.Id, routerCircuit.clientAddress.PortId );
					
					if( !terminated.ContainsKey( address ) )
					{
						terminated[ address ] = address;
						
						HeapMessage message = new HeapMessage();
						message.MessageType = EventMessageType;
						
						EndPoint destinationEndPoint;
						// Before login, the notice goes to the end point waiting for the login
						// response. Its destination address is set only when that end point is
						// also the circuit's client end point.
						if( !routerCircuit.LoginReceived )
						{
							// This circuit has been terminated before login is received,
							// we need to inform the end point that is waiting for the login response.
							destinationEndPoint = RalmeLio.Instance.GetEndPoint(
								openServiceRequest.ReturnEndPointAddress);
							// This skips only the current circuit; the remaining circuits are
							// still notified.
							if( destinationEndPoint == null )
                            {
								// The address stays recorded as handled, so a later circuit with
								// the same client address is not notified either.
								continue;
                            }
							if( destinationEndPoint.Id == routerCircuit.clientEndPoint.Id )
							{
								message.SetDestinationAddress(
									routerCircuit.clientEndPoint.Id, routerCircuit.clientAddress.PortId );
							}
						}
						else
						{
							destinationEndPoint = routerCircuit.clientEndPoint;
							message.SetDestinationAddress( 
								routerCircuit.clientEndPoint.Id, routerCircuit.clientAddress.PortId );
						}
						destinationEndPoint.PostMessage( message );
					}
				}// foreach( routerCircuit...
			}
		}

		// The number of milliseconds to wait between heartbeat polls.
		private const int HeartbeatDelay = 5000; /* default message poll delay */
		/// <summary>
		/// Used when the transport's tunnel type is HttpT2. Other tunnel types use HeartbeatDelay
		/// unless the settings override it.
		/// </summary>
		private const int HeartbeatDelayHttpT2 = 60000; /* 1 minute message poll delay for http T2 */

		// Message types handled by the service.
		private const int PollMessageType = 257;
		/// <summary>
		/// Event messages tell a client end point that its service connection has ended.
		/// </summary>
		private const int EventMessageType = 1030;
		private const int OpenServiceMessageType = 1031;
		private const int ServiceTerminatedMessageType = 1032;
		private const int InitializeRequestType = 1033;
		private const int TerminateConnectionRequestType = 1042;
		private const int TerminateRequestType = 1043;
		
		private readonly TalraLin application;
		/// <summary>
		/// Changed only through Interlocked.Increment in PreInitialize.
		/// </summary>
		private int connectionRequestsId;
		
		/// <summary>
		/// One connection serves all circuits, so Terminate from any circuit's failure ends every
		/// circuit.
		/// </summary>
		private readonly RouterServerConnection serverConnection = new RouterServerConnection();
		private readonly IDictionary<int, ConnectionRequest> connectionRequests =
			new Dictionary<int, ConnectionRequest>();
	}

	/// <summary>
	/// Holds received datagrams in slots by their distance from the head sequence number, using the
	/// SbdV1 gap function. The head moves only through PopFront, Clear, or the setter while the
	/// queue is empty.
	/// </summary>
	internal class RxDatagramQueue
	{
		public RxDatagramQueue( int maxQueueSize )
		{
			this.maxQueueSize = maxQueueSize;
			this.higestQueueSize = 0;
		}
		
		// Accessors.
		public int HeadSequenceNumber 
		{ 
			get 
			{ 
				return headSequenceNumber;
			}
			// Assigning a value while datagrams are queued is ignored without error.
			set 
			{ 
				// can only assign a value the the head when
				// the queue is empty
				if( !IsEmpty )
					return;
					
				headSequenceNumber = value;
			}
		}
		
		public bool IsEmpty
		{
			get { return deque.Count == 0; }
		}
		
		// Modifiers.
		public void PopFront()
		{
			// Drops the head slot and advances the head with the SbdV1 next-sequence function, so
			// the remaining slots keep their positions relative to the new head.
			deque.RemoveFirst();
			headSequenceNumber =
				SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber( headSequenceNumber );
		}

		// Return the datagram
		public DatagramInfoType GetDatagram( int sequenceNumber )
		{
			// The slot index is the gap from the head: a gap of 2 returns the third slot. Calling
			// IsInRange first keeps the index within the deque.
			int index = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(
				headSequenceNumber, sequenceNumber );
				
			return deque[ index ];
		}
		
		public void Clear( int sequenceNumber )
		{
			// Empties the queue and restarts it at the given sequence number, regardless of the
			// previous head.
			deque.Clear();
			headSequenceNumber = sequenceNumber;
		}
	
		// Return true if the sequence number falls within the queue.
		public bool IsInRange( int sequenceNumber )
		{
			// An empty queue holds no sequence number
			if( deque.Count == 0 )
				return false;
				
			// Reject sequence numbers behind the head or beyond the end of the queue
			int gap = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(
				headSequenceNumber, sequenceNumber );
			
			if( gap < 0 || gap >= deque.Count )
				return false;
				
			return true;
		}
		
		public int Size 
		{ 
			get { return deque.Count; } 
		}
					
		/// <summary>
		/// A gap below 0 or at or above maxQueueSize returns false. For example, with an empty
		/// queue and a gap of 3, four slots stamped with tickCount are added and the data goes into
		/// slot 3. If the slot already exists, its data is replaced and its original tick count is
		/// kept.
		/// </summary>
		public bool InsertCopy( int tickCount, int sequenceNumber, byte [] data, int dataLength )
		{
			int queueCount = deque.Count;
			int gap = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(
				headSequenceNumber, sequenceNumber );
			
			if( gap < 0 || gap >= maxQueueSize )
				return false;
			
			if( queueCount <= gap )
			{
				while( deque.Count < gap + 1 )
					deque.AddLast( new DatagramInfoType( tickCount ) );
			}
			
			DatagramInfoType datagramInfo = deque[ gap ];				
			datagramInfo.Copy( data, dataLength );
							
			int curQueueSize = deque.Count;
			// higestQueueSize records the largest slot count reached.
			if( curQueueSize > higestQueueSize ) 
				higestQueueSize = curQueueSize;
			
			return true;
		}
		
		// Internal types.
		public class DatagramInfoType
		{
			/// <summary>
			/// A slot keeps the tick count from when it was created, and that value never changes
			/// afterwards.
			/// </summary>
			public DatagramInfoType( int tickCount )
			{
				this.tickCount = tickCount;
			}
			
			// Accessors.
			public int TickCount
			{ 
				get 
				{ 
					return tickCount; 
				}
			}
			
			public int Count
			{
				get 
				{ 
					return count; 
				}
			}
			
			public byte [] Data
			{
				get 
				{ 
					return datagramBuffer; 
				}
			}
			
			/// <summary>
			/// Reports the size of the last copied buffer, so it relies on Copy having run for this
			/// slot.
			/// </summary>
			public int Length 
			{
				get 
				{ 
					return datagramBuffer.Length;
				}
			}
			
			public void IncrementCount()
			{
				++count;
			}

			/// <summary>
			/// Allocates a new array of exactly length bytes on every call, so the slot never
			/// shares the caller's buffer. It always returns true.
			/// </summary>
			public bool Copy( byte [] data, int length )
			{
				datagramBuffer = new byte [ length ];
				Array.Copy( data, 0, datagramBuffer, 0, length );
				
				return true;
			}
							
			// State.
			private readonly int tickCount;
			/// <summary>
			/// Changed only by IncrementCount and starts at 0.
			/// </summary>
			private int count;
			private byte [] datagramBuffer;
		}
		
		private readonly Misc.Deque< DatagramInfoType > deque = 
			new Misc.Deque< DatagramInfoType >();

		private readonly int maxQueueSize;
		private int higestQueueSize;

		// The sequence number of the head of the queue.
		private int headSequenceNumber;
	}

	// A service access point descriptor
	public class ServiceAccessPoint
	{
		public ServiceAccessPoint()
		{}

		/// <summary>
		/// The argument order is url first, then id.
		/// </summary>
		public ServiceAccessPoint( string url, string id )
		{
			this.Id = id;
			this.Url = url;
		}

		public ServiceAccessPoint( string url )
		{
			this.Url = url;
		}
		
		// Url of the application to connect to.
		public string Url;
		
		public string Id;
		
		/// <summary>
		/// A missing Url or Id appears as an empty field, because string concatenation treats null
		/// as empty.
		/// </summary>
		public override string ToString()
		{
			return "url=" + Url + ", id=" + Id;
		}
	}
}
