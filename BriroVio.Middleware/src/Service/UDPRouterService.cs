/*
 * Gives each client port its own UDP socket component, driven by messages posted to the
 * application's managed endpoint. OnMessage dispatches on message type: initialize creates the
 * socket through Connect, then join-group and start-read act on that port's slot, and each of
 * these three posts a reply carrying only a status code. Send-now forwards an IoHeapMessage's
 * bytes to its IP endpoint without replying. Datagrams read by a component come back through
 * CommunicationComponentCallback, which posts them to the owning client's port. The clientInfos
 * array, indexed by port id, is the state all these paths share.
 */
namespace BriroVio.Middleware.Service
{
	using global::System;
	using global::System.Diagnostics;
	using global::System.Threading;
	using global::System.Net;
	using BriroVio.Middleware.BrivaTec;
	using BriroVio.Middleware.Communication;
	using BriroVio.Middleware.Communication.Udp;
	using BriroVio.Middleware.Misc;
	using BriroVio.Middleware.System;
	using StatusCode = BriroVio.Middleware.StatusCode;

	public class UDPRouterService : Service
	{
		private const int TypeUdpInitializeSyn = 1034;
		private const int TypeUdpJoinGroup = 1039;
		private const int TypeUdpRecv = 1039;
		private const int TypeUdpStartRead = 1041;
		private const int TypeUdpSendNow = 2560;
		private const int TypeUdpClientTerminate = 2562;

		/// <summary>
		/// Binds one socket component to the client port it serves, so every event it reports is
		/// addressed back to that port on the parent's default endpoint.
		/// </summary>
		private class CommunicationComponentCallback : BriroVio.Middleware.Communication.ICommunicationComponentCallback
		{
			private readonly int destinationPortId;
			private readonly UDPRouterService parent;

			public CommunicationComponentCallback(UDPRouterService parent, int destinationPortId)
			{
				this.parent = parent;
				this.destinationPortId = destinationPortId;
			}

			public void OnConnected()
			{
			}

			public void OnDataRead(byte[] bs, int numRead)
			{
				HeapMessage heapMessage = new HeapMessage(bs, numRead);
				heapMessage.MessageType = TypeUdpRecv;

				heapMessage.SetDestinationAddress(parent.defaultEndPoint.Id, destinationPortId);
				parent.defaultEndPoint.PostMessage(heapMessage);
			}

			public void OnDataRead(byte[] bs, int numRead, IPEndPoint endPoint)
			{
				// The IoHeapMessage keeps the sender's IPEndPoint with the data; the send-now
				// handler reads the same IpEndPoint property when it sends.
				HeapMessage heapMessage = new IoHeapMessage(bs, numRead, endPoint);
				heapMessage.MessageType = TypeUdpRecv;

				heapMessage.SetDestinationAddress(parent.defaultEndPoint.Id, destinationPortId);
				parent.defaultEndPoint.PostMessage(heapMessage);
			}

			public void OnDisconnected()
			{
				// The slot is torn down before the client is told, so the terminate message
				// arrives only after the component is no longer registered.
				parent.Terminate(destinationPortId);

				HeapMessage heapMessage = new HeapMessage();
				heapMessage.MessageType = TypeUdpClientTerminate;

				heapMessage.SetDestinationAddress(parent.defaultEndPoint.Id, destinationPortId);
				parent.defaultEndPoint.PostMessage(heapMessage);
			}
		}

		/// <summary>
		/// Per-port state: the socket component set by Connect and the reader thread set by
		/// StartRead; a null slot means the port has no socket.
		/// </summary>
		private class ClientInfo
		{
			public IUdpComponent communicationComponent;
			public Thread communicationComponentThread;
		}

		private BriroVio.Middleware.System.EndPoint defaultEndPoint;
		/// <summary>
		/// Indexed directly by client port id and grown only by Connect; it starts empty, so a port
		/// must go through Connect before the other per-port operations have a slot to act on.
		/// </summary>
		private ClientInfo[] clientInfos = new ClientInfo[0];

		public UDPRouterService(BriroVio.Middleware.Application.TalraLin application)
			: base(application.ApplicationId)
		{
			defaultEndPoint = application.ManagedEndPoint.EndPoint;
		}
		
