/*
 * Connects an application to a content gateway through a router service, then carries requests and
 * updates over the circuit that logon sets up. A StateEnum field drives the lifecycle: Connect
 * moves Uninitialized or Initialized to W4Connect and then LoggedOn, Disconnect moves LoggedOn to
 * W4Disconnect, and a break message sends the client back to Initialized. Logon records the
 * protocol versions and the circuit endpoint and port, which most builders, decoders and
 * SendMessageToRouter then depend on. Synchronous calls wait on a SyncRequestId; posted replies,
 * updates and logon results come through OnResponse, OnMessage and OnRequest to callback objects
 * that default to this client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;

using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.SystemMonitor;


using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Reconnects;
using BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	/// <summary>
	/// The .NET client API for connecting to content platform content gateway.
	/// Realtime quotes and trades, news, symbol directory and historical data
	/// are accessed by connecting through this object and calling the various
	/// entry points.
	/// </summary>
	public class ContentGatewayClient : IComponent, ICommunicationCallback, INewsResponsesCallback,
		IRealtimeResponsesCallback, ISymbolDirectoryResponsesCallback, ITimeSeriesResponsesCallback, 
	        IHeartbeatCallback, IConflationInfoCallback
	{
		/// <summary>
		/// Default Time Out.
		/// </summary>
		public const int DefaultTimeout = 30000;

		/// <summary>
		/// The state of this client instance.
		/// </summary>		
		private StateEnum state;

		/// <summary>The Time Series version of the protocol of this client instance.</summary>	
		private byte timeSeriesProtocolVersion;

		/// <summary>The version of the protocol of this client instance.</summary>
		private byte protocolVersion;

		/// <summary>The symbol directory protocol version.</summary>
		private byte symbolDirectoryProtocolVersion;

		/// <summary>
		/// Each incoming SystemRequestTokenMessage is re-addressed through this one instance:
		/// ProcessSystemRequestTokenMessage copies the message's request id into it with
		/// ShallowCopy, sets Attributes to 3 and puts this object back on the message. A later
		/// token message overwrites it, so nothing else should hold on to it.
		/// </summary>
		private readonly RequestId systemRequestTokenMessageRequestId = new RequestId();

		/// <summary>The network interface on which this instance of the client
		/// library is running.</summary>
		private readonly ManagedEndPoint managedEndPoint;

		/// <summary>The underlying executable instance.</summary>
		private readonly TalraLin application;

		/// <summary>The network interface identifier of the router service.</summary>
		private int routerServiceEndPointId;

		/// <summary>The network interface identifier of the circuit to the router service.</summary>
		private int circuitEndPointId;

		/// <summary>The port identifier of the circuit callback port.</summary>
		private int circuitPortId;

		/// <summary>The domain name of the service</summary>
		private string serviceLocation;

		/// <summary>
		/// The universalFieldHelperArray.
		/// </summary>
		private volatile UniversalFieldHelper[] universalFieldHelperList;

		/// <summary>
		/// The able for looking up the universalFieldHelper objects.
		/// </summary>
		private volatile IDictionary<string, UniversalFieldHelper> codeIdToUniversalFieldHelperMap;
		/// <summary>
		/// The exchangeInfoMap.
		/// </summary>
		private volatile IDictionary<string, ExchangeInfo> exchangeInfoMap;



		#region IMonitorable Members

		/// <summary>
		/// The monitor service helper object.
		/// </summary>
		private MonitorService monitorService;			

		/// <summary>
		/// Provides access to monitor commands.
		/// </summary>
		public MonitorService MonitorService
		{
			// Null when the client was built without an application, because the constructor only
			// creates the monitor service in that case.
			get
			{
				return monitorService;
			}
		}

		#endregion

		/// <summary>
		/// The client's message validator. No synchronization is need for the
		/// use of this object because one and only one dispatch thread will
		/// call response handlers.
		/// </summary>
		private MessageValidator realtimeResponseMessageValidator = new MessageValidator();

		#region ICommunicationCallback Members

		/// <summary>
		/// The constructor points this at the client itself. SocketBreakReceived and
		/// ProcessAsyncLoginResponse test it for null before each call, so setting it to null stops
		/// connect, failure, break and disconnect notifications.
		/// </summary>
		private volatile ICommunicationCallback communicationCallback;

		/// <summary>
		/// The setter is how events are sent to another object instead of this client's empty
		/// virtual handlers. The field is volatile, so the dispatch thread sees a new value without
		/// a lock.
		/// </summary>
		public ICommunicationCallback CommunicationCallback
		{
			get
			{
				return communicationCallback;
			}
			set
			{
				communicationCallback = value;
			}
		}

		#endregion
		#region INewsResponsesCallback Members

		/// <summary>
		/// News responses callback.
		/// </summary>
		private volatile INewsResponsesCallback newsResponsesCallback = null; 

		/// <summary>
		/// The setter replaces the handler that OnResponse uses for news story replies and that
		/// OnMessage uses for news updates.
		/// </summary>
		public INewsResponsesCallback NewsResponsesCallback
		{
			get
			{
				return newsResponsesCallback;
			}
			set
			{
				newsResponsesCallback = value;
			}
		}

		#endregion
		#region IRealtimeResponsesCallback Members
		/// <summary>
		/// Set to this by the constructor. OnResponse sends every realtime Get* reply to the object
		/// held here, and OnMessage sends it each RecordUpdate message.
		/// </summary>
		private volatile IRealtimeResponsesCallback realtimeResponsesCallback = null;

		public IRealtimeResponsesCallback RealtimeResponsesCallback
		{
			get
			{
				return realtimeResponsesCallback;
			}
			set
			{
				realtimeResponsesCallback = value;
			}
		}

		#endregion		
		#region ISymbolDirectoryResponsesCallback Members
		/// <summary>
		/// OnResponse sends GetSymbolsResponse messages to the object held here.
		/// </summary>
		private volatile ISymbolDirectoryResponsesCallback symbolDirectoryResponsesCallback = null;

		public ISymbolDirectoryResponsesCallback SymbolDirectoryResponsesCallback
		{
			get
			{
				return symbolDirectoryResponsesCallback;
			}
			set
			{
				symbolDirectoryResponsesCallback = value;
			}
		}
		#endregion		
		#region ITimeSeriesResponsesCallback Members

		/// <summary>
		/// OnResponse sends the first and next history, intraday and ticks replies to the object
		/// held here.
		/// </summary>
		private volatile ITimeSeriesResponsesCallback timeSeriesResponsesCallback = null;

		public ITimeSeriesResponsesCallback TimeSeriesResponsesCallback
		{
			get
			{
				return timeSeriesResponsesCallback;
			}
			set
			{
				timeSeriesResponsesCallback = value;
			}
		}
		#endregion		
		#region IHeartbeatCallback Members

		/// <summary>
		/// ProcessHeartbeatMessage passes each decoded heartbeat time to the object held here.
		/// </summary>
		private volatile IHeartbeatCallback heartbeatCallback = null;

		public IHeartbeatCallback HeartbeatCallback
		{
			get
			{
				return heartbeatCallback;
			}
			set
			{
				heartbeatCallback = value;
			}
		}
		#endregion

		#region IConflationInfoCallback Members
		/// <summary>
		/// ProcessFeedConflationChange and ProcessDynamicConflationChange call the object held here
		/// with reused info instances, so a handler sees the same object on every call.
		/// </summary>
		private volatile IConflationInfoCallback conflationInfoCallback = null;

		public IConflationInfoCallback ConflationInfoCallback
		{
			get
			{
				return conflationInfoCallback;
			}
			set
			{
				conflationInfoCallback = value;
			}
		}
				
		#endregion

		#region A B C Methods

		/// <summary>
		/// Each static property in this region returns one handler object made when the type is
		/// initialized. That object is shared by every ContentGatewayClient in the process, so any
		/// per-client work goes through a client passed in, as the metaData handler is given this
		/// client in Connect.
		/// </summary>
		public static GetMultipleEqual MultipleEqual
		{
			get
			{
				return multipleEqualHandler;
			}
		}
		private static readonly GetMultipleEqual multipleEqualHandler = new GetMultipleEqual();


		public static GetFirst First
		{
			get
			{
				return firstHandler;
			}
		}
		private static readonly GetFirst firstHandler = new GetFirst();

		public static GetLast Last
		{
			get
			{
				return lastHandler;
			}
		}
		private static readonly GetLast lastHandler = new GetLast();

		public static GetNext Next
		{
			get
			{
				return nextHandler;
			}
		}
		private static readonly GetNext nextHandler = new GetNext();

		public static GetPrevious Previous
		{
			get
			{
				return previousHandler;
			}
		}
		private static readonly GetPrevious previousHandler = new GetPrevious();

		public static GetEqual Equal
		{
			get
			{
				return equalHandler;
			}
		}
		private static readonly GetEqual equalHandler = new GetEqual();

		public static GetMultiplePatternMatch MultiplePatternMatch
		{
			get
			{
				return multiplePatternMatchHandler;
			}
		}
		private static readonly GetMultiplePatternMatch multiplePatternMatchHandler = new GetMultiplePatternMatch();


		public static GetMultiplePatternMatchList MultiplePatternMatchList
		{
			get
			{
				return multiplePatternMatchListHandler;
			}
		}
		private static readonly GetMultiplePatternMatchList multiplePatternMatchListHandler = new GetMultiplePatternMatchList();

		public static GetMatch Match
		{
			get
			{
				return matchHandler;
			}
		}
		private static readonly GetMatch matchHandler = new GetMatch();

		public static GetMultipleMatch MultipleMatch
		{
			get
			{
				return multipleMatchHandler;
			}
		}
		private static readonly GetMultipleMatch multipleMatchHandler = new GetMultipleMatch();

		/// <summary>
		/// News story methods.
		/// </summary>
		public static GetNewsStories NewsStories
		{
			get
			{
				return newsStoriesHandler;
			}
		}
		private static readonly GetNewsStories newsStoriesHandler = new GetNewsStories();

		/// <summary>
		/// Symbol directory methods.
		/// </summary>
		public static GetSymbols Symbols
		{
			get
			{
				return symbolsHandler;
			}
		}
		private static readonly GetSymbols symbolsHandler = new GetSymbols();

		/// <summary>
		/// Time series history, intraday, and ticks methods.
		/// </summary>
		public static GetHistory History
		{
			get
			{
				return historyHandler;
			}
		}
		private static readonly GetHistory historyHandler = new GetHistory();

		public static GetIntraday Intraday
		{
			get
			{
				return intradayHandler;
			}
		}
		private static readonly GetIntraday intradayHandler = new GetIntraday();

		public static GetTicks Ticks
		{
			get
			{
				return ticksHandler;
			}
		}
		private static readonly GetTicks ticksHandler = new GetTicks();

		/// <summary>
		/// Connect calls this handler's reset methods with the connecting client before each logon.
		/// </summary>
		public static GetMetaData MetaData
		{
			get
			{
				return metaData;
			}
		}
		private static readonly GetMetaData metaData = new GetMetaData();		
		#endregion

		/// <summary>
		/// Read by callers while the dispatch thread may change it in SocketBreakReceived or
		/// ProcessAsyncLoginResponse, so a value read here can be out of date at once.
		/// </summary>
		public StateEnum State 
		{
			get
			{
				return state;
			}
		}


		/// <summary>
		/// Gets the time series version of the protocol. Valid after successful logon.
		/// </summary>
		public byte TimeSeriesProtocolVersion
		{
			get
			{
				return timeSeriesProtocolVersion;
			}
		}

		/// <summary>
		/// Gets the version of the protocol. Valid after successful logon.
		/// </summary>
		public byte ProtocolVersion
		{
			// Settable from outside, but a successful logon overwrites it. Most request builders
			// and response decoders here are built with this value, so changing it changes how
			// later messages are written and read.
			get
			{
				return protocolVersion;
			}
			set
			{
				protocolVersion = value;
			}
		}

		/// <summary>
		/// The stored value is a byte and is widened to int here; it is set only by a successful
		/// logon.
		/// </summary>
		public int SymbolDirectoryProtocolVersion
		{
			get
			{
				return symbolDirectoryProtocolVersion;
			}
		}


		public TalraLin Application
		{
			get
			{
				return application;
			}
		}


		public string ServiceLocation
		{
			get
			{
				return serviceLocation;
			}
		}

		/// <summary>
		/// Gets the universal field list. Valid after successful logon.
		/// </summary>
		public UniversalFieldHelper[] UniversalFieldHelperList
		{
			get
			{
				return universalFieldHelperList;
			}
			// Only code in this assembly can replace the list; outside callers can only read it.
			internal set
			{
				universalFieldHelperList = value;
			}
		}

		/// <summary>
		/// Gets the code id to universal field helper map. Valid after successful logon.
		/// </summary>
		public IDictionary<string, UniversalFieldHelper> CodeIdToUniversalFieldHelperMap
		{
			get
			{
				return codeIdToUniversalFieldHelperMap;
			}
            // Unlike the list above, this map and the exchange map below can be replaced by any
            // caller. Both fields are volatile, so readers on other threads see a new map without
            // a lock.
            set
            {
                codeIdToUniversalFieldHelperMap = value;
            }
		}

		/// <summary>
		/// Gets the exchange info map. Valid after successful logon.
		/// </summary>
		public IDictionary<string, ExchangeInfo> ExchangeInfoMap
		{
			get
			{
				return exchangeInfoMap;
			}
            set
            {
                exchangeInfoMap = value;
            }
		}

		/// <summary>
		/// Constructs an instance of the Content Gateway Client.
		/// </summary>
		/// <param name="application">An instance of an TalraLin that implements the
		/// underlying executable.</param>
		public ContentGatewayClient(TalraLin application)
			: this(application, (application == null) ? null : application.ManagedEndPoint) { }

		/// <summary>
		/// One builder kept for the client's lifetime. PublishGatewayMessageStats resets it at the
		/// start of each call instead of allocating a new one.
		/// </summary>
		BriroVio.Middleware.BrivaTec.MessageBuilder messageStatsMessageBuilder = new MessageBuilder();


		/// <summary>
		/// Constructs an instance of the Content Gateway Client.
		/// </summary>
		/// <param name="application">An instance of an TalraLin that implements the
		/// underlying executable.</param>
		/// <param name="managedEndPoint">The end point on which the client runs.</param>
		public ContentGatewayClient(TalraLin application, ManagedEndPoint managedEndPoint)
		{
			// The endpoint is only stored and bound to this client when an application is given.
			// Setting Component to this lets the endpoint hand incoming messages to this client
			// through its IComponent methods.
			if (application != null)
			{
				this.application = application;
				this.managedEndPoint = managedEndPoint;
				this.managedEndPoint.Component = this;
			}
			// Every callback starts as the client itself, so the empty virtual handlers below
			// receive events until a subclass overrides them or a caller sets another object.
			communicationCallback = this;
			newsResponsesCallback = this;
			realtimeResponsesCallback = this;
			symbolDirectoryResponsesCallback = this;
			timeSeriesResponsesCallback = this;
			heartbeatCallback = this;
			conflationInfoCallback = this;

            if (application != null)
            {
                // The monitor service runs on the same endpoint as the client and is added to the
                // application's list. ProcessSystemMonitorMessage later posts monitor messages to
                // its endpoint.
                monitorService = new MonitorService(this.application, managedEndPoint.EndPoint);
                this.application.MonitorServices.Add(monitorService);

                // Monitoring starts at construction with the application's settings, before any
                // Connect call.
                monitorService.StartMonitoring(application.Settings.MonitorServiceSettings);
            }
		}

		public BriroVio.ContentPlatform.ContentGatewayApi.Reconnects.IReconnectPolicy ReconnectPolicy
		{
			get
			{
				return reconnectPolicy;
			}
			// A non-null policy builds a fresh ReconnectManager from the policy and its two
			// timeouts, so the old manager is dropped. A null policy clears both fields, and the
			// AutoReconnect helpers below then do nothing.
			set
			{
				if (value != null)
				{
					reconnectPolicy = value;
					reconnectManager = new ReconnectManager(
						reconnectPolicy, 
						reconnectPolicy.BreakReconnectTimeout, 
						reconnectPolicy.ConnectFailedReconnectTimeout);
				}
				else
				{
					reconnectPolicy = null;
					reconnectManager = null;
				}
			}
		}
		private IReconnectPolicy reconnectPolicy;
		

        /// <summary>
        /// The three helpers below forward break, failed-connect and connect events to the
        /// reconnect manager when a policy is set. SocketBreakReceived and
        /// ProcessAsyncLoginResponse call them only after the matching communication callback has
        /// run.
        /// </summary>
        void AutoReconnectAfterBreak()
		{
			if (reconnectManager != null)
			{
				reconnectManager.OnBreak(this);
			}
		}
        void AutoReconnectAfterConnectFailed(StatusCode statusCode)
		{
			if (reconnectManager != null)
			{
				reconnectManager.OnConnectFailed(this, statusCode);
			}
		}
		void AutoReconnectConnectNotify()
		{
			if (reconnectManager != null)
			{
				reconnectManager.OnConnect(this);
			}
		}
		/// <summary>
		/// Set only by the ReconnectPolicy setter and null until a policy is assigned.
		/// </summary>
		ReconnectManager reconnectManager;

		/// <summary>
		/// Connect to the Content Gateway service.
		/// </summary>
		/// <param name="connectParameters">The location, service and logon details.</param>
		/// <returns>StatusCode.Normal</returns>
		public StatusCode Connect(
			ConnectParameters connectParameters
			)
		{
			// Uses DefaultTimeout, 30000 ms, so this overload always waits for the login result
			// instead of returning at once.
			return Connect(connectParameters,  DefaultTimeout);
		}

		/// <summary>
		/// Connect to the Content Gateway service. With a timeout period of zero the
		/// call returns immediately and the result of the login is reported through
		/// the ICommunicationCallback.
		/// </summary>
		/// <param name="connectParameters">The location, service and logon details.</param>
		/// <param name="timeoutPeriod">The time to wait for the login response.</param>
		/// <returns>StatusCode.Normal</returns>
		public StatusCode Connect(
			ConnectParameters connectParameters, 
			int timeoutPeriod
			)
		{
			// A client connects when it is Uninitialized, or Initialized again after a failed logon,
			// a disconnect or a break, which lets a reconnect go through. Any other state returns
			// TransitionError.
			if (state != StateEnum.StateUninitialized && state != StateEnum.StateInitialized)
			{
				return StatusCode.TransitionError;
			}


			// An empty or null user id always fails. An empty or null password fails only when
			// IgnorePasswordFlag is clear in LogonFlags; with that bit set, a password of ""
			// passes.
			if ((connectParameters.UserId == null) || (connectParameters.UserId == ""))
			{
				return StatusCode.MissingUserId;
			}

			if ((connectParameters.Password == null) || (connectParameters.Password == ""))
			{
				if ((connectParameters.LogonFlags & LogonRequest.IgnorePasswordFlag) == 0)
				{
					return StatusCode.MissingPassword;
				}
			}

			// Both metadata loads are reset for this client before the new logon, and before any
			// state change, so a failed validation above leaves them as they were.
			metaData.ResetLoadUniversalFieldHelper(this);
			metaData.ResetLoadExchangeInfoMap(this);

			// The URL is stored before logon completes, so ServiceLocation shows the last
			// attempted location even when the attempt fails.
			serviceLocation = connectParameters.Url;

			LogonRequest logonRequest = ConstructRouterServiceParams(connectParameters);

			// W4Connect is set before the request goes out. A break message that arrives in this
			// state makes SocketBreakReceived report OnConnectFailed with UsernameInUse.
			state = StateEnum.StateW4Connect;

			logonRequest.SourceEndPointAddress = managedEndPoint.EndPoint.Id;

			// In synchronous mode the logon reply is sent to this SyncRequestId's own endpoint, so
			// Connect can read it directly. With a zero timeout it goes to the client's endpoint
			// and comes back through OnResponse as a LogonResponse.
			SyncRequestId syncRequestIdSyn = null;
			if (timeoutPeriod != 0)
			{
				syncRequestIdSyn = new SyncRequestId(true, false);
				syncRequestIdSyn.Application = Application;

				logonRequest.ReturnEndPointAddress = syncRequestIdSyn.EndPoint.Id;
			}
			else
			{
				logonRequest.ReturnEndPointAddress = managedEndPoint.EndPoint.Id;
			}

			// PreInitialize takes the URL, the logon request, an empty LogonResponse, the client's
			// address with port 0 and the timeout, and returns the pid that makes up the whole
			// body of the message posted below. It assumes the application's router service is a
			// RouterService.
			int pid = ((RouterService)application.RouterService).PreInitialize(connectParameters.Url, logonRequest, new BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse(), new Address(managedEndPoint.EndPoint.Id, 0), timeoutPeriod);
			
			// Saved for Disconnect, the disable-endpoint messages, PublishSystemStateStats and
			// SendMessageToRouter, which all look up the router endpoint by this id.
			routerServiceEndPointId = application.RouterService.EndPoint.Id;


			// A second waiter, separate from syncRequestIdSyn: this one receives the router's
			// reply to the posted pid message, while syncRequestIdSyn receives the logon reply
			// itself.
			SyncRequestId syncRequestId = null;

			// Synchronous mode
			if (timeoutPeriod != 0)
			{
				syncRequestId = new SyncRequestId(true, false);
				syncRequestId.Application = application;
			}


			// Send LogonRequest
			MessageBuilder messageBuilder = new MessageBuilder();
			// The request body is just the pid from PreInitialize, written as a little-endian 32-bit
			// value, as the router service reads it.
			messageBuilder.AppendUInt((UInt32)pid, Endian.EndianLittle);

			// Without a waiter the message carries an empty request id, so no reply to the pid
			// message is awaited.
			RequestId requestId = syncRequestId != null ? syncRequestId.RequestId : RequestId.GenerateEmptyRequestId();
			
			HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, LogonRequest.MessageType);
			
			heapMessage.RequestId.Attributes = 0;
			application.RouterService.EndPoint.PostMessage(heapMessage);

			StatusCode connectResult = StatusCode.Normal;

			// Synchronous mode - wait for LogonRequest response
			if (timeoutPeriod != 0)
			{
				HeapMessage heapMessage1;
				try
				{
					// The wait for the router's own reply has no practical limit, since it uses
					// Int32.MaxValue ms. Only the later wait for the logon reply uses
					// timeoutPeriod, so with 30000 the call can block longer than 30 seconds in
					// total.
					heapMessage1 = syncRequestId.GetResponse(Int32.MaxValue);
				}
				catch (MiddlewareException e)
				{
					// Each failure path sets the state back to Initialized, so the caller can call
					// Connect again.
					state = StateEnum.StateInitialized;
					return e.StatusCode;
				}

				connectResult = heapMessage1.StatusCode;
				if (connectResult != StatusCode.Normal)
				{
					state = StateEnum.StateInitialized;
					return connectResult;
				}

				HeapMessage heapMessage2 = null;
				try
				{
					// This waits up to timeoutPeriod for the logon reply on the return endpoint
					// set on the logon request. A null result is treated as a timeout below.
					heapMessage2 = syncRequestIdSyn.GetResponse(timeoutPeriod);
				}
				catch (MiddlewareException e)
				{
					state = StateEnum.StateInitialized;
					return e.StatusCode;
				}
				
				if (heapMessage2 != null)
				{
					if (heapMessage2.StatusCode == StatusCode.Normal)
					{
						// A Normal reply of message type 1030 is turned into UsernameInUse and
						// leaves the client Initialized.
						if (heapMessage2.MessageType == 1030 /* SSPEUIC */)
						{
							state = StateEnum.StateInitialized;

							return StatusCode.UsernameInUse;
						}

						// Process SYN response
						BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse logonResponse = 
						new BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse();
						RouterResponseSyn routerResponse = new RouterResponseSyn();

						try
						{
							// One validator reads both parts in order: the logon response first,
							// then the router SYN data that follows it in the same message. It is
							// built without a protocol version, because none is known until this
							// reply has been read.
							MessageValidator messageValidator = new MessageValidator(
								heapMessage2.Message,
								heapMessage2.Length);
							logonResponse.Deserialize(messageValidator);
							routerResponse.Deserialize(messageValidator);
						}
						catch (MiddlewareException exception)
						{
							state = StateEnum.StateInitialized;
							return exception.StatusCode;
						}

						// The versions set here pick the formats for later requests and replies.
						// The reply's source endpoint and port become the destination that
						// SendMessageToRouter puts on every later message.
						protocolVersion = logonResponse.ProtocolVersion;
						timeSeriesProtocolVersion = logonResponse.TimeSeriesProtocolVersion;
						symbolDirectoryProtocolVersion = logonResponse.SymbolDirectoryProtocolVersion;
						circuitEndPointId = heapMessage2.SourceEndPointId;
						circuitPortId = heapMessage2.SourcePortId;

						// On this synchronous path the state becomes LoggedOn without calling
						// OnConnect or the reconnect manager; only the asynchronous path in
						// ProcessAsyncLoginResponse does that.
						state = StateEnum.StateLoggedOn;

						LoggerHelper.TraceInformation("Sync login response received.");
					}
					else
					{
						state = StateEnum.StateInitialized;

						// Send DEA for this end point to release circuit connection
						HeapMessage disableMessage = new HeapMessage();
						// A message carrying only a source address and the DisableEndPointRequest
						// type goes straight to the router service endpoint, because no circuit
						// address is known yet.
						disableMessage.SetSourceAddress(managedEndPoint.EndPoint.Id, 0);
						disableMessage.MessageType = DisableEndPointRequest.MessageType;
						RalmeLio.Instance.GetEndPoint(routerServiceEndPointId).PostMessage(disableMessage);

						return heapMessage2.StatusCode;
					}
				}
				else
				{
					state = StateEnum.StateInitialized;

					return StatusCode.TimeLimitExceeded;
				}
			}
			
			// In asynchronous mode this returns Normal as soon as the request is posted. The logon
			// result comes later through OnConnect or OnConnectFailed.
			return connectResult;
		}

		/// <summary>
		/// Disconnect from the Content Gateway service.
		/// </summary>
		public StatusCode Disconnect()
		{
			// Disconnect only starts a logoff. Normal means the request was posted. The client is
			// Initialized again, and OnDisconnect runs, only when the following break reaches
			// SocketBreakReceived in the W4Disconnect state.
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}
			state = StateEnum.StateW4Disconnect;
			HeapMessage heapMessage = new HeapMessage();
			heapMessage.SetSourceAddress(managedEndPoint.EndPoint.Id, 0);
			heapMessage.MessageType = LogoffRequest.MessageType;
			// Posted to the router service endpoint with just a source address, not through
			// SendMessageToRouter, so no circuit destination is set on it.
			RalmeLio.Instance.GetEndPoint(routerServiceEndPointId).PostMessage(heapMessage);
			return StatusCode.Normal;
		}

		/// <summary>
		/// Unsubscribe all client subscriptions.
		/// </summary>
		/// <returns>StatusCode.Normal</returns>
		public StatusCode UnsubscribeAll()
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			RequestId requestId = new RequestId();

			// The request has an empty body. The message type alone asks for every subscription to
			// be removed, and no reply is awaited.
			HeapMessage heapMessage = new HeapMessage(new byte[0], 0, requestId, UnsubscribeAllRequest.MessageType, true/*session*/);
			SendMessageToRouter(heapMessage);
			return StatusCode.Normal;
		}

		/// <summary>
		/// Unsubscribe a specific client subscriptions.
		/// </summary>
		/// <returns>StatusCode.Normal</returns>
		public StatusCode Unsubscribe(IList<Int64> cookies)
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			MessageBuilder messageBuilder = new MessageBuilder(64, true, protocolVersion);
			try
			{
				// Serialization errors come back as their status code, and nothing is sent in that
				// case.
				SubscriptionCookieListSerializer.Serialize(messageBuilder, cookies);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			RequestId requestId = new RequestId();

			HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, UnsubscribeCookieListRequest.MessageType, true/*session*/);
			SendMessageToRouter(heapMessage);
			return StatusCode.Normal;
		}

		/// <summary>
		/// Unsubscribe a specific client subscription.
		/// </summary>
		/// <returns>StatusCode.Normal</returns>
		public StatusCode Unsubscribe(Int64 cookie)
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			// The single cookie is wrapped in a one-item list and sent through the list overload,
			// which repeats the state check.
			IList<Int64> cookies = new List<Int64>();
			cookies.Add(cookie);
			return Unsubscribe(cookies);
		}

		public StatusCode Unsubscribe(Int64 subscriptionCookie, IList<SymbolId> sourceSymbolIdList)
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			MessageBuilder messageBuilder = new MessageBuilder(0, true, protocolVersion);
			try
			{
				// Writes the cookie and the symbol id list into one request so that only those
				// symbols are removed from that subscription. As in the other unsubscribe calls,
				// Normal means only that the request was posted.
				UnsubscribeCookieSymbolIdListRequest.Serialize(messageBuilder, subscriptionCookie,  sourceSymbolIdList);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			RequestId requestId = new RequestId();

			HeapMessage heapMessage = new HeapMessage(
				messageBuilder.Message, 
				messageBuilder.Length, 
				requestId, 
				UnsubscribeCookieSymbolIdListRequest.MessageType, 
				true/*session*/);
			SendMessageToRouter(heapMessage);
			return StatusCode.Normal;
		}

		public StatusCode UpdateClientConflationParameters(
			ClientConflationParameters clientConflationParameters
			)
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			MessageBuilder messageBuilder = new MessageBuilder(0, true, protocolVersion);
			try
			{
				UpdateClientConflationParametersRequest.Serialize(messageBuilder, clientConflationParameters);

				IList<HeapMessage> responses = new List<HeapMessage>();

				// SendRequest blocks until a Normal reply or an error status, or until 30000 ms
				// pass with no reply, which gives TimeLimitExceeded. Any status other than Normal
				// is returned as it is.
				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.UpdateClientConflationParametersRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}

		
		public StatusCode UpdateSubscriptionConflationParameters(
			Int64 subscriptionCookie,
			ConflationParameters conflationParameters
			)
		{
			if (state != StateEnum.StateLoggedOn)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			MessageBuilder messageBuilder = new MessageBuilder(0, true, protocolVersion);
			try
			{
				UpdateSubscriptionConflationParametersRequest.Serialize(messageBuilder, subscriptionCookie, conflationParameters);

				IList<HeapMessage> responses = new List<HeapMessage>();

				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.UpdateSubscriptionConflationParametersRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}
		
		/// <summary>
		/// No state check here: SendRequest rejects the call with ApiNotInConnectedState when the
		/// client is not logged on. On success the reply is decoded with protocolVersion into the
		/// caller's subscriptionInfo object.
		/// </summary>
		public StatusCode GetSubscriptionInfo(
			byte permissionLevel,
			SubscriptionInfo subscriptionInfo
			)
		{
			MessageBuilder messageBuilder = new MessageBuilder(0, true, protocolVersion);
			try
			{
				GetSubscriptionInfoRequest.Serialize(messageBuilder, permissionLevel);

				IList<HeapMessage> responses = new List<HeapMessage>();

				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.GetSubscriptionInfoRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
				
				MessageValidator responseMessageValidator = new MessageValidator(
					response.Message,
					response.Length,
					protocolVersion);

				GetSubscriptionInfoResponse.Deserialize(responseMessageValidator, subscriptionInfo);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}
			
		public StatusCode GetContentGatewayInfo(
			ContentGatewayInfo contentGatewayInfo
			)
		{			
			// Built without a protocol version, unlike most requests here, though the reply is
			// still read with protocolVersion.
			MessageBuilder messageBuilder = new MessageBuilder();
			try
			{
				GetContentGatewayInfoRequest.Serialize(messageBuilder);

				IList<HeapMessage> responses = new List<HeapMessage>();

				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.GetContentGatewayInfoRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
				
				MessageValidator responseMessageValidator = new MessageValidator(
					response.Message,
					response.Length,
					protocolVersion);
				ContentGatewayInfoMessageSerializer.Deserialize(responseMessageValidator, contentGatewayInfo);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}

		public StatusCode SubscribeToFeed(
			SubscribeFeedParameters subscribeFeedParameters,
			ref Int64 subscriptionCookie
			)
		{
			MessageBuilder messageBuilder = new MessageBuilder();
			try
			{
				SubscribeFeedRequest.Serialize(messageBuilder, subscribeFeedParameters);

				IList<HeapMessage> responses = new List<HeapMessage>();

				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.SubscribeFeedRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
				
				MessageValidator responseMessageValidator = new MessageValidator(
					response.Message,
					response.Length,
					protocolVersion);
				// The cookie from the reply is written into the caller's variable only when
				// everything succeeds. On any failure the caller's value is left as it was.
				SubscribeFeedResponse.Deserialize(responseMessageValidator, ref subscriptionCookie);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		
		}
				
		public StatusCode SubscribeToTable(
			SubscribeTableParameters subscribeTableParameters,
			ref Int64 subscriptionCookie)
		{
			MessageBuilder messageBuilder = new MessageBuilder();
			try
			{
				SubscribeTableRequest.Serialize(messageBuilder, subscribeTableParameters);

				IList<HeapMessage> responses = new List<HeapMessage>();

				StatusCode status = SendRequest(
					BriroVio.ContentPlatform.ContentGatewayApi.Common.SubscribeTableRequest.MessageType,
					messageBuilder, 
					responses, 
					DefaultTimeout);

				if (status != StatusCode.Normal)
				{
					return status;
				}

				HeapMessage response = responses[0];
				
				MessageValidator responseMessageValidator = new MessageValidator(
					response.Message,
					response.Length,
					protocolVersion);
				// Same flow as SubscribeToFeed. The table subscription cookie reaches the caller
				// through the ref parameter only on a Normal result.
				SubscribeTableResponse.Deserialize(responseMessageValidator, ref subscriptionCookie);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}

		/// <summary>
		/// Constructs the logon request.
		/// </summary>
		/// <param name="connectParameters"></param>
		/// <returns></returns>
		private LogonRequest ConstructRouterServiceParams(
			ConnectParameters connectParameters 
			)
		{
			LogonRequest logonRequest = new LogonRequest();

			logonRequest.ServiceId = connectParameters.ServiceId;
			logonRequest.UserId = connectParameters.UserId;
			logonRequest.Password = connectParameters.Password;
			logonRequest.ProxyConnectionParameters = connectParameters.ProxyConnectionParameters;
			logonRequest.LogonFlags = connectParameters.LogonFlags;
			logonRequest.UserContext = connectParameters.UserContext;
			// Every logon from every client in the process sends the same static uuid.
			logonRequest.Uuid = uuid;

			return logonRequest;
		} // ConstructRouterServiceParams()


		/// <summary>
		/// Runs for break messages. What happens depends on the state: W4Disconnect leads to
		/// OnDisconnect, W4Connect to OnConnectFailed and a reconnect attempt, and any other state
		/// to OnBreak and a reconnect. All of this, including the state change, happens only while
		/// a communication callback is set.
		/// </summary>
		void SocketBreakReceived()
		{
			LoggerHelper.TraceInformation("Break received.");

			if (communicationCallback != null)
			{
				if (state == StateEnum.StateW4Disconnect)
				{
					state = StateEnum.StateInitialized;
					communicationCallback.OnDisconnect();
				}
				else if (state == StateEnum.StateW4Connect)
				{
					state = StateEnum.StateInitialized;
					communicationCallback.OnConnectFailed(StatusCode.UsernameInUse);
					AutoReconnectAfterConnectFailed(StatusCode.UsernameInUse);
				}
				else
                {
					// Blocked waiters for this application are interrupted with
					// ApiNotInConnectedState, so synchronous calls do not wait out their full
					// timeout after the link is gone.
					state = StateEnum.StateInitialized;
                    // Cancel waiting operations
                    RalmeLio.Instance.InterruptWaitingThreads(StatusCode.ApiNotInConnectedState, this.Application.ApplicationId);
					communicationCallback.OnBreak();
					AutoReconnectAfterBreak();
				}
			}
		}

		private void ProcessSystemRequestTokenMessage(HeapMessage message)
		{
			// Save request id
			systemRequestTokenMessageRequestId.ShallowCopy(message.RequestId);
			
			// Change request id attributes
			systemRequestTokenMessageRequestId.Attributes = 3;
			message.RequestId = systemRequestTokenMessageRequestId;

			// The token message is sent back through the circuit with the reused request id that
			// carries Attributes 3.
			SendMessageToRouter(message);
		}

		private void ProcessSystemMonitorMessage(HeapMessage message)
		{
			// Change request id attributes
			message.RequestId.Attributes = 3;

			// Send
			monitorService.EndPoint.PostMessage(message);
		}

		/// <summary>
		/// Sends one realtime request and gathers replies until the request ends. A PendingAsync
		/// reply is decoded and its cookie kept, a Normal reply is decoded and ends the loop, and
		/// an error status ends it with that status. For example, PendingAsync then a reply with an
		/// error status returns the error and unsubscribes the cookie taken from the first reply.
		/// </summary>
		internal StatusCode SendGetRequest<RequestParameters>(int messageType, RequestParameters requestParameters, BriroVio.ContentPlatform.ContentGatewayApi.Common.RealtimeResponseParameters responseParameters,
			int timeoutPeriod) 
			where RequestParameters : BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.IRequestParameters
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				MessageBuilder messageBuilder = new MessageBuilder(256, true, protocolVersion);
				requestParameters.Serialize(messageBuilder);

				SyncRequestId syncRequestId = new SyncRequestId();
				syncRequestId.Application = Application;
				
				RequestId requestId = syncRequestId.RequestId;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);

				bool done = false;
				// UInt32.MaxValue, 4294967295 held in a long, means no cookie has been taken yet,
				// so a request that fails before any reply is decoded sends no Unsubscribe.
				long subscriptionCookie = UInt32.MaxValue;
				StatusCode status = StatusCode.Normal;

				// True only for the first decoded reply and false after it, so the serializer is
				// told to clear the block list once and then add later parts to the same
				// responseParameters.
				bool clearResponseBlockList = true;
				IList<HeapMessage> responses = new List<HeapMessage>();
				while (!done)
				{
					syncRequestId.GetResponses(timeoutPeriod, responses);

					// GetResponses leaving the list empty means nothing arrived within
					// timeoutPeriod, so the loop gives up with TimeLimitExceeded.
					if (responses.Count == 0)
					{
						// Timeout reached
						status = StatusCode.TimeLimitExceeded;
						break;
					}

					for (int index = 0; index < responses.Count; ++index)
					{
						HeapMessage response = responses[index];

						status = response.StatusCode;
						if (IsValidResponse(response))
						{
							// A reply of another message type on this request id ends the loop
							// with SystemError, even when its status is Normal.
							if (response.MessageType != messageType)
							{
								// Unexpected message type
								status = StatusCode.SystemError;
								done = true;
								break;
							}

							switch (status)
							{
								case StatusCode.Normal:
									done = true;
									break;
								case StatusCode.PendingAsync:
									break;
								default:
									continue;
							}

							status = DeserializeRealtimeResponse(response, responseParameters, clearResponseBlockList);
							clearResponseBlockList = false;

							if (status == StatusCode.Normal)
							{
								subscriptionCookie = responseParameters.SubscriptionCookie;
							}
							else
							{
								// Protocol error
								done = true;
							}
						}
						else
						{
							// Pending async error occurred:
							// Cancel Is the recommended course of action.
							// It will leave this synchronous call intact,
							// and disable the already in-place async call.
							done = true;
							break;
						}
					}
				}

				// On any failure after a cookie has been taken, the partly set up subscription is
				// removed before the status is returned.
				if ((status != StatusCode.Normal) && (UInt32.MaxValue != subscriptionCookie))
				{
					// Cancel pending async call
					Unsubscribe(subscriptionCookie);
				}

				return status;
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
		}

		/// <summary>
		/// Same loop as the realtime overload, but replies are decoded with the news deserializer
		/// into NewsResponseParameters, and its cookie is the one removed on failure.
		/// </summary>
		internal StatusCode SendGetRequest<RequestParameters>(int messageType, RequestParameters requestParameters, BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.NewsResponseParameters responseParameters,
			int timeoutPeriod) 
			where RequestParameters : BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.IRequestParameters
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				MessageBuilder messageBuilder = new MessageBuilder(256, true, protocolVersion);
				requestParameters.Serialize(messageBuilder);

				SyncRequestId syncRequestId = new SyncRequestId();
				syncRequestId.Application = Application;
				
				RequestId requestId = syncRequestId.RequestId;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);

				bool done = false;
				long subscriptionCookie = UInt32.MaxValue;
				StatusCode status = StatusCode.Normal;

				bool clearResponseBlockList = true;
				IList<HeapMessage> responses = new List<HeapMessage>();
				while (!done)
				{
					syncRequestId.GetResponses(timeoutPeriod, responses);

					if (responses.Count == 0)
					{
						// Timeout reached
						status = StatusCode.TimeLimitExceeded;
						break;
					}

					foreach (HeapMessage response in responses)
					{
						status = response.StatusCode;
						if (IsValidResponse(response))
						{
							if (response.MessageType != messageType)
							{
								// Unexpected message type
								status = StatusCode.SystemError;
								done = true;
								break;
							}

							switch (status)
							{
								case StatusCode.Normal:
									done = true;
									break;
								case StatusCode.PendingAsync:
									break;
								default:
									continue;
							}

							status = DeserializeNewsResponse(response, responseParameters, clearResponseBlockList);
							clearResponseBlockList = false;

							if (status == StatusCode.Normal)
							{
								subscriptionCookie = responseParameters.SubscriptionCookie;
							}
							else
							{
								// Protocol error
								done = true;
							}
						}
						else
						{
							// Pending async error occurred:
							// Cancel Is the recommended course of action.
							// It will leave this synchronous call intact,
							// and disable the already in-place async call.
							done = true;
							break;
						}
					}
				}

				if ((status != StatusCode.Normal) && (UInt32.MaxValue != subscriptionCookie))
				{
					// Cancel pending async call
					Unsubscribe(subscriptionCookie);
				}

				return status;
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
		}

		/// <summary>
		/// Symbol directory version of the loop. It builds and decodes with
		/// symbolDirectoryProtocolVersion and keeps no cookie, so a failure never sends an
		/// unsubscribe.
		/// </summary>
		internal StatusCode SendGetRequest<RequestParameters>(int messageType, RequestParameters requestParameters, SymbolDirectoryResponseParameters responseParameters,
			int timeoutPeriod)
			where RequestParameters : BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.IRequestParameters
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				MessageBuilder messageBuilder = new MessageBuilder(256, true, symbolDirectoryProtocolVersion);
				requestParameters.Serialize(messageBuilder);

				SyncRequestId syncRequestId = new SyncRequestId();
				syncRequestId.Application = Application;
				
				RequestId requestId = syncRequestId.RequestId;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);

				bool done = false;
				StatusCode status = StatusCode.Normal;

				bool clearResponseBlockList = true;
				IList<HeapMessage> responses = new List<HeapMessage>();
				while (!done)
				{
					syncRequestId.GetResponses(timeoutPeriod, responses);

					if (responses.Count == 0)
					{
						// Timeout reached
						status = StatusCode.TimeLimitExceeded;
						break;
					}

					foreach (HeapMessage response in responses)
					{
						status = response.StatusCode;
						if (IsValidResponse(response))
						{
							if (response.MessageType != messageType)
							{
								// Unexpected message type
								status = StatusCode.SystemError;
								done = true;
								break;
							}

							switch (status)
							{
								case StatusCode.Normal:
									done = true;
									break;
								case StatusCode.PendingAsync:
									break;
								default:
									continue;
							}

							status = DeserializeSymbolDirectoryResponse(response, responseParameters, clearResponseBlockList);
							clearResponseBlockList = false;

							if (status != StatusCode.Normal)
							{
								// Protocol error
								done = true;
							}
						}
						else
						{
							// Pending async error occurred:
							// Cancel Is the recommended course of action.
							// It will leave this synchronous call intact,
							// and disable the already in-place async call.
							done = true;
							break;
						}
					}
				}

				return status;
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
		}

		/// <summary>
		/// Only sends the request. The caller waits on its own syncRequestId, which is why the
		/// Application is set on it here before posting.
		/// </summary>
		internal StatusCode SendGetRequest<RequestParameters>(int messageType, SyncRequestId syncRequestId, RequestParameters requestParameters
			)
			where RequestParameters : BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.IRequestParameters
		{			
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				RequestId requestId = syncRequestId.RequestId;
				MessageBuilder messageBuilder = new MessageBuilder(256, true, protocolVersion);
				requestParameters.Serialize(messageBuilder);

				syncRequestId.Application = Application;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);				
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			return StatusCode.Normal;
		}

		internal StatusCode PostGetRequest<RequestParameters>(int messageType, RequestId requestId, RequestParameters requestParameters)
			where RequestParameters : BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.IRequestParameters
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				MessageBuilder messageBuilder = new MessageBuilder(256, true, protocolVersion);
				requestParameters.Serialize(messageBuilder);

				// The request id is pointed at the client's own endpoint, so replies come back
				// through OnResponse and its callbacks instead of a waiting thread.
				requestId.EndPointAddress = managedEndPoint.EndPoint.Id;
				requestId.Attributes = 1;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			return StatusCode.Normal;
		}

		/// <summary>
		/// Public form for a request the caller has already serialized. Nothing here can throw a
		/// MiddlewareException, so there is no catch.
		/// </summary>
		public StatusCode PostGetRequest(int messageType, RequestId requestId, MessageBuilder messageBuilder)
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			requestId.EndPointAddress = managedEndPoint.EndPoint.Id;
			requestId.Attributes = 1;

			HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
			SendMessageToRouter(heapMessage);

			return StatusCode.Normal;
		}

		/// <summary>
		/// Only Normal and PendingAsync count as valid. Every other status, including timeouts, is
		/// treated as an error by the request loops.
		/// </summary>
		public static bool IsValidResponse(HeapMessage message)
		{
			StatusCode status = message.StatusCode;

			return (status == StatusCode.Normal) ||
				(StatusCode.PendingAsync == status);
		}

		/// <summary>
		/// Any status other than PendingAsync, errors included, marks the final reply of a request.
		/// </summary>
		public static bool IsCompleteResponse(HeapMessage message)
		{
			return !(StatusCode.PendingAsync == message.StatusCode);
		}

		/// <summary>
		/// Gathers replies into the caller's list and returns the last status seen. A Normal reply
		/// always ends the wait; PendingAsync ends it only when doneOnPending is true. For example,
		/// with doneOnPending false, replies PendingAsync then Normal take two passes and return
		/// Normal, with both messages in responses.
		/// </summary>
		internal StatusCode SendRequest(int messageType, MessageBuilder messageBuilder, IList<HeapMessage> responses,
			int timeoutPeriod, bool doneOnPending)
		{
			if (StateEnum.StateLoggedOn != state)
			{
				return StatusCode.ApiNotInConnectedState;
			}

			try
			{
				SyncRequestId syncRequestId = new SyncRequestId();
				syncRequestId.Application = Application;
				RequestId requestId = syncRequestId.RequestId;

				HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
				SendMessageToRouter(heapMessage);

				bool done = false;
				StatusCode status = StatusCode.Normal;

				while (!done)
				{
					syncRequestId.GetResponses(timeoutPeriod, responses);

					if (responses.Count == 0)
					{
						// Timeout reached
						status = StatusCode.TimeLimitExceeded;
						break;
					}

					foreach(HeapMessage message in responses)
					{
						status = message.StatusCode;
						if (IsValidResponse(message))
						{
							if (message.MessageType != messageType)
							{
								// Unexpected message type
								status = StatusCode.SystemError;
								done = true;
								break;
							}

							switch (status)
							{
								case StatusCode.Normal:
									done = true;
									break;

								case StatusCode.PendingAsync:
									if (doneOnPending)
									{
										done = true;
									}
									break;
							}
						}
						else
						{
							done = true;
							break;
						}
					}
				}

				return status;
			}
			catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
		}

		internal StatusCode SendRequest(int messageType, MessageBuilder messageBuilder, IList<HeapMessage> responses,
			int timeoutPeriod)
		{
			// With doneOnPending false the call only returns early on a Normal reply, an error or
			// a timeout.
			return SendRequest(messageType, messageBuilder, responses, timeoutPeriod, false/*doneOnPending*/);
		}

		internal StatusCode DeserializeRealtimeResponse(HeapMessage response, BriroVio.ContentPlatform.ContentGatewayApi.Common.RealtimeResponseParameters responseParameters, bool clearResponseBlockList)
		{
			MessageValidator responseMessageValidator = new MessageValidator(response.Message, response.Length, protocolVersion);
			
			try
			{
				RealtimeResponseParametersSerializer.Deserialize(responseMessageValidator, responseParameters, clearResponseBlockList);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			// Bytes left after a successful decode mean the layout did not match, which is
			// reported as UnknownServiceMessage.
			if (!responseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		internal StatusCode DeserializeTimeSeriesResponse<TYPE_ITEM>(
			HeapMessage response,
			BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries.TimeSeriesCookie cookie,
			BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.TimeSeriesResponseParameters<TYPE_ITEM> responseParameters)
			where TYPE_ITEM : BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries.FieldsSet
		{
			// Time series replies are read with the time series protocol version, not
			// protocolVersion.
			MessageValidator responseMessageValidator = new MessageValidator(response.Message, response.Length, TimeSeriesProtocolVersion);
			
			try
			{
				responseParameters.Deserialize(responseMessageValidator, cookie);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!responseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		} // DeserializeTimeSeriesResponse()

		internal StatusCode DeserializeNewsResponse(HeapMessage response, BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters.NewsResponseParameters responseParameters, bool clearResponseBlockList)
		{
			MessageValidator responseMessageValidator = new MessageValidator(response.Message, response.Length, protocolVersion);
			
			try
			{
				NewsResponseParametersSerializer.Deserialize(responseMessageValidator, responseParameters, clearResponseBlockList);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!responseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		internal StatusCode DeserializeSymbolDirectoryResponse(HeapMessage response, SymbolDirectoryResponseParameters responseParameters, bool clearResponseBlockList)
		{
			MessageValidator responseMessageValidator = new MessageValidator(response.Message, response.Length, symbolDirectoryProtocolVersion);
			
			try
			{
				SymbolDirectoryResponseParametersSerializer.Deserialize(responseMessageValidator, responseParameters, clearResponseBlockList);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!responseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		internal StatusCode DeserializeRecordUpdate(HeapMessage update, RecordUpdate recordUpdate)
		{
			// Reuses the one shared validator, so this must run on the dispatch thread, as the
			// field's comment requires. Code on other threads should use the static overloads with
			// their own validator.
			realtimeResponseMessageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.Deserialize(realtimeResponseMessageValidator, recordUpdate);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!realtimeResponseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		/// <summary>
		/// Can returns SSPESS if not fully deserialized
		/// undeserialized symbol and field remain undefined
		/// </summary>
		/// <param name="update"></param>
		/// <param name="recordUpdate"></param>
		/// <returns></returns>
		public StatusCode DeserializeRecordUpdateHeader(HeapMessage update, RecordUpdate recordUpdate)
		{
			// Only the header is read, so there is no end-of-message check; the rest of the update
			// stays in the message.
			realtimeResponseMessageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.DeserializeHeader(realtimeResponseMessageValidator, recordUpdate);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			return StatusCode.Normal;
		}

		/// <summary>
		/// The caller supplies both the validator and the protocol version, so several threads can
		/// decode at once, each with its own validator.
		/// </summary>
		public static StatusCode DeserializeRecordUpdate( 
			int protocolVersion,
			MessageValidator messageValidator,
			HeapMessage update, 
			RecordUpdate recordUpdate)
		{
			messageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.Deserialize(messageValidator, recordUpdate);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!messageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		/// <summary>
		/// Using the symbol string builder is thread safe.
		/// </summary>
		/// <param name="update"></param>
		/// <param name="recordUpdate"></param>
		/// <param name="symbolStringBuilder"></param>
		/// <returns></returns>
		internal StatusCode DeserializeRecordUpdate(HeapMessage update, RecordUpdate recordUpdate, StringBuilder symbolStringBuilder)
		{
			// Same shared-validator rule as the two-argument overload. The extra builder is handed
			// to the serializer for the symbol text.
			realtimeResponseMessageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.Deserialize(
					realtimeResponseMessageValidator, 
					recordUpdate,
					symbolStringBuilder);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!realtimeResponseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		/// <summary>
		/// Can returns SSPESS if not fully deserialized
		/// undeserialized symbol and field remain undefined
		/// Using the symbol string builder is thread safe.
		/// </summary>
		/// <param name="update"></param>
		/// <param name="recordUpdate"></param>
		/// <param name="symbolStringBuilder"></param>
		/// <returns></returns>
		public StatusCode DeserializeRecordUpdateHeader(HeapMessage update, RecordUpdate recordUpdate, StringBuilder symbolStringBuilder)
		{
			realtimeResponseMessageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.DeserializeHeader(
					realtimeResponseMessageValidator, 
					recordUpdate,
					symbolStringBuilder);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			return StatusCode.Normal;
		}

		/// <summary>
		/// Using the symbol string builder is thread safe.
		/// </summary>
		/// <param name="protocolVersion"></param>
		/// <param name="messageValidator"></param>
		/// <param name="update"></param>
		/// <param name="recordUpdate"></param>
		/// <param name="symbolStringBuilder"></param>
		/// <returns></returns>
		public static StatusCode DeserializeRecordUpdate( 
			int protocolVersion,
			MessageValidator messageValidator,
			HeapMessage update, 
			RecordUpdate recordUpdate,
			StringBuilder symbolStringBuilder)
		{
			// Static form of the builder overload, for callers that keep their own validator and
			// protocol version.
			messageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				RecordUpdateSerializer.Deserialize(
					messageValidator, 
					recordUpdate,
					symbolStringBuilder);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}

			if (!messageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		internal StatusCode DeserializeNewsUpdate(HeapMessage update, NewsUpdate newsUpdate)
		{
			// News updates also use the shared realtime validator, so they must be decoded on the
			// dispatch thread as well.
			realtimeResponseMessageValidator.Initialize(update.Message, update.Length, protocolVersion);

			try
			{
				NewsUpdateSerializer.Deserialize(
					realtimeResponseMessageValidator, 
					newsUpdate);
			}catch(MiddlewareException exception)
			{
				return exception.StatusCode;
			}
			
			if (!realtimeResponseMessageValidator.IsEndOfMessage())
			{
				return StatusCode.UnknownServiceMessage;
			}

			return StatusCode.Normal;
		}

		public StatusCode OnResponse(HeapMessage response)
		{
			// Routes each reply type to one callback group. Subscribe, info and conflation
			// replies, and any unknown type, are dropped, and the method always returns Normal.
			switch (response.MessageType)
			{
				case GetFirstResponse.MessageType:
					realtimeResponsesCallback.OnGetFirstResponse(response);
					break;
				case GetLastResponse.MessageType:
					realtimeResponsesCallback.OnGetLastResponse(response);
					break;
				case GetNextResponse.MessageType:
					realtimeResponsesCallback.OnGetNextResponse(response);
					break;
				case GetPreviousResponse.MessageType:
					realtimeResponsesCallback.OnGetPreviousResponse(response);
					break;
                case GetEqualResponse.MessageType:
					realtimeResponsesCallback.OnGetEqualResponse(response);
					break;
				case GetMultipleEqualResponse.MessageType:
					realtimeResponsesCallback.OnGetMultipleEqualResponse(response);
					break;
                case GetMultiplePatternMatchResponse.MessageType:
					realtimeResponsesCallback.OnGetMultiplePatternMatchResponse(response);
					break;
                case GetMultiplePatternMatchListResponse.MessageType:
                    realtimeResponsesCallback.OnGetMultiplePatternMatchListResponse(response);
                    break;
				case GetMatchResponse.MessageType:
					realtimeResponsesCallback.OnGetMatchResponse(response);
					break;
				case GetMultipleMatchResponse.MessageType:
					realtimeResponsesCallback.OnGetMultipleMatchResponse(response);
					break;
				case GetFirstHistoryResponse.MessageType:
					timeSeriesResponsesCallback.OnGetFirstHistoryResponse(response);
					break;
				case GetNextHistoryResponse.MessageType:
					timeSeriesResponsesCallback.OnGetNextHistoryResponse(response);
					break;
				case GetFirstIntradayResponse.MessageType:
					timeSeriesResponsesCallback.OnGetFirstIntradayResponse(response);
					break;
				case GetNextIntradayResponse.MessageType:
					timeSeriesResponsesCallback.OnGetNextIntradayResponse(response);
					break;
				case GetFirstTicksResponse.MessageType:
					timeSeriesResponsesCallback.OnGetFirstTicksResponse(response);
					break;
				case GetNextTicksResponse.MessageType:
					timeSeriesResponsesCallback.OnGetNextTicksResponse(response);
					break;
				case GetSymbolsResponse.MessageType:
					symbolDirectoryResponsesCallback.OnGetSymbolsResponse(response);
					break;
				case GetNewsStoriesResponse.MessageType:
					newsResponsesCallback.OnGetNewsStoriesResponse(response);
					break;
				case BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse.MessageType:
					// Handle async login result. Sync login is handled in Connect().
					ProcessAsyncLoginResponse(response);
					break;
				case SubscribeFeedResponse.MessageType:
					// Active responses should never be received.
					break;
				case SubscribeTableResponse.MessageType:
					// Active responses should never be received.
					break;
				case SubscribeNewsHeadlinesResponse.MessageType:
					// Active responses should never be received.
					break;
                case GetSubscriptionInfoResponse.MessageType:
                    // Active responses should never be received.
                    break;
				case UpdateSubscriptionConflationParametersResponse.MessageType:
					// Active responses should never be received.
					break;
				case GetContentGatewayInfoResponse.MessageType:
					// Active responses should never be received.
					break;
				case UpdateClientConflationParametersResponse.MessageType:
					// Active responses should never be received.
					break;
				default:
					break;
			}
			return StatusCode.Normal;
		}

		void ProcessAsyncLoginResponse(HeapMessage response)
		{
			// Asynchronous version of the logon handling in Connect. A Normal reply is decoded
			// into versions and circuit ids and leads to OnConnect; any other status disables the
			// endpoint and leads to OnConnectFailed. The reconnect manager is told after the
			// callback in both cases.
			if (response.StatusCode == StatusCode.Normal)
			{
				BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse logonResponse = 
					new BriroVio.ContentPlatform.ContentGatewayApi.Common.LogonResponse();
				RouterResponseSyn routerResponse = new RouterResponseSyn();

				try
				{
					MessageValidator responseMessageValidator = new MessageValidator(
						response.Message,
						response.Length);

					logonResponse.Deserialize(responseMessageValidator);
					routerResponse.Deserialize(responseMessageValidator);
				}
				catch (MiddlewareException exception)
				{
					// A reply that fails to decode counts as a failed connect and passes on the
					// decoder's status.
					state = StateEnum.StateInitialized;
					if (communicationCallback != null)
					{
						communicationCallback.OnConnectFailed(exception.StatusCode);
						AutoReconnectAfterConnectFailed(exception.StatusCode);
					}
					return;
				}
				
				
				protocolVersion = logonResponse.ProtocolVersion;
				timeSeriesProtocolVersion = logonResponse.TimeSeriesProtocolVersion;
				symbolDirectoryProtocolVersion = logonResponse.SymbolDirectoryProtocolVersion;
				circuitEndPointId = response.SourceEndPointId;
				circuitPortId = response.SourcePortId;

				state = StateEnum.StateLoggedOn;

				LoggerHelper.TraceInformation("Async login response received.");

				if (communicationCallback != null)
				{
					communicationCallback.OnConnect();

					AutoReconnectConnectNotify();
				}
			}
			else
			{
				// Send DEA for this router service to release circuit connection
				HeapMessage heapMessage = new HeapMessage();
				heapMessage.SetSourceAddress(managedEndPoint.EndPoint.Id, 0);
				heapMessage.MessageType = DisableEndPointRequest.MessageType;
				RalmeLio.Instance.GetEndPoint(routerServiceEndPointId).PostMessage(heapMessage);

				state = StateEnum.StateInitialized;
				if (communicationCallback != null)
				{					
					communicationCallback.OnConnectFailed(response.StatusCode);
					AutoReconnectAfterConnectFailed(response.StatusCode);
				}
			}
		}

		public StatusCode OnRequest(HeapMessage message)
		{
			// Only token and monitor messages are handled; any other request type is ignored with
			// Normal.
			switch(message.MessageType)
			{
				case SystemRequestTokenMessage.MessageType:
				{
					ProcessSystemRequestTokenMessage(message);
					break;
				}
				case SystemMonitorMessage.MessageType: 
				{
					ProcessSystemMonitorMessage(message);
					break;
				}
			}
			return StatusCode.Normal;
		}

		/// <summary>
		/// Virtual, so a subclass that overrides it without calling the base replaces all update,
		/// heartbeat, conflation and stats handling.
		/// </summary>
		public virtual StatusCode OnMessage(HeapMessage message)
		{
			int messageType = message.MessageType;

			switch (messageType)
			{
				// Handle subscription termination messages
				case 1030:
				{
					// Message types 1030 and 1031 both end up here; the result depends on the
					// client's state at that moment.
					SocketBreakReceived();					
					break;
				}
                case 1031:
				{
					SocketBreakReceived();
					break;
				}
				
				// Realtime update
				case RecordUpdate.MessageType:
				{
					realtimeResponsesCallback.OnRecordUpdate(message);
					break;
				}

				// News update
				case NewsUpdate.MessageType:
				{
					newsResponsesCallback.OnNewsUpdate(message);
					break;
				}

				case HeartbeatMessage.MessageType:
				{
					// Heartbeat and conflation decode failures are only logged, so one bad message
					// does not leave the dispatch method with an exception.
					try
					{
						ProcessHeartbeatMessage(message);
					}
					catch (MiddlewareException middlewareException)
					{
						LoggerHelper.TraceError("Failed to process heartbeat message: " + middlewareException);
					}
					break;
				}

				case FeedConflationInfo.MessageType:
				{
					try
					{
						ProcessFeedConflationChange(message);
					}
					catch (MiddlewareException middlewareException)
					{
						LoggerHelper.TraceError("Failed to process feed conflation message: " + middlewareException);
					}
					break;
				}

				case DynamicConflationInfo.MessageType:
				{
					try
					{
						ProcessDynamicConflationChange(message);
					}
					catch (MiddlewareException middlewareException)
					{
						LoggerHelper.TraceError("Failed to process dynamic conflation message: " + middlewareException);
					}
					break;
				}

				case SystemStateEntryMessage.MessageType:
				{
					PublishSystemStateStats(message);
					break;
				}

                case EndPointStatsMessage.MessageType:
                {
                    PublishEndPointStats(message);
                    break;
                }
			}
			return StatusCode.Normal;
		}
        private void ProcessDynamicConflationChange(HeapMessage message)
        {
	        // The shared validator is reset onto this message. The single dynamicConflationInfo
	        // instance is refilled and handed to the callback each time, so a handler that keeps
	        // the data must copy it.
	        this.realtimeResponseMessageValidator.Initialize(message.Message, message.Length, protocolVersion);

	        DynamicConflationInfoSerializer.Deserialize(this.dynamicConflationInfo, realtimeResponseMessageValidator);

	        this.conflationInfoCallback.OnDynamicConflationChange(this.dynamicConflationInfo);
        }

        private void ProcessFeedConflationChange(HeapMessage message)
        {
	        // Same reuse as the dynamic case: one feedConflationInfo object is refilled for every
	        // feed conflation message.
	        this.realtimeResponseMessageValidator.Initialize(message.Message, message.Length, protocolVersion);

	        FeedConflationInfoSerializer.Deserialize(this.feedConflationInfo, realtimeResponseMessageValidator);

	        this.conflationInfoCallback.OnFeedConflationChange(this.feedConflationInfo);
        }

        private void ProcessHeartbeatMessage(HeapMessage message)
        {
	        // The heartbeat is decoded into the reused heartbeatMessage, and only its DateTime
	        // reaches the callback.
	        this.realtimeResponseMessageValidator.Initialize(message.Message, message.Length, protocolVersion);

	        this.heartbeatMessage.Deserialize(realtimeResponseMessageValidator);

	        this.heartbeatCallback.OnHeartbeat(this.heartbeatMessage.DateTime);
        }

		private void PublishSystemStateStats(HeapMessage message)
		{
			// Stats are only forwarded while logged on. The message is posted to the router
			// service endpoint without a circuit destination being added.
			if (state == StateEnum.StateLoggedOn)
			{
				// Send SystemStatEntryMessage to the circuit endpoint
				RalmeLio.Instance.GetEndPoint(routerServiceEndPointId).PostMessage(message);
			}
		}

		private void PublishEndPointStats(HeapMessage heapMessage)
		{
			if (state == StateEnum.StateLoggedOn)
			{
				// Send EndPointStats request message to the circuit endpoint
				// where it will then be filled in and published on the circuit
				SendMessageToRouter(heapMessage);

				PublishGatewayMessageStats();
			}
		}

		private void PublishGatewayMessageStats()
		{
		    messageStatsMessageBuilder.Reset();
            try
            {
                // The payload is FieldListValidator.ConstructorCounter. Any MiddlewareException
                // from here down is swallowed, so a failure only skips this stats message.
                ContentGatewayClientStats.Serialize(messageStatsMessageBuilder, FieldListValidator.ConstructorCounter);

                HeapMessage messageStats;

                // Without a heap message factory the message wraps the builder's buffer directly.
                // With one, a new message is allocated and the bytes, type, empty request id and
                // Normal status are copied or set on it.
                if (application.HeapMessageFactory == null)
                {
                    messageStats = new HeapMessage(
					    messageStatsMessageBuilder.Message, 
                        messageStatsMessageBuilder.Length, 
                        emptyRequestId,
                        ContentGatewayClientStats.MessageType);
                }
                else
                {
                    messageStats = application.HeapMessageFactory.CreateHeapMessage(
                        ContentGatewayClientStats.MessageType, 
                        messageStatsMessageBuilder.Length);

                    messageStats.MessageType = ContentGatewayClientStats.MessageType;
                    messageStats.Append(
                        messageStatsMessageBuilder.Message, 
                        0, 
                        messageStatsMessageBuilder.Length);
                    messageStats.RequestId = emptyRequestId;
                    messageStats.StatusCode = StatusCode.Normal;
                }

                SendMessageToRouter(messageStats);
            }
            catch (MiddlewareException)
            {
            }
		}

	    /// <summary>
	    /// One empty request id shared by every stats message this client sends.
	    /// </summary>
	    private readonly RequestId emptyRequestId = RequestId.GenerateEmptyRequestId();

		/// <summary>
		/// Empty defaults for the communication callbacks. Replacing CommunicationCallback or
		/// overriding these in a subclass is how connect, failure, disconnect and break events are
		/// received.
		/// </summary>
		public virtual void OnConnect()
		{
		}

		public virtual void OnConnectFailed(StatusCode errorCode)
		{
		}

		public virtual void OnDisconnect()
		{
		}

		public virtual void OnBreak()
		{
		}

		#region INewsResponsesCallback Members
		/// <summary>
		/// All handlers from here on are empty, virtual defaults reached only while the matching
		/// callback property still points at this client.
		/// </summary>
		public virtual void OnGetNewsStoriesResponse(HeapMessage response)
		{
		}

		public virtual void OnNewsUpdate(HeapMessage update)
		{
		}
		#endregion

		#region IRealtimeResponsesCallback Members
		public virtual void OnRecordUpdate(HeapMessage update)
		{
		}

		public virtual void OnGetFirstResponse(HeapMessage response)
		{
		}

		public virtual void OnGetLastResponse(HeapMessage response)
		{
		}
		
		public virtual void OnGetNextResponse(HeapMessage response)
		{
		}

		public virtual void OnGetPreviousResponse(HeapMessage response)
		{
		}

		public virtual void OnGetEqualResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMultipleEqualResponse(HeapMessage response)
		{
		}
		
		public virtual void OnGetMultiplePatternMatchResponse(HeapMessage response)
		{
		}

        public virtual void OnGetMultiplePatternMatchListResponse(HeapMessage response)
        {
        }

		public virtual void OnGetMatchResponse(HeapMessage response)
		{
		}
		
		public virtual void OnGetMultipleMatchResponse(HeapMessage response)
		{
		}
		#endregion

		#region ISymbolDirectoryCallback Members
		public virtual void OnGetSymbolsResponse(HeapMessage response)
		{
		}
		#endregion
		
		#region ITimeSeriesResponsesCallback Members
		public virtual void OnGetFirstHistoryResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextHistoryResponse(HeapMessage response)
		{
		}

		public virtual void OnGetFirstIntradayResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextIntradayResponse(HeapMessage response)
		{
		}

		public virtual void OnGetFirstTicksResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextTicksResponse(HeapMessage response)
		{
		}
		#endregion
		#region IHeartbeatCallback Members

		public virtual void OnHeartbeat(BriroVio.Middleware.FieldTypes.DateTime dateTime)
		{
		}
		#endregion
		
		#region IConflationInfoCallback Members
		public virtual void OnFeedConflationChange(FeedConflationInfo feedConflationInfo)
		{
		}

		public virtual void OnDynamicConflationChange(DynamicConflationInfo dynamicConflationInfo)
		{
		}

		/// <summary>
		/// Reused by the conflation and heartbeat handlers for every message, so the dispatch
		/// thread allocates nothing for them.
		/// </summary>
		readonly DynamicConflationInfo dynamicConflationInfo = new DynamicConflationInfo();
		readonly FeedConflationInfo feedConflationInfo = new FeedConflationInfo();
		readonly HeartbeatMessage heartbeatMessage = new HeartbeatMessage();
		
		#endregion
		/// <summary>
		/// Generates the api information.
		/// </summary>
		/// <returns>The api information.</returns>
		public ApiInfo GetApiInfo()
		{
			ApiInfo apiInfo = new ApiInfo();

			// Content Gateway API
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			// Build times use the "G" format, the general date with long time pattern of the
			// current culture, so the text depends on culture settings.
			apiInfo.ApiBuildDateTime = AssemblyBuildTime.GetBuildTime().ToString("G");
			apiInfo.ApiVersion = version.ToString();
				
			// Middleware
			global::System.Version mwVersion = MiddlewareVersionInfo.GetAssembly().GetName().Version;
			apiInfo.MiddlewareBuildDateTime = BriroVio.Middleware.AssemblyBuildTime.GetBuildTime().ToString("G");
			apiInfo.MiddlewareVersion = mwVersion.ToString();

			return apiInfo;
		}

		/// <summary>
		/// Send message to router circuit
		/// </summary>
		/// <param name="heapMessage"></param>
		private void SendMessageToRouter(HeapMessage heapMessage)
		{
			// Every message sent this way goes to the circuit endpoint and port recorded at logon
			// and is posted through the router service endpoint.
			heapMessage.SetDestinationAddress(circuitEndPointId, circuitPortId);

			EndPoint ep = RalmeLio.Instance.GetEndPoint(routerServiceEndPointId);

			// If no endpoint is found for the stored router id, the message is dropped without an
			// error.
			if (ep != null)
			{
				ep.PostMessage(heapMessage);
			}
		}

        /// <summary>
        /// Static, so one value is made per process and shared by every client's logon request.
        /// </summary>
        private static Uuid uuid = new Uuid();
	}
}
