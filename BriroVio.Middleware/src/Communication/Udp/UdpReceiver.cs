/*
 * Receives datagrams of the "sbd" protocol that a router service reads from a UDP multicast group,
 * checks each header and hands the body records to a UdpInput in sequence-number order. Initialize
 * validates the settings, builds an RxDatagramQueue and a periodic hole timer, finds the group
 * address from a service lookup, and then makes three blocking router requests in order: create
 * the socket, join the group, start reading. Router data indications and timer ticks both arrive
 * through OnMessage, so all queue work runs on the path that delivers messages to this component.
 * When maxDatagramQueueSize is above zero, version 1 datagrams that arrive early are cached behind
 * holes, and missing ones are asked for again with a backoff timeout. A hole is given up after
 * holeFillTimeout. A Stats object counts every outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication.Udp
{
	/// <summary>
	/// Registered on the managed endpoint under the client port, so router replies, data
	/// indications and its own hole-timer messages are all routed back here.
	/// </summary>
	public class UdpReceiver : BriroVio.Middleware.System.IComponent
	{
		/// <summary>
		/// Tuning values for the receiver; timeouts are compared against Environment.TickCount
		/// differences, so they are in milliseconds.
		/// </summary>
		public class Settings
		{
			/// <summary>
			/// Passed to the router's UDP initialize request as the socket receive buffer size.
			/// </summary>
			public int socketRxBufferSize;
			public bool shouldIgnoreGaps;
			/// <summary>
			/// Zero turns off caching and retransmission requests; Validate rejects a non-zero
			/// value together with shouldIgnoreGaps.
			/// </summary>
			public int maxDatagramQueueSize;
			public int pooledRxBufferSize;
			/// <summary>
			/// Time a hole waits before its first retransmit request; Validate may add random
			/// jitter to it, and hole-fill times subtract it.
			/// </summary>
			public int initialRerequestTimeout;
			public int randomInitialRerequestTimeout;
			/// <summary>
			/// Base wait added for the second and later retransmit requests of one hole, scaled by
			/// backoffFactor from the third request on.
			/// </summary>
			public int nextRerequestTimeout;
			public double backoffFactor;
			/// <summary>
			/// Once a hole at the head of the queue is this old, it is dropped and counted as
			/// missed instead of being requested again.
			/// </summary>
			public int holeFillTimeout;
			/// <summary>
			/// Due time and period in milliseconds of the timer that posts UdpReceiverHoleTimer
			/// messages.
			/// </summary>
			public int holeTimerDuration;
			public int heartbeatAlarmDuration;

			public Settings()
			{
				socketRxBufferSize = 0;
				shouldIgnoreGaps = false;
				maxDatagramQueueSize = 0;
				pooledRxBufferSize = 1472;
				initialRerequestTimeout = 25; // 25ms
				randomInitialRerequestTimeout = 0;
				nextRerequestTimeout = 250; // 250ms
				backoffFactor = 2;
				holeFillTimeout = 2500; // 2.5s
				holeTimerDuration = 15;
				heartbeatAlarmDuration = 20;
			}

			/// <summary>
			/// Each key is the category text followed directly by the field name, so category "X"
			/// reads "XMaxDatagramQueueSize". A missing key leaves the string null and the default
			/// in place. A present but malformed value makes the Parse call throw.
			/// </summary>
			public void Read(IDictionary<string, string> properties, string category)
			{
				string value;
				properties.TryGetValue(category + "SocketRxBufferSize", out value);
				if (value != null)
				{
					socketRxBufferSize = Int32.Parse(value);
				}
				properties.TryGetValue(category + "ShouldIgnoreGaps", out value);
				if (value != null)
				{
					shouldIgnoreGaps = Boolean.Parse(value);
				}
				properties.TryGetValue(category + "MaxDatagramQueueSize", out value);
				if (value != null)
				{
					maxDatagramQueueSize = Int32.Parse(value);
				}
				properties.TryGetValue(category + "PooledRxBufferSize", out value);
				if (value != null)
				{
					pooledRxBufferSize = Int32.Parse(value);
				}
				properties.TryGetValue(category + "InitialRerequestTimeout", out value);
				if (value != null)
				{
					initialRerequestTimeout = Int32.Parse(value);
				}
				properties.TryGetValue(category + "RandomInitialRerequestTimeout", out value);
				if (value != null)
				{
					randomInitialRerequestTimeout = Int32.Parse(value);
				}
				properties.TryGetValue(category + "NextRerequestTimeout", out value);
				if (value != null)
				{
					nextRerequestTimeout = Int32.Parse(value);
				}
				properties.TryGetValue(category + "BackoffFactor", out value);
				if (value != null)
				{
					backoffFactor = Double.Parse(value);
				}
				properties.TryGetValue(category + "HoleFillTimeout", out value);
				if (value != null)
				{
					holeFillTimeout = Int32.Parse(value);
				}
				properties.TryGetValue(category + "HoleTimerDuration", out value);
				if (value != null)
				{
					holeTimerDuration = Int32.Parse(value);
				}
				properties.TryGetValue(category + "HeartbeatAlarmDuration", out value);
				if (value != null)
				{
					heartbeatAlarmDuration = Int32.Parse(value);
				}
			}

			/// <summary>
			/// Called by Initialize before the values are copied. The jitter step changes
			/// initialRerequestTimeout in place, so every call adds a new random amount. Example:
			/// 25 with randomInitialRerequestTimeout 10 gives 25 plus the truncated value of
			/// NextDouble()*10, that is 25 to 34.
			/// </summary>
			internal void Validate()
			{
				if (shouldIgnoreGaps && maxDatagramQueueSize != 0)
				{
					throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter, "shouldIgnoreGaps is true, but maxDatagramQueueSize is not 0.");
				}
				if (backoffFactor < 1.0)
				{
					throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter, "backoffFactor is less then 1");
				}

				if (randomInitialRerequestTimeout > 0)
				{
					Random randomNumberGenerator = new Random();
					int baseInitialRerequestTimeout = initialRerequestTimeout;
					initialRerequestTimeout += (int)(randomNumberGenerator.NextDouble() * randomInitialRerequestTimeout);
					LoggerHelper.TraceInformation(String.Format("Initial rerequest timeout randomized to {0} ({1} + random[0,{2}])", initialRerequestTimeout, baseInitialRerequestTimeout, randomInitialRerequestTimeout));
				}
			}
		}

		/// <summary>
		/// Counters kept as volatile fields so a reader on another thread sees recent values; the
		/// tick-count fields hold Environment.TickCount readings, not calendar times.
		/// </summary>
		public class Stats
		{
			[CLSCompliant(false)]
			public volatile int processingErrors;

			[CLSCompliant(false)]
			public volatile int rxDatagrams;

			[CLSCompliant(false)]
			public volatile int discontinuities;

			[CLSCompliant(false)]
			public volatile int missedDatagrams;

			[CLSCompliant(false)]
			public volatile int largestGap;

			[CLSCompliant(false)]
			public volatile int lastRxHeartbeatDateTime;

			[CLSCompliant(false)]
			public volatile int lastRxDateTime;

			[CLSCompliant(false)]
			public volatile int lastRxCriticalDateTime;

			[CLSCompliant(false)]
			public volatile byte lastVersion;

			// retransmission stats
			[CLSCompliant(false)]
			public volatile int numberOfRetransmitDatagramRequests;

			[CLSCompliant(false)]
			public volatile int numberOfFailedRetransmitRequests;

			[CLSCompliant(false)]
			public volatile int numberOfRetransmissionHoleFills;

			[CLSCompliant(false)]
			public volatile int numberOfOutOfRangeRetransmissionHoleFills;

			[CLSCompliant(false)]
			public volatile int numberOfUnsolicitedRetransmissionHoleFills;

			[CLSCompliant(false)]
			public volatile int numberOfOutOfRangeUnsolicitedRetransmissionHoleFills;

			[CLSCompliant(false)]
			public volatile int numberOfRegularHoleFills;

			[CLSCompliant(false)]
			public volatile int numberOfTimedOutHoles;

			[CLSCompliant(false)]
			public volatile int numberOfIgnoredCachedDatagrams;

			[CLSCompliant(false)]
			public volatile int numberOfIgnoredRetransmissions;

			[CLSCompliant(false)]
			public volatile int numberOfIgnoredRecentDatagrams;

			[CLSCompliant(false)]
			public volatile int numberOfFailedInserts;

			[CLSCompliant(false)]
			public volatile int numberOfResyncs;

			[CLSCompliant(false)]
			public volatile int initialRerequestTimeout;

			[CLSCompliant(false)]
			public volatile int lowestRetransmissionHoleFillTime;

			[CLSCompliant(false)]
			public volatile int highestRetransmissionHoleFillTime;

			[CLSCompliant(false)]
			public volatile int totalRetransmissionHoleFillTime;

			[CLSCompliant(false)]
			public volatile int lowestRegularHoleFillTime;

			[CLSCompliant(false)]
			public volatile int highestRegularHoleFillTime;

			[CLSCompliant(false)]
			public volatile int totalRegularHoleFillTime;

			// queue statistics
			[CLSCompliant(false)]
			public volatile int datagramQueueSize;

			[CLSCompliant(false)]
			public volatile int highestDatagramQueueSize;

			/// <summary>
			/// Zeroes the counters and timing totals but leaves the last-receive tick counts,
			/// lastVersion, initialRerequestTimeout and datagramQueueSize as they are.
			/// </summary>
			public void Reset()
			{
				rxDatagrams = 0;
				processingErrors = 0;
				discontinuities = 0;
				missedDatagrams = 0;
				largestGap = 0;
				numberOfRetransmitDatagramRequests = 0;
				numberOfFailedRetransmitRequests = 0;
				numberOfRetransmissionHoleFills = 0;
				numberOfOutOfRangeRetransmissionHoleFills = 0;
				numberOfUnsolicitedRetransmissionHoleFills = 0;
				numberOfOutOfRangeUnsolicitedRetransmissionHoleFills = 0;
				numberOfRegularHoleFills = 0;
				numberOfTimedOutHoles = 0;
				numberOfIgnoredCachedDatagrams = 0;
				numberOfIgnoredRetransmissions = 0;
				numberOfIgnoredRecentDatagrams = 0;
				numberOfFailedInserts = 0;
				numberOfResyncs = 0;
				lowestRetransmissionHoleFillTime = 0;
				highestRetransmissionHoleFillTime = 0;
				totalRetransmissionHoleFillTime = 0;
				lowestRegularHoleFillTime = 0;
				highestRegularHoleFillTime = 0;
				totalRegularHoleFillTime = 0;
				highestDatagramQueueSize = 0;
			}
		}

		/// <summary>
		/// Returns the live object that processing keeps updating, not a copy.
		/// </summary>
		public Stats UdpReceiverStats 
		{
			get
			{
				return stats;
			}
		}

		/// <summary>
		/// Validate must run before the settings are stored because it may randomize
		/// initialRerequestTimeout. Retransmission is on only for a queue size above zero.
		/// recentSequenceNumberDifferenceLimit is the version 1 gap from the queue size forward to
		/// 0, which InsertHole uses to tell stale datagrams from ones too far ahead. Any failed
		/// lookup or router request throws MiddlewareException.
		/// </summary>
		public void Initialize(Address clientAddress, UdpInput.Settings settings, TalraLin application, UdpInput input)
		{
			settings.udpReceiverSettings.Validate();
			this.settings = settings.udpReceiverSettings;

			datagramQueue = new RxDatagramQueue(this.settings.maxDatagramQueueSize);
			isRetransmissionEnabled = (this.settings.maxDatagramQueueSize > 0);
			recentSequenceNumberDifferenceLimit = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(this.settings.maxDatagramQueueSize, 0);
	
			this.clientAddress = clientAddress;
			this.application = application;
			this.input = input;
			// Datagrams and timer messages for the client address come to this receiver.
			application.ManagedEndPoint.SetComponent(this, clientAddress.PortId);
			interfaceAddress = settings.interfaceAddress;

			stats.Reset();

			rxBufferSize = settings.udpReceiverSettings.socketRxBufferSize;
			
			// The timer callback runs on a thread-pool thread, so it only posts one reused message
			// to this receiver's own address; the hole scan then runs in OnMessage along with data
			// processing.
			if (this.settings.maxDatagramQueueSize > 0)
			{
				HeapMessage timerMessage = new HeapMessage();
				timerMessage.MessageType = (int)MessageTypes.UdpReceiverHoleTimer;
				timerMessage.SetDestinationAddress(clientAddress.EndPointId, clientAddress.PortId);
				timer = 
					new global::System.Threading.Timer(
						new global::System.Threading.TimerCallback(
							delegate(object o)
							{
								application.ManagedEndPoint.EndPoint.PostMessage(timerMessage);
							}
						),
						"",
						this.settings.holeTimerDuration,
						this.settings.holeTimerDuration
					);
			}

			// Only the first service instance and its first access point URL are used; an empty
			// result list makes the indexer throw.
			IList<ServiceInstance> serviceInstances = new List<ServiceInstance>();
			IDictionary<string, object> searchProperties = new Dictionary<string, object>();
			searchProperties["file_location"] = application.Settings.ServiceLocationIniFile;
			StatusCode statusCode = ServiceApi.FindServices(0, settings.serviceId, searchProperties, serviceInstances);
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				throw new MiddlewareException(statusCode);
			}
			ServiceInstance serviceInstance = serviceInstances[0];

			GetMulticastInfo(serviceInstance.ServiceAccessPointList[0].Url);
		
			// Order matters: the socket must exist before the group is joined, and reading starts
			// last, so no data arrives before the socket is set up.
			CreateSocket();
			JoinMulticastGroup();
			StartRead();
		}
		
		/// <summary>
		/// Requires the "sbd" scheme and takes the group and port from the URL. The MTU defaults to
		/// 1500 and isNewProtocol to true. Of the parameters, only "mtu" and "newProt" are read and
		/// others are skipped. "newProt" accepts an empty value, "true" or "false" exactly; any
		/// other text is an InvalidFormat error.
		/// </summary>
		private void GetMulticastInfo(string urlString)
		{
			const string protocolName = "sbd";
			const string maximumTransmissionUnitSizeName = "mtu";
			const string isNewProtocolName = "newProt";

			Url url = new Url();
			url.Parse(urlString);
			
			if (url.Protocol != protocolName)
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
			}

			multicastGroup = url.Location;
			port = url.Port;
			maximumTransmissionUnitSize = 1500;
			isNewProtocol = true;
			foreach (string name in url.ParameterMap.Keys)
			{
				string valueString = url.ParameterMap[name];
				if (name == maximumTransmissionUnitSizeName)
				{
					try
					{
						maximumTransmissionUnitSize = int.Parse(valueString);
					}
					catch (FormatException)
					{
						throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
					}
				}
				else if (name == isNewProtocolName)
				{
					if (valueString == null || valueString.Length == 0)
					{
						isNewProtocol = true;
					}
					else
					{
						if (valueString == "false")
						{
							isNewProtocol = false;
						}
						else if (valueString == "true")
						{
							isNewProtocol = true;
						}
						else
						{
							throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The request carries the interface, port, buffer size and group; the source address is
		/// this receiver's client address. GetResponse with Int32.MaxValue blocks until the router
		/// replies, and a non-success status is rethrown as MiddlewareException.
		/// </summary>
		private void CreateSocket()
		{
			MessageBuilder messageBuilder = new MessageBuilder();

			RouterRequestUdpInitialize.Serialize(
				messageBuilder,
				interfaceAddress,
				port,
				rxBufferSize,
				0,
				-1,
				multicastGroup,
				0);
			
			SyncRequestId syncRequestId = new SyncRequestId();
			syncRequestId.Application = application;
			HeapMessage messageRequest = new HeapMessage(messageBuilder.Message, messageBuilder.Length);
			messageRequest.SetSourceAddress(clientAddress.EndPointId, clientAddress.PortId);
			messageRequest.MessageType = (int)MessageTypes.RouterRequestUdpInitialize;
			messageRequest.RequestId = syncRequestId.RequestId;
			messageRequest.RequestId.Attributes = 0;
			application.RouterService.EndPoint.PostMessage(messageRequest);
			HeapMessage messageResponse = syncRequestId.GetResponse(Int32.MaxValue);
			StatusCode statusCode = messageResponse.StatusCode;
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				throw new MiddlewareException(statusCode);
			}
		}
		
		/// <summary>
		/// Same blocking request-and-reply pattern as CreateSocket, with no payload; the router
		/// acts on the socket it tied to this client address.
		/// </summary>
		private void JoinMulticastGroup()
		{
			SyncRequestId syncRequestId = new SyncRequestId();
			syncRequestId.Application = application;
			HeapMessage messageRequest = new HeapMessage();
			messageRequest.SetSourceAddress(clientAddress.EndPointId, clientAddress.PortId);
			messageRequest.MessageType = (int)MessageTypes.RouterRequestUdpJoinMulticastGroup;
			messageRequest.RequestId = syncRequestId.RequestId;
			messageRequest.RequestId.Attributes = 0;
			application.RouterService.EndPoint.PostMessage(messageRequest);
			HeapMessage messageResponse = syncRequestId.GetResponse(Int32.MaxValue);
			StatusCode statusCode = messageResponse.StatusCode;
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				throw new MiddlewareException(statusCode);
			}
		}
		
		/// <summary>
		/// Last of the three setup requests; after it succeeds, RouterIndicationUdpData messages
		/// can start arriving at OnMessage.
		/// </summary>
		private void StartRead()
		{
			SyncRequestId syncRequestId = new SyncRequestId();
			syncRequestId.Application = application;
			HeapMessage messageRequest = new HeapMessage();
			messageRequest.SetSourceAddress(clientAddress.EndPointId, clientAddress.PortId);
			messageRequest.MessageType = (int)MessageTypes.RouterRequestUdpStartRead;
			messageRequest.RequestId = syncRequestId.RequestId;
			messageRequest.RequestId.Attributes = 0;
			application.RouterService.EndPoint.PostMessage(messageRequest);
			HeapMessage messageResponse = syncRequestId.GetResponse(Int32.MaxValue);
			StatusCode statusCode = messageResponse.StatusCode;
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				throw new MiddlewareException(statusCode);
			}
		}

		/// <summary>
		/// This component sends no requests that expect replies here, so responses and requests are
		/// accepted without action.
		/// </summary>
		public StatusCode OnResponse(HeapMessage message)
		{
			return StatusCode.StatusCodeSuccess;
		}

		public StatusCode OnRequest(HeapMessage message)
		{
			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Only hole-timer ticks and UDP data indications are handled; every message returns
		/// success, so processing errors show up only in the Stats counters.
		/// </summary>
		public StatusCode OnMessage(HeapMessage heapMessage)
		{
			switch (heapMessage.MessageType)
			{
				case (int)MessageTypes.UdpReceiverHoleTimer :
					ProcessHoleTimer();
					break;
				case (int)MessageTypes.RouterIndicationUdpData :
					OnData(heapMessage);
					break;
				default :
					// Ignore any other message types.
					break;
			}

			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// An empty queue has no holes, so the scan starts at the head only when something is
		/// queued.
		/// </summary>
		private void ProcessHoleTimer()
		{
			if (!datagramQueue.IsEmpty)
			{
				CheckDatagramQueue(Environment.TickCount, datagramQueue.HeadSequenceNumber);
			}
		}

		/// <summary>
		/// The input is told a datagram started and ended around processing, even when the datagram
		/// is ignored or fails.
		/// </summary>
		private void OnData(HeapMessage heapMessage)
		{
			input.OnDatagramReceived();

			ProcessDatagram(heapMessage);

			input.OnEndOfPacket();
		}

		/// <summary>
		/// Process received datagram from router service.
		/// </summary>
		/// <param name="heapMessage">Message to process.</param>
		/// <returns>Status code indicating success, ignored datagram or error.</returns>
		private StatusCode ProcessDatagram(HeapMessage heapMessage)
		{
			// Every datagram is counted in rxDatagrams, whatever its status.
			StatusCode statusCode = ProcessDatagramInternal(heapMessage);
			CountProcessingStatus(statusCode);
			stats.rxDatagrams++;
			return statusCode;
		}

		/// <summary>
		/// Ignored datagrams, such as stale retransmissions, do not count as processing errors;
		/// every other non-success status does.
		/// </summary>
		private void CountProcessingStatus(StatusCode statusCode) {
			switch (statusCode) {
				case StatusCode.StatusCodeSuccess :
				case StatusCode.StatusCodeIgnored :
					break;
				default :
					stats.processingErrors++;
					break;
			}
		}

		/// <summary>
		/// Scratch header values filled by ProcessHeader. Live datagrams and cached ones each use
		/// their own instance, because handling the live datagram can process cached ones and must
		/// not overwrite its own fields.
		/// </summary>
		private class HeaderFields
		{
			public byte version;
			public int sequenceNumber;
			public int nextSequenceNumber;
			public bool hasCriticalData;
			public bool isInitialDatagram;
			public bool isMpuPaddedFormat;
			public bool isRetransmission;
		}

		# region "Internal Methods"
		/// <summary>
		/// Flow: parse the header, reset the queue when needed, decide whether this datagram is the
		/// expected head, deliver its body, advance or pop the head, then scan the queue. The
		/// length is capped at the MTU, so a 2000-byte message with an MTU of 1500 is parsed only
		/// over its first 1500 bytes.
		/// </summary>
		private StatusCode ProcessDatagramInternal(HeapMessage heapMessage)
		{
			int currentTickCount = Environment.TickCount;
			
			IoHeapMessage ioHeapMessage = (IoHeapMessage)heapMessage;
			lastIPEndPoint = ioHeapMessage.IpEndPoint;
			byte[] message = heapMessage.Message;
			int length = Math.Min(heapMessage.Length, maximumTransmissionUnitSize);
			messageValidator.Initialize(message, length);
			try
			{
				ProcessHeader(messageValidator, headerFields);
			}
			catch (MiddlewareException middlewareException)
			{
				return middlewareException.StatusCode;
			}
			
			// The queue is restarted at this datagram when the sender flags it as initial, when
			// nothing has been accepted yet, or when the format version differs from the last one.
			// A retransmission in any of these cases is returned as Ignored and leaves
			// hasReceivedDatagram unchanged.
			if (headerFields.isInitialDatagram || !hasReceivedDatagram || stats.lastVersion != headerFields.version)
			{
				// Ignore retransmission datagrams, or this receiver is not a late joiner or the datagram format version is changed.
				StatusCode statusCode = ProcessInitialDatagram(headerFields);
				if (statusCode != StatusCode.StatusCodeSuccess)
				{
					return statusCode;
				}
				hasReceivedDatagram = true;
			}
			
			stats.lastVersion = headerFields.version;
			
			// In-order datagrams are processed at once. Otherwise the out-of-sequence path may
			// move the head (ignored gaps, version 0, resync), so the test is repeated afterwards.
			bool usedDatagram = datagramQueue.HeadSequenceNumber == headerFields.sequenceNumber;
			bool causedRetransmitRequests = false;
			bool hasProcessedDatagram = false;
			int inclusiveEndSequenceNumber = headerFields.sequenceNumber;
			if (!usedDatagram)
			{
				if (ProcessOutOfSequenceDatagram(messageValidator, headerFields, currentTickCount))
				{
					causedRetransmitRequests = true;
				}
				usedDatagram = datagramQueue.HeadSequenceNumber == headerFields.sequenceNumber;
			}
			
			if (usedDatagram)
			{
				// A datagram with nothing after its header still advances the sequence; it only
				// skips body processing.
				bool hasBody = !messageValidator.IsEndOfMessage();
				if (hasBody)
				{
					try
					{
						ProcessBody(messageValidator, headerFields);
					}
					catch (MiddlewareException middlewareException)
					{
						return middlewareException.StatusCode;
					}
				}
				// With an empty queue there is no slot to pop, so the head simply moves to the
				// next number. Otherwise the head slot is the hole this datagram fills: it is
				// counted, popped, and the scan starts after it.
				if (datagramQueue.IsEmpty)
				{
					datagramQueue.HeadSequenceNumber = headerFields.nextSequenceNumber;
				}
				else
				{
					RxDatagramQueue.DatagramInfoType datagramInfo = datagramQueue.GetDatagram(headerFields.sequenceNumber);
					CountHoleFill(datagramInfo, headerFields, currentTickCount, hasBody);
					datagramQueue.PopFront();
					hasProcessedDatagram = true;
					inclusiveEndSequenceNumber = headerFields.nextSequenceNumber;
				}
			}
			
			// Don't re-request until a timeout has expired, or when the initial re-request timeout is turned off.
			if (hasProcessedDatagram || (causedRetransmitRequests && settings.initialRerequestTimeout == 0))
			{
				CheckDatagramQueue(currentTickCount, inclusiveEndSequenceNumber);
			}

			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// The version is read from the first byte with the version 0 field definition for both
		/// formats; other versions are rejected with InvalidVersion.
		/// </summary>
		private void ProcessHeader(MessageValidator messageValidator, HeaderFields headerFields)
		{
			byte headerByte = messageValidator.ValidateByteCopy();
			headerFields.version = SbdProtocolDefinitions.SbdV0.Start.version.GetShifted(headerByte);
			switch (headerFields.version)
			{
				case 0:
					ProcessV0Header(headerByte, messageValidator, headerFields);
					break;
				case 1:
					ProcessV1Header(headerByte, messageValidator, headerFields);
					break;
				default:
					throw new MiddlewareException(StatusCode.StatusCodeInvalidVersion);
			}
		}

		/// <summary>
		/// Version 1 carries a 3-byte little-endian sequence number and its flags in the first
		/// byte. The critical-data flag is stored inverted, so a zero bit means critical. In padded
		/// format the padding bytes after the header are skipped.
		/// </summary>
		private void ProcessV1Header(byte headerByte, MessageValidator messageValidator, HeaderFields headerFields)
		{
			headerFields.sequenceNumber = (int)messageValidator.ValidateUnsignedBinaryIntegral(3, Endian.EndianLittle);
			headerFields.nextSequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(headerFields.sequenceNumber);
			headerFields.hasCriticalData = (0 == SbdProtocolDefinitions.SbdV1.Start.noCriticalData.GetUnshifted(headerByte));
			headerFields.isInitialDatagram = (0 != SbdProtocolDefinitions.SbdV1.Start.initialDatagram.GetUnshifted(headerByte));
			headerFields.isMpuPaddedFormat = (0 != SbdProtocolDefinitions.SbdV1.Start.mpuPaddedFormat.GetUnshifted(headerByte));
			headerFields.isRetransmission = (0 != SbdProtocolDefinitions.SbdV1.Start.retransmission.GetUnshifted(headerByte));
			if (headerFields.isMpuPaddedFormat)
			{
				messageValidator.ValidateBytes(SbdProtocolDefinitions.SbdV1.MpuPaddingLength);
			}
		}

		/// <summary>
		/// Version 0 uses a 2-byte sequence number; sequence 0 marks the initial datagram, and this
		/// format has no retransmission flag.
		/// </summary>
		private void ProcessV0Header(byte headerByte, MessageValidator messageValidator, HeaderFields headerFields)
		{
			headerFields.sequenceNumber = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
			headerFields.nextSequenceNumber = SbdProtocolDefinitions.SbdV0.GetNextSequenceNumber(headerFields.sequenceNumber);
			headerFields.hasCriticalData = (0 == SbdProtocolDefinitions.SbdV0.Start.noCriticalData.GetUnshifted(headerByte));
			headerFields.isInitialDatagram = (0 == headerFields.sequenceNumber);
			headerFields.isMpuPaddedFormat = (0 != SbdProtocolDefinitions.SbdV0.Start.mpuPaddedFormat.GetUnshifted(headerByte));
			if (headerFields.isMpuPaddedFormat)
			{
				messageValidator.ValidateBytes(SbdProtocolDefinitions.SbdV0.MpuPaddingLength);
			}
			headerFields.isRetransmission = false;
		}

		/// <summary>
		/// Initial datagrams that are retransmissions are not used to reset the queue.
		/// </summary>
		private StatusCode ProcessInitialDatagram(HeaderFields headerFields)
		{
			if (headerFields.isRetransmission)
			{
				return StatusCode.StatusCodeIgnored;
			}
			datagramQueue.Clear(headerFields.sequenceNumber);
			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Processes a datagram that has a sequence number != datagramQueue.HeadSequenceNumber.
		/// </summary>
		/// <param name="messageValidator">Along with headerFields defines the datagram.</param>
		/// <param name="headerFields">Along with messageValidator defines the datagram.</param>
		/// <param name="currentTickCount">Current time.</param>
		/// <returns>True if any retransmit requests were made.</returns>
		private bool ProcessOutOfSequenceDatagram(MessageValidator messageValidator, HeaderFields headerFields, int currentTickCount)
		{
			if (datagramQueue.IsInRange(headerFields.sequenceNumber))
			{
				// The rest of this method assumes that the sequenceNumber is NOT within the datagramQueue range.
				CacheDatagram(messageValidator, headerFields, currentTickCount);
				return false;
			}

			if (headerFields.isRetransmission)
			{
				stats.numberOfIgnoredRetransmissions++;
				return false;
			}
						
			if (settings.shouldIgnoreGaps)
			{
				datagramQueue.HeadSequenceNumber = headerFields.sequenceNumber;
				return false;
			}

			int sequenceNumberGap;
			bool causedRetransmitRequests = false;
			switch (headerFields.version)
			{
				case 0:
					sequenceNumberGap = SbdProtocolDefinitions.SbdV0.GetSequenceNumberGap(datagramQueue.HeadSequenceNumber, headerFields.sequenceNumber);
                    LoggerHelper.TraceInformation("Expected sequence number " + datagramQueue.HeadSequenceNumber + ", but received " + headerFields.sequenceNumber + ", gap " + sequenceNumberGap);
					datagramQueue.HeadSequenceNumber = headerFields.sequenceNumber;
					stats.missedDatagrams += sequenceNumberGap;
					stats.discontinuities += 1;
					if (sequenceNumberGap > stats.largestGap)
					{
						stats.largestGap = sequenceNumberGap;
					}
					break;

				case 1:
					sequenceNumberGap = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(datagramQueue.HeadSequenceNumber, headerFields.sequenceNumber);
					if (isRetransmissionEnabled && settings.maxDatagramQueueSize > 0)
					{
						causedRetransmitRequests = InsertHole(messageValidator, headerFields, sequenceNumberGap, currentTickCount);
					}
					else
					{
						datagramQueue.HeadSequenceNumber = headerFields.sequenceNumber;
						stats.missedDatagrams += sequenceNumberGap;
						stats.discontinuities += 1;
						if (sequenceNumberGap > stats.largestGap)
						{
							stats.largestGap = sequenceNumberGap;
						}
					}
					break;

				default:
					// ProcessHeader should have rejected messages with other versions.
					sequenceNumberGap = 0;
					break;
			}

			return causedRetransmitRequests;
		}

		/// <summary>
		/// Three cases by gap size. A gap below maxDatagramQueueSize stores the datagram and opens
		/// holes. A gap at or above recentSequenceNumberDifferenceLimit is treated as an old
		/// datagram and dropped. Anything between is too far ahead, so the queue is flushed and
		/// resynced to the new number. Example with size 100: a gap of 40 inserts, and a gap of 150
		/// below the limit resyncs.
		/// </summary>
		private bool InsertHole(MessageValidator messageValidator, HeaderFields headerFields, int sequenceNumberGap, int currentTickCount)
		{
			bool causedRetransmitRequests = false;
			if (sequenceNumberGap < settings.maxDatagramQueueSize)
			{
				int originalQueueSize = datagramQueue.Size;
				if (datagramQueue.InsertCopy(currentTickCount, headerFields.sequenceNumber, messageValidator.Message, messageValidator.Length))
				{
					causedRetransmitRequests = true;
					// Growth above 1 means holes were opened in front of the stored datagram,
					// which counts as one discontinuity; the growth itself is compared with
					// largestGap.
					int queueSizeGrowth = datagramQueue.Size - originalQueueSize;
					if (queueSizeGrowth > stats.largestGap)
					{
						stats.largestGap = queueSizeGrowth;
					}
					if (queueSizeGrowth > 1)
					{
						stats.discontinuities++;
					}
				}
				else
				{
					LoggerHelper.TraceInformation(String.Format("Received sequence number {0}, expected {1}; failed to insert gap of {2} into queue. Processing any cached datagrams and clearing cache", headerFields.sequenceNumber, datagramQueue.HeadSequenceNumber, sequenceNumberGap));
					// On a failed insert the cached datagrams are delivered and the queue is
					// emptied; the head is not moved to the received number here.
					ClearDatagramQueue();
					stats.numberOfFailedInserts++;
				}
			}
			else if (sequenceNumberGap >= recentSequenceNumberDifferenceLimit)
			{
				// Input is old data received on another input.
				// Ignore it, but process no matter how old, to handle wrapping.
				LoggerHelper.TraceInformation(String.Format("Received sequence number {0}, expected {1}; ignoring as less old than maximum queue size {2}", headerFields.sequenceNumber, datagramQueue.HeadSequenceNumber, settings.maxDatagramQueueSize));
				stats.numberOfIgnoredRecentDatagrams++;
			}
			else
			{
				// Data that's too new implies the server restarted.
				LoggerHelper.TraceInformation(
					String.Format(
						"Received sequence number {0}, expected {1}; difference {2} too large for maximum queue size {3}. Processing any cached datagrams, clearing cache and syncing to {4}",
						headerFields.sequenceNumber,
						datagramQueue.HeadSequenceNumber,
						sequenceNumberGap,
						settings.maxDatagramQueueSize,
						headerFields.sequenceNumber));
				// The flush runs first, so missedDatagrams is counted from the head left after
				// ClearDatagramQueue to the received number, and the head then jumps to it.
				ClearDatagramQueue();
				stats.numberOfResyncs++;
				stats.missedDatagrams += SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(datagramQueue.HeadSequenceNumber, headerFields.sequenceNumber);
				stats.discontinuities++;
				datagramQueue.HeadSequenceNumber = headerFields.sequenceNumber;
			}
			return causedRetransmitRequests;
		}

		/// <summary>
		/// Walks every slot from the head while in range: each hole counts as one missed datagram
		/// and each cached datagram is processed in order. The slots are not popped one by one;
		/// ClearHoleList then empties the whole queue at once.
		/// </summary>
		private void ClearDatagramQueue()
		{
			// Start from the head of the queue because it can only process the head datagram.
			for (int sequenceNumber = datagramQueue.HeadSequenceNumber;
				datagramQueue.IsInRange(sequenceNumber);
				sequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(sequenceNumber)) {
				RxDatagramQueue.DatagramInfoType datagramInfo = datagramQueue.GetDatagram(sequenceNumber);
				if (null == datagramInfo.Data) {
					stats.missedDatagrams++;
				}
				else {
					CountProcessingStatus(ProcessCachedDatagram(datagramInfo.Data, datagramInfo.Length));
				}
			}
			ClearHoleList();
		}

		/// <summary>
		/// Process data from datagram stored in RxDatagramQueue.
		/// </summary>
		/// <param name="data">Datagram data</param>
		/// <param name="length">Length of data in bytes.</param>
		private StatusCode ProcessCachedDatagram(byte[] data, int length)
		{
			try
			{
				cachedMessageValidator.Initialize(data, length);
				ProcessHeader(cachedMessageValidator, cachedHeaderFields);
				ProcessBody(cachedMessageValidator, cachedHeaderFields);
			}
			catch (MiddlewareException middlewareException)
			{
				return middlewareException.StatusCode;
			}
			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Clears the queue so that it restarts just past its last slot, the head advanced by the
		/// queue size; an empty queue keeps its head unchanged.
		/// </summary>
		private void ClearHoleList()
		{
			if (datagramQueue.IsEmpty)
			{
				return;
			}
			int incrementedSequenceNumber = SbdProtocolDefinitions.SbdV1.GetIncrementedSequenceNumber(datagramQueue.HeadSequenceNumber, datagramQueue.Size);
			datagramQueue.Clear(incrementedSequenceNumber);
		}

		/// <summary>
		/// The datagram is stored in its hole and counted as a fill, but its body is delivered only
		/// later, when CheckDatagramQueue reaches it at the head. A slot that already holds data
		/// makes this a duplicate, and it is discarded.
		/// </summary>
		private void CacheDatagram(MessageValidator messageValidator, HeaderFields headerFields, int currentTickCount)
		{
			RxDatagramQueue.DatagramInfoType datagramInfo = datagramQueue.GetDatagram(headerFields.sequenceNumber);
			if (null == datagramInfo.Data)
			{
				if (datagramInfo.Copy(messageValidator.Message, messageValidator.Length))
				{
					CountHoleFill(datagramInfo, headerFields, currentTickCount, !messageValidator.IsEndOfMessage());
				}
				else
				{
					LoggerHelper.TraceInformation(String.Format("Failed to store datagram sequence number {0}. Processing any cached datagrams, clearing cache.", headerFields.sequenceNumber));
					ClearDatagramQueue();
					stats.numberOfFailedInserts++;
				}
			}
			else
			{
				stats.numberOfIgnoredCachedDatagrams++;
			}
		}

		/// <summary>
		/// Processes message body.
		/// </summary>
		/// <param name="messageValidator">Message validator positioned after datagram header.</param>
		private void ProcessBody(MessageValidator messageValidator, HeaderFields headerFields)
		{
			hasCriticalData = headerFields.hasCriticalData;
			bool isDataProcessed = false;
			while (!messageValidator.IsEndOfMessage())
			{
				int thisLength = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
				int thisOffset = messageValidator.Offset;

				if (thisLength != 0)
				{
					// In padded format each record plus its 2-byte length is rounded up to a
					// multiple of 8 bytes. Example: length 5 gives (2+5+7) & 0xFFF8 = 8, minus 2
					// is 6 bytes to skip; length 7 gives 16 - 2 = 14.
					int nextOffset = (headerFields.isMpuPaddedFormat ? ((2 + thisLength +7 & 0xFFF8) - 2) : thisLength);
					byte[] buffer = messageValidator.Message;
					messageValidator.ValidateBytes(nextOffset);
					isDataProcessed = true;
					OnReceive(buffer,thisOffset,thisLength);
				}
				else
				{
					stats.lastRxHeartbeatDateTime = Environment.TickCount ;

					OnHeartbeat();
				}
			}
			if (isDataProcessed)
			{
				stats.lastRxDateTime = Environment.TickCount ;
				if (headerFields.hasCriticalData)
				{
					stats.lastRxCriticalDateTime = stats.lastRxDateTime;
				}
			}
		}

		/// <summary>
		/// A slot's Count is the number of retransmit requests made for it, so a non-zero Count
		/// marks a requested retransmission and zero an unsolicited one. A retransmission without a
		/// body fills the hole with no data and counts as missed. Regular datagrams that fill a
		/// hole count their full wait time.
		/// </summary>
		private void CountHoleFill(RxDatagramQueue.DatagramInfoType datagramInfo, HeaderFields headerFields, int currentTickCount, bool hasBody)
		{
			int holeFillTime;
			if (headerFields.isRetransmission)
			{
				if (datagramInfo.Count != 0)
				{
					if (hasBody)
					{
						stats.numberOfRetransmissionHoleFills++;
					}
					else
					{
						stats.numberOfOutOfRangeRetransmissionHoleFills++;
						stats.missedDatagrams++;
					}
					// It takes some time for the initial retransmit request to arrive, so don't count this time in
					// the hole fill time.
					holeFillTime = currentTickCount - datagramInfo.TickCount;
					if (holeFillTime >= settings.initialRerequestTimeout)
					{
						holeFillTime -= settings.initialRerequestTimeout;
					}
					else
					{
						holeFillTime = 0;
					}
					if (holeFillTime > stats.highestRetransmissionHoleFillTime)
					{
						stats.highestRetransmissionHoleFillTime = holeFillTime;
					}
					if (holeFillTime < stats.lowestRetransmissionHoleFillTime)
					{
						stats.lowestRetransmissionHoleFillTime = holeFillTime;
					}
					stats.totalRetransmissionHoleFillTime += holeFillTime;
				}
				else
				{
					if (hasBody)
					{
						stats.numberOfUnsolicitedRetransmissionHoleFills++;
					}
					else
					{
						stats.numberOfOutOfRangeUnsolicitedRetransmissionHoleFills++;
						stats.missedDatagrams++;
					}
				}
			}
			else
			{
				stats.numberOfRegularHoleFills++;
				holeFillTime = currentTickCount - datagramInfo.TickCount;
				if (holeFillTime > stats.highestRegularHoleFillTime)
				{
					stats.highestRegularHoleFillTime = holeFillTime;
				}
				if (holeFillTime < stats.lowestRegularHoleFillTime)
				{
					stats.lowestRegularHoleFillTime = holeFillTime;
				}
				stats.totalRegularHoleFillTime += holeFillTime;
			}
		}

		/// <summary>
		/// Scans from startSequenceNumber while in range. Cached datagrams at the head are
		/// delivered and popped, so a run of filled slots drains in order. Holes that are due are
		/// requested in ranges of consecutive numbers, and the ranges go out as one retransmit
		/// request. Holes past holeFillTimeout are dropped only at the head; elsewhere they are
		/// skipped.
		/// </summary>
		private void CheckDatagramQueue(int currentTickCount, int startSequenceNumber)
		{
			sequenceNumberRangeList.Clear();
            SbdRetransmitRequest.SequenceNumberRange sequenceNumberRange = new SbdRetransmitRequest.SequenceNumberRange();
			bool startedSequenceNumberRange = false;
			bool shouldExit = false;
			
			// Do not re-request past the initial rerequest timeout of the first sequence number at the head of the queue with a hole.
			long timeout = settings.initialRerequestTimeout;
            Int64 lastIncrement = 0;
			
			for (int sequenceNumber = startSequenceNumber;
				!shouldExit && datagramQueue.IsInRange(sequenceNumber);
				sequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(sequenceNumber))
			{
				RxDatagramQueue.DatagramInfoType datagramInfo = datagramQueue.GetDatagram(sequenceNumber);
					
				if (datagramInfo.Data != null)
				{
					if (sequenceNumber == datagramQueue.HeadSequenceNumber)
					{
						CountProcessingStatus(ProcessCachedDatagram(datagramInfo.Data, datagramInfo.Length));
						datagramQueue.PopFront();
					}
					else if (startedSequenceNumberRange)
					{
						sequenceNumberRangeList.Add(new SbdRetransmitRequest.SequenceNumberRange(sequenceNumberRange));
						startedSequenceNumberRange = false;
					}
				}
				else
				{ // Hole in queue.
					// The int subtraction keeps the elapsed time right when Environment.TickCount
					// wraps around, for waits shorter than the int range.
					long holeTime = currentTickCount - datagramInfo.TickCount;
					
					if (holeTime >= settings.holeFillTimeout)
					{
						if (sequenceNumber == datagramQueue.HeadSequenceNumber)
						{
							datagramQueue.PopFront();
							stats.missedDatagrams++;
							stats.numberOfTimedOutHoles++;
						}
					}
					else
					{
						// The timeout depends only on the slot's request count, so it is
						// recomputed only when that count differs from the previous hole's.
						// Example with 25, 250 and factor 2: count 0 waits 25, count 1 waits 275,
						// count 2 waits 25 + 1000 - 250 = 775, and count 3 waits 1775.
						if (lastIncrement != datagramInfo.Count)
						{
							/*
							  if you have just requested retransmit at this increment
							  then you have done so due to: the initial timeout
							  if it's not zero then they are within the timeout to next timeout
							*/
							
							timeout = settings.initialRerequestTimeout; 

							switch (datagramInfo.Count)
							{
							case 1:
							    timeout += settings.nextRerequestTimeout;
							    break;
							case 0:
							    break;
							default:
							    double pow = global::System.Math.Pow(settings.backoffFactor, datagramInfo.Count);
							    double delta2 = settings.nextRerequestTimeout * pow;
							    timeout += (Int64)delta2; 
							    timeout -= settings.nextRerequestTimeout;
							    break;
							}
							
							lastIncrement = datagramInfo.Count; 
						}  
						// A hole that is not yet due does not close an open range, so a later due
						// hole extends the range across it.
						if (holeTime >= timeout)
						{
							if (!startedSequenceNumberRange)
							{
								sequenceNumberRange.first = (uint)sequenceNumber;
								startedSequenceNumberRange = true;
							}
							sequenceNumberRange.second = (uint)sequenceNumber;
							datagramInfo.IncrementCount();
							stats.numberOfRetransmitDatagramRequests++;
						}
						else
						{
							// The scan stops at the first never-requested hole that is not yet
							// due; holes it has already requested are passed over.
							if (datagramInfo.Count == 0)
							{
								shouldExit = true;
							}
						}
					}
				}				
			} // end loop SbdV1.GetNextSequenceNumber(sequenceNumber)
			
			if (startedSequenceNumberRange)
			{
				sequenceNumberRangeList.Add(new SbdRetransmitRequest.SequenceNumberRange(sequenceNumberRange));
			}

			if (sequenceNumberRangeList.Count > 0)
			{
				StatusCode statusCode = PostRetransmitRequest(sequenceNumberRangeList);
				if (statusCode != StatusCode.StatusCodeSuccess)
				{
					stats.numberOfFailedRetransmitRequests++;
				}
			} 
		}

		/// <summary>
		/// The request is built in a reused builder and sent through the router's UDP send to the
		/// endpoint of the last received datagram. Success means only that it was posted; a
		/// serialization failure returns its status, which the caller counts.
		/// </summary>
		private StatusCode PostRetransmitRequest(IList<SbdRetransmitRequest.SequenceNumberRange> sequenceNumberRangeList)
		{
			retransmitMessageBuilder.Reset();
			try
			{
				SbdRetransmitRequest.Serialize(retransmitMessageBuilder, sequenceNumberRangeList);
			}
			catch (MiddlewareException middlewareException)
			{
				return middlewareException.StatusCode;
			}
			
			HeapMessage heapMessage = new IoHeapMessage(retransmitMessageBuilder.Message, retransmitMessageBuilder.Length, lastIPEndPoint );
			heapMessage.MessageType = (int)MessageTypes.RouterRequestUdpSend;
			heapMessage.SetDestinationAddress(clientAddress.EndPointId, clientAddress.PortId);
			application.RouterService.EndPoint.PostMessage(heapMessage);
			
			return StatusCode.StatusCodeSuccess;
		}

		private void OnReceive(byte[] bytes, int bytesOffset, int thisLength)
		{
			input.OnMessage(bytes, bytesOffset, thisLength);
		}

		private void OnHeartbeat()
		{
		}
		#endregion

		/// <summary>
		/// Stops the hole timer; a second call does nothing because the field is cleared.
		/// </summary>
		public void Terminate ()
		{	
			if(timer!=null)
			{
				timer.Dispose();
				timer = null;
			}
		}

		private Stats stats = new Stats();

		/// <summary>
		/// Reused for every live datagram, so only one datagram may be in processing at a time.
		/// </summary>
		private MessageValidator messageValidator = new MessageValidator();
		private HeaderFields headerFields = new HeaderFields();
		/// <summary>
		/// Kept separate from the live pair so cached datagrams processed mid-datagram leave the
		/// live header and read position untouched.
		/// </summary>
		private MessageValidator cachedMessageValidator = new MessageValidator();
		private HeaderFields cachedHeaderFields = new HeaderFields();
		/// <summary>
		/// Reused range list that CheckDatagramQueue clears at the start of each scan.
		/// </summary>
		private IList<SbdRetransmitRequest.SequenceNumberRange> sequenceNumberRangeList = new List<SbdRetransmitRequest.SequenceNumberRange>();
		private MessageBuilder retransmitMessageBuilder = new MessageBuilder();

		private Address clientAddress;
		private TalraLin application;
		private string multicastGroup;
		private int port;
		private int rxBufferSize;
		private int maximumTransmissionUnitSize;
		private bool isNewProtocol;
		private string interfaceAddress;
		private UdpInput input;
		/// <summary>
		/// False until the first datagram is accepted; while false, every datagram restarts the
		/// queue.
		/// </summary>
		private bool hasReceivedDatagram;
		private bool isRetransmissionEnabled;
		private RxDatagramQueue datagramQueue;
		private int recentSequenceNumberDifferenceLimit;
		private bool hasCriticalData;
		private Settings settings;
		/// <summary>
		/// Source endpoint of the most recent datagram; retransmit requests are sent there.
		/// </summary>
		private IPEndPoint lastIPEndPoint;
		private global::System.Threading.Timer timer;
		
	}

}