    /// <summary>
    /// Handler for incoming messages of type HeapMessage
    /// </summary>
    /// <param name="message">The incoming message</param>
    /// <returns>The status code (success or an error code)</returns>		
		
    public override StatusCode OnResponse(HeapMessage message)
		{
			// Responses addressed to this service are ignored.
			return StatusCode.StatusCodeSuccess;
		}

    /// <summary>
    /// Handler for incoming messages of type HeapMessage
    /// </summary>
    /// <param name="message">The incoming message</param>
    /// <returns>The status code (success or an error code)</returns>		
    
		public override StatusCode OnRequest(HeapMessage message)
		{
			return StatusCode.StatusCodeSuccess;
		}

    /// <summary>
    /// Handler for incoming messages of type HeapMessage
    /// </summary>
    /// <param name="message">The incoming message</param>
    /// <returns>The status code (success or an error code)</returns>		
    
		public override StatusCode OnMessage(HeapMessage message)
		{
			// Always returns success; a per-request failure is reported only in the status of the
			// reply message.
			switch (message.MessageType)
			{
				case TypeUdpInitializeSyn:
					{
						RouterRequestUdpInitialize request = new RouterRequestUdpInitialize();

						StatusCode statusCode = StatusCode.StatusCodeSuccess;
						try
						{
							request.Deserialize(message);
							// The requesting client's source port becomes the slot index, tying
							// the new socket to that port.
							Connect(message.SourcePortId, request.address, request.port, request.rxBufferSize, request.txBufferSize, request.ttl, request.multicastGroup, request.groupPort);
						}
						catch (MiddlewareException e)
						{
							LoggerHelper.TraceError("Failed to initialize multicast socket with error: " + e.Message);
							statusCode = e.StatusCode;
						}

						HeapMessage responseMessage = new HeapMessage();
						responseMessage.StatusCode = statusCode;

						// The reply is routed by the request id's endpoint address rather than the
						// message source.
						RalmeLio.Instance.GetEndPoint(message.RequestId.EndPointAddress).PostMessage(responseMessage);
						break;
					}

				case TypeUdpJoinGroup:
					{
						StatusCode statusCode = StatusCode.StatusCodeSuccess;

						try
						{
							JoinGroup(message.SourcePortId);
						}
						catch (MiddlewareException e)
						{
							LoggerHelper.TraceError("Failed to join multicast group with error: " + e.Message);
							statusCode = e.StatusCode;
						}

						HeapMessage responseMessage = new HeapMessage();
						responseMessage.StatusCode = statusCode;

						RalmeLio.Instance.GetEndPoint(message.RequestId.EndPointAddress).PostMessage(responseMessage);
						break;
					}

				//Sent from the application to begin receiving udp data
				case TypeUdpStartRead:
					{
						StatusCode statusCode = StatusCode.StatusCodeSuccess;
						try
						{
							StartRead(message.SourcePortId);
						}
						catch (MiddlewareException e)
						{
							LoggerHelper.TraceError("Failed to start multicast read with error: " + e.Message);
							statusCode = e.StatusCode;
						}

						HeapMessage responseMessage = new HeapMessage();
						responseMessage.StatusCode = statusCode;

						RalmeLio.Instance.GetEndPoint(message.RequestId.EndPointAddress).PostMessage(responseMessage);
						break;
					}

				case TypeUdpSendNow:
					{
						// Expects the sender to have posted an IoHeapMessage; the target
						// IPEndPoint comes from it and the socket from the slot of the message's
						// source port.
						IoHeapMessage ioMessage = (IoHeapMessage)message;

						ClientInfo clientInfo = clientInfos[message.SourcePortId];
						if (clientInfo != null && clientInfo.communicationComponent != null)
						{
							try
							{
								clientInfo.communicationComponent.SendUdp(ioMessage.Message, 0, ioMessage.Length, ioMessage.IpEndPoint);
							}
							catch (global::System.IO.IOException e)
							{
								// A send failure is only traced; no reply is posted, so the client
								// is not told.
								Trace.WriteLine(e.ToString());
							}
						}
						break;
					}
					
					
				default:
					break;	
			}

			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Terminates a single udp receiving port and component.
		/// </summary>
		public void Terminate(int destinationPort)
		{
			ClientInfo clientInfo = clientInfos[destinationPort];
			if (clientInfo != null && clientInfo.communicationComponent != null)
			{
				clientInfo.communicationComponent.Terminate();
			}
			// Cleared even when it held no component, so a later Connect on the same port starts
			// fresh.
			clientInfos[destinationPort] = null;
		}

    /// <summary>
    /// Terminates the UDP Router Service object
    /// </summary>	
		public override void Terminate()
		{
			// Visits every slot, stopping each active component and leaving the array full of
			// nulls but not shrunk.
			for (int i = 0; i < clientInfos.Length; i++)
			{
				Terminate(i);
			}
		}

		/// <summary>
		/// Initializes a udp receiving port and component.
		/// </summary>
		public void Connect(int destinationPort, string bindAddress, int port, int rxBufferSize, int txBufferSize, int ttl, string multicastGroup, int groupPort)
		{
			// Grows the array to exactly destinationPort + 1 entries, keeping existing slots; for
			// example length 3 and port 5 give length 6, with slots 3 and 4 left null.
			if (clientInfos.Length < destinationPort + 1)
			{
				ClientInfo[] newReceivers = new ClientInfo[destinationPort + 1];
				Array.Copy(clientInfos, 0, newReceivers, 0, clientInfos.Length);
				clientInfos = newReceivers;
			}

			// Any earlier ClientInfo in this slot is replaced, and the slot stays set even if the
			// component's Connect then fails.
			clientInfos[destinationPort] = new ClientInfo();

			try
			{
				ClientInfo clientInfo = clientInfos[destinationPort];
				clientInfo.communicationComponent = new UdpComponent();
				clientInfo.communicationComponent.Connect(bindAddress, port, rxBufferSize, txBufferSize, ttl, multicastGroup, groupPort, new CommunicationComponentCallback(this, destinationPort), null);
			}
			catch (global::System.IO.IOException e)
			{
				// Turns socket IO failures into a failure status, which the initialize handler
				// returns in its reply.
				throw new MiddlewareException(StatusCode.StatusCodeFailure, e.Message);
			}
		}

		/// <summary>
		/// Joins a multicast group on the given UDP socket/client.
		/// </summary>
		public void JoinGroup(int destinationPort)
		{
			ClientInfo clientInfo = clientInfos[destinationPort];
			// A null slot or missing component is skipped silently, so the join is then reported
			// as successful.
			if (clientInfo != null && clientInfo.communicationComponent != null)
			{
				try
				{
					clientInfo.communicationComponent.JoinGroup();				
				}
				catch (global::System.IO.IOException e)
				{
					throw new MiddlewareException(StatusCode.StatusCodeFailure, e.Message);
				}
			}
		}

		/// <summary>
		/// Starts a thread for the component to begin receiving udp.
		/// </summary>
		public void StartRead(int destinationPort)
		{
			ClientInfo clientInfo = clientInfos[destinationPort];
			if (clientInfo != null && clientInfo.communicationComponent != null)
			{
				// The component's Run loop gets its own named thread, kept in the slot.
				clientInfo.communicationComponentThread = new Thread(clientInfo.communicationComponent.Run);
				clientInfo.communicationComponentThread.Name = "UDP Communication component thread.";
				clientInfo.communicationComponentThread.Start();
			}
		}

		/// <summary>
		/// Sends the specified bytes through the given client.
		/// </summary>
		public void Send( int destinationPort, byte[] txBuffer, int txLength)
		{
			ClientInfo clientInfo = clientInfos[destinationPort];
			if (clientInfo != null && clientInfo.communicationComponent != null)
			{
				try
				{
					// Unlike send-now, this path passes no target endpoint and surfaces IO
					// failures to the caller as a MiddlewareException.
					clientInfo.communicationComponent.SendUdp(txBuffer, 0, txLength);
				}
				catch (global::System.IO.IOException e)
				{
					throw new MiddlewareException(StatusCode.StatusCodeFailure, e.Message);
				}
			}
		}
	}
}
