/*
 * Batches outgoing application messages into UDP datagrams, sends them through the router service,
 * and keeps a window of sent datagrams so that receivers can ask for retransmission. In threaded
 * mode, writes, flushes, timer ticks and back-channel messages are posted to blockingEndPoint and
 * drained by Blocker.Run on a dedicated thread. In no-thread mode, Blocker methods run directly on
 * the caller's thread or on the application end point. Blocker owns the datagram being built: it
 * appends length-prefixed messages and flushes when the byte threshold or the flush timeout is
 * reached, then stores a copy in DatagramQueue and advances the sequence number. Retransmit
 * requests are answered from DatagramQueue or with header-only placeholders kept in
 * nakDatagramMap, sent at once or queued in RetransmissionQueue behind the rate throttler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.Middleware.Application;

namespace BriroVio.Middleware.Communication.Udp
{
  /// <summary>
  /// Implements IComponent so the application's managed end point delivers back-channel, UDP data
  /// and alarm messages to OnMessage; the constructor registers this instance as that component
  /// before anything else.
  /// </summary>
  public class UdpTransmitter : IComponent
  {
    #region Properties

    /// <summary>
    /// Milliseconds from Environment.TickCount, widened to long; every flush timeout and
    /// retransmission timeout in this class is a difference of two of these readings.
    /// </summary>
    private long TickCount
    {
      get { return Environment.TickCount; }
    }

    #endregion

    #region Class variable members

    /// <summary>
    /// Counters updated by Blocker as datagrams are sent, dropped or retransmitted; the reset timer
    /// clears them, so they cover one reset period at a time.
    /// </summary>
    public class Stats
    {
      public int numberOfTransmittedDatagrams;
      public int numberOfRetransmitDatagramRequests;
      public int numberOfRetransmittedDatagrams;
      public int numberOfIgnoredRecentRetransmitRequests;
      public int numberOfOutOfRangeRetransmitRequests;
      public int numberOfIgnoredQueuedRetransmitRequests;
      public int numberOfQueuedRetransmittedDatagrams;
      public int highestNumberOfQueuedRetransmittedDatagrams;
      public int numberOfLargeMessages;
      public int numberOfSerializationFailures;
      public int numberOfTransmitFailures;

      public void Reset()
      {
        numberOfTransmittedDatagrams = 0;

        numberOfRetransmitDatagramRequests = 0;
        numberOfRetransmittedDatagrams = 0;
        numberOfIgnoredRecentRetransmitRequests = 0;
        numberOfOutOfRangeRetransmitRequests = 0;
        numberOfIgnoredQueuedRetransmitRequests = 0;

        numberOfQueuedRetransmittedDatagrams = 0;
        highestNumberOfQueuedRetransmittedDatagrams = 0;

        numberOfLargeMessages = 0;
        numberOfSerializationFailures = 0;
        numberOfTransmitFailures = 0;
      }
    }

    /// <summary>
    /// Shared by the outer class and Blocker; only Blocker and the reset handler write to it.
    /// </summary>
    private readonly Stats stats = new Stats();
    private long stopwatchFrequency = Stopwatch.Frequency;

    /// <summary>
    /// The lazy timer fires every 1000 ms and retries opening the socket while it is closed.
    /// </summary>
    private const int LazyTimerPeriod = 1000;

    /// <summary>
    /// Timer ids travel as the source port id of alarm-clock messages; Blocker.OnTimer switches on
    /// them to pick the handler, and unknown ids are ignored.
    /// </summary>
    private const int TimerIdHeartbeat = 0;
    private const int TimerIdLazy = 1;
    private const int TimerIdNoThreadFlush = 2;
    private const int TimerIdReset = 3;

    /// <summary>
    /// Configuration read from a flat property dictionary whose keys share a "section.category."
    /// prefix.
    /// </summary>
    public class Settings
    {
      /// <summary>
      /// A maxDatagramQueueSize of 0 disables retransmission and also sizes both queues;
      /// datagramsPerSecond feeds the throttler; timeout is the window in milliseconds during which
      /// repeated requests for the same datagram are ignored.
      /// </summary>
      internal class Retransmission
      {
        public int maxDatagramQueueSize;
        public int datagramsPerSecond;
        public int timeout;
      }

      /// <summary>
      /// The low 16 bits (TYPE_MASK 65535) select the write type and bit 65536 adds aggressive
      /// flushing; DEFAULT 65538 = 65536 + 2, that is unbuffered write with aggressive flush.
      /// </summary>
      public const int MULTICAST_MODE_NO_THREAD = 1;
      public const int MULTICAST_MODE_UNBUFFERED_WRITE = 2;
      public const int MULTICAST_MODE_AGGRESSIVE_FLUSH = 65536;
      public const int MULTICAST_MODE_DEFAULT = 65538;
      public const int MULTICAST_MODE_TYPE_MASK = 65535;

      internal string name;
      internal string serviceId;
      internal int multicastMode;
      internal int sourceMachineId;
      internal ServiceAccessPoint serviceAccessPoint;
      internal int ttl;
      internal bool shouldSetNoCriticalDataFlag;
      internal string bindAddress;
      /// <summary>
      /// flushTimeout is in milliseconds; a flushByteThreshold of 0 means "use the MTU" when the
      /// socket opens.
      /// </summary>
      internal int flushTimeout;
      internal int flushByteThreshold;
      internal int txBufferSize;
      internal int protocolVersion;
      /// <summary>
      /// Heartbeat period in milliseconds; 0 disables the heartbeat timer.
      /// </summary>
      internal long heartbeatInterval;

      internal Retransmission retransmission = new Retransmission();

      /// <summary>
      /// The default mode survives unless Read finds a MulticastMode property.
      /// </summary>
      public Settings()
      {
        multicastMode = MULTICAST_MODE_DEFAULT;

        sourceMachineId = 0;
        serviceAccessPoint = new ServiceAccessPoint();
      }

      /// <summary>
      /// For example, section "Net" and category "Tx" give the prefix "Net.Tx.", so the name is
      /// read from the key "Net.Tx.Name".
      /// </summary>
      public static Settings Initialize(IDictionary<string, string> properties, string sectionName, string categoryName)
      {
        Settings settings = new Settings();
        settings.Read(properties, sectionName + "." + categoryName + ".");
        return settings;
      }

      /// <summary>
      /// Numeric values use int.Parse and boolean values use Boolean.Parse, so malformed text
      /// throws their FormatException; only a bad mode string, an oversized source machine id or a
      /// missing service access point raise MiddlewareException here.
      /// </summary>
      private void Read(IDictionary<String, String> properties, string propertyPrefix)
      {
        name = PropertiesUtils.GetProperty(properties, propertyPrefix + "Name", null);
        serviceId = PropertiesUtils.GetProperty(properties, propertyPrefix + "ServiceId", null);

        // The accepted form is "no-thread" or "unbuffered-write", optionally followed once by
        // ",aggressive-flush", case-insensitive. For example, "Unbuffered-Write,Aggressive-Flush"
        // lowercases and parses to 2 | 65536 = 65538.
        string multicastModeString = PropertiesUtils.GetProperty(properties, propertyPrefix + "MulticastMode", null);
        if (multicastModeString != null)
        {
          multicastModeString = multicastModeString.ToLower();
          
          // The local shadows the field, so the field changes only after the whole string has
          // parsed.
          int multicastMode = 0;
          int i;

          if (multicastModeString.StartsWith("no-thread"))
          {
            multicastMode = MULTICAST_MODE_NO_THREAD;
            i = ("no-thread").Length;
          }
          else if (multicastModeString.StartsWith("unbuffered-write"))
          {
            multicastMode = MULTICAST_MODE_UNBUFFERED_WRITE;
            i = ("unbuffered-write").Length;
          }
          else
          {
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
          }

          // Consumes suffixes left to right; a repeated ",aggressive-flush" or any other trailing
          // text is rejected as an invalid format.
          while (i < multicastModeString.Length)
          {
            if (multicastModeString.Substring(i).StartsWith(",aggressive-flush"))
            {
              if ((multicastMode & MULTICAST_MODE_AGGRESSIVE_FLUSH) != 0)
              {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
              }

              multicastMode |= MULTICAST_MODE_AGGRESSIVE_FLUSH;
              i += (",aggressive-flush").Length;
            }
            else
            {
              throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }
          }

          this.multicastMode = multicastMode;
        }

        // The id is written into the source-machine bit field of every header's first byte, so its
        // value must fit that field's maximum.
        sourceMachineId = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "SourceMachineId", "0"));

        if (sourceMachineId > UdpProtocolDefinitions.Start.sourceMachine.MaxValue)
        {
          throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
        }

        // Required: GetMulticastInfo later parses this URL for the multicast group, the port and
        // an optional mtu.
        string serviceAccessPointUrl = PropertiesUtils.GetProperty(properties, propertyPrefix + "ServiceAccessPoint", null);
        if (serviceAccessPointUrl == null)
        {
          throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
        }
        serviceAccessPoint.Url = serviceAccessPointUrl;

        // Defaults to true: datagrams that hold only non-critical messages are then flagged on
        // flush.
        shouldSetNoCriticalDataFlag = Boolean.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "ShouldSetNoCriticalDataFlag", "true"));

        bindAddress = PropertiesUtils.GetProperty(properties, propertyPrefix + "BindAddress", "");
        ttl = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "Ttl", "1"));
        txBufferSize = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "TxBufferSize", "0"));
        flushTimeout = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "FlushTimeout", "2"));
        flushByteThreshold = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "FlushByteThreshold", "0"));

        protocolVersion = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "ProtocolVersion", "0"));
        heartbeatInterval = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "HeartbeatInterval", "5000"));

        // The queue size defaults to 0, so retransmission is off unless it is configured.
        retransmission.maxDatagramQueueSize = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "Retransmission.MaxDatagramQueueSize", "0"));
        retransmission.datagramsPerSecond = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "Retransmission.DatagramsPerSecond", "100"));
        retransmission.timeout = int.Parse(PropertiesUtils.GetProperty(properties, propertyPrefix + "Retransmission.Timeout", "250"));
      }
    };


    /// <summary>
    /// Holds all state for the datagram under construction and for retransmission handling. In
    /// threaded mode only the Run thread touches it; otherwise its methods are called directly from
    /// writers, timers and the end point.
    /// </summary>
    internal class Blocker
    {
      #region Variable members

      private UdpTransmitter udpTransmitter;

      /// <summary>
      /// Writes straight into txBuffer; a Length above 0 means a datagram is in progress.
      /// </summary>
      private MessageBuilder messageBuilder = new MessageBuilder();
      /// <summary>
      /// Starts at the MTU and is recomputed each time a socket-open message is processed.
      /// </summary>
      private int flushByteThreshold;
      /// <summary>
      /// Empty until the first data message after a socket open allocates txBufferSize bytes. Flush
      /// and SetNoCriticalDataFlag patch byte 0 of this array in place.
      /// </summary>
      private byte[] txBuffer;
      private int txBufferSize;
      /// <summary>
      /// Set when any critical message has been appended since the last flush; Flush clears it.
      /// </summary>
      private bool hasCriticalData;
      /// <summary>
      /// Sequence number of the datagram being built; it advances after every flush, whether or not
      /// the send succeeded.
      /// </summary>
      private int sequenceNumber;
      /// <summary>
      /// Tick at which the current datagram's header was written; the flush timeout is measured
      /// from this value.
      /// </summary>
      private long firstMessageInDatagramTime;

      internal bool socketOpen;
      /// <summary>
      /// Until the first successful send, protocol 1 headers carry the initial-datagram flag.
      /// </summary>
      private bool hasTransmittedDatagram;
      /// <summary>
      /// Send and retransmit outcomes are logged only when the status differs from the previous
      /// one, so a steady failure logs once; a return to success is logged by the same line.
      /// </summary>
      private StatusCode lastStatusCode;

      /// <summary>
      /// Reused for every back-channel message; Initialize points it at the new data each time.
      /// </summary>
      private MessageValidator messageValidatorRetransmitRequest = new MessageValidator();

      #endregion

      #region Construction

      internal Blocker(UdpTransmitter udpTransmitter)
      {
        this.udpTransmitter = udpTransmitter;
        this.flushByteThreshold = udpTransmitter.maximumTransmissionUnitSize;
        this.hasCriticalData = false;
        this.sequenceNumber = 0;
      }

      #endregion

      #region Helper methods

      /// <summary>
      /// Thread loop for threaded mode. It waits for messages up to a computed timeout and
      /// processes the batch with one tick reading. It then flushes a datagram whose timeout has
      /// elapsed and drains throttled retransmissions. A shutdown message sets isAborting, but the
      /// rest of the batch and the flush and retransmit steps still run once before the loop exits.
      /// </summary>
      public void Run()
      {
        EndPoint endPoint = udpTransmitter.blockingEndPoint;

        IList<HeapMessage> heapMessages = new List<HeapMessage>();

        bool isAborting = false;
        long tickCount = udpTransmitter.TickCount;
        while (!isAborting)
        {
          // The wait is short enough to wake up in time for the pending flush or the next
          // throttled retransmission.
          int timeoutPeriod = GetEndPointTimeoutPeriod(tickCount);
          endPoint.GetMessages(timeoutPeriod, heapMessages);
          tickCount = udpTransmitter.TickCount;

          for (int i = 0; i < heapMessages.Count; ++i)
          {
            if (ProcessMessage(heapMessages[i], tickCount))
            {
              isAborting = true;
            }
          }

          // After Clear the count is always 0, so the test reduces to "a datagram is in progress
          // and its timeout has elapsed".
          heapMessages.Clear();
          if (heapMessages.Count == 0 && udpTransmitter.blocker.IsDatagramBeingBuilt() && udpTransmitter.blocker.ShouldFlush(tickCount))
          {
            Flush(tickCount);
          }

          // Runs on every pass, including idle wake-ups, so queued retransmissions keep going out
          // as the throttler allows.
          udpTransmitter.blocker.ProcessRetransmissionQueue();
        }
      }

      /// <summary>
      /// Chooses how long Run may block. Example: flushTimeout 2, datagram started at tick 1000,
      /// now 1001 gives a 1 ms wait; at 1002 or later it gives 0. A full builder also gives 0, and
      /// an empty one gives the whole flushTimeout. With retransmissions pending, a positive result
      /// is capped by the throttler's inactivity period in milliseconds.
      /// </summary>
      private int GetEndPointTimeoutPeriod(long currentTime)
      {
        int result;

        if (messageBuilder.Length >= flushByteThreshold)
        {
          result = 0;
        }
        else if (messageBuilder.Length == 0)
        {
          result = udpTransmitter.settings.flushTimeout;
        }
        else
        {
          long elapsedMilleseconds = currentTime - firstMessageInDatagramTime;
          if (elapsedMilleseconds < udpTransmitter.settings.flushTimeout)
          {
            result = (int)(udpTransmitter.settings.flushTimeout - elapsedMilleseconds);
          }
          else
          {
            result = 0;
          }
        }

        if (result > 0 && !udpTransmitter.retransmissionQueue.IsEmpty)
        {
          long currentPeriod = udpTransmitter.compartmentalizedMessageRateThrottler.ConvertPeriodToMilliseconds(udpTransmitter.compartmentalizedMessageRateThrottler.InactivityPeriod);
          if (currentPeriod < result)
          {
            result = (int)currentPeriod;
          }
        }

        return result;
      }

      /// <summary>
      /// firstMessageInDatagramTime is stale when no datagram is open, so callers check
      /// IsDatagramBeingBuilt first.
      /// </summary>
      internal bool ShouldFlush(long currentTime)
      {
        return (currentTime - firstMessageInDatagramTime) >= udpTransmitter.settings.flushTimeout;
      }

      /// <summary>
      /// Returns true only for the shutdown message, which tells Run to stop. A flush message sends
      /// the open datagram whatever its age, and unrecognized types are logged and ignored.
      /// </summary>
      internal bool ProcessMessage(HeapMessage heapMessage, long currentTime)
      {
        switch (heapMessage.MessageType)
        {
          case MessageConstants.CriticalPostMessageType:
            ProcessDataMessage(heapMessage, currentTime, true);
            break;
          case MessageConstants.NonCriticalPostMessageType:
            ProcessDataMessage(heapMessage, currentTime, false);
            break;
          case MessageConstants.AlarmClockMessageType:
            OnTimer(heapMessage);
            break;
          case Constants.FlushMessageType:
            if (IsDatagramBeingBuilt())
            {
              Flush(udpTransmitter.TickCount);
            }
            break;
          case Constants.SocketOpenMessageType:
            ProcessSocketOpenMessage(heapMessage);
            break;
          case Constants.SocketCloseMessageType:
            ProcessSocketCloseMessage();
            break;
          case Constants.ShutdownMessageType:
            return true;
          case MessageConstants.IndicatePostMessageType:
            ProcessReceivedDataMessage(heapMessage);
            break;
          default:
            LoggerHelper.TraceWarning("Unrecognized message type received on udp transmitter" + heapMessage.MessageType);
            break;
        }

        return false;
      }

      /// <summary>
      /// Timer handlers run wherever the alarm message is processed: on the Run thread in threaded
      /// mode, or on the thread that delivers to OnMessage otherwise.
      /// </summary>
      internal void OnTimer(HeapMessage heapMessage)
      {
        switch (heapMessage.SourcePortId)
        {
          case TimerIdHeartbeat:
            ProcessHeartbeatTimer();
            break;
          case TimerIdLazy:
            ProcessLazyTimer();
            break;
          case TimerIdNoThreadFlush:
            ProcessFlushTimer();
            break;
          case TimerIdReset:
            ProcessResetTimer();
            break;
        }
      }

      internal bool IsDatagramBeingBuilt()
      {
        return messageBuilder.Length > 0;
      }

      /// <summary>
      /// Only clears the flag; the lazy timer reopens the socket later, and Flush counts sends made
      /// while it is closed as failures.
      /// </summary>
      private void ProcessSocketCloseMessage()
      {
        socketOpen = false;
      }

      /// <summary>
      /// A failed open is logged, not thrown, and the lazy timer retries. The buffer settings are
      /// reset either way and txBuffer is emptied, so the next data message allocates a fresh one.
      /// Threshold example with an MTU of 1500: a setting of 0 gives 1500, 9000 gives min(9000,
      /// 1500) = 1500, and 1000 gives 1000.
      /// </summary>
      private void ProcessSocketOpenMessage(HeapMessage heapMessage)
      {
        try
        {
          CreateSocket();
          StartRead();
          socketOpen = true;
        }
        catch (MiddlewareException e)
        {
          LoggerHelper.TraceError(String.Format("Failed to open socket, {0}", e.StatusCode));
        }

        txBufferSize = udpTransmitter.maximumTransmissionUnitSize;
        txBuffer = new byte[0];
        flushByteThreshold = Math.Min(udpTransmitter.settings.flushByteThreshold == 0 ? udpTransmitter.maximumTransmissionUnitSize : udpTransmitter.settings.flushByteThreshold, udpTransmitter.maximumTransmissionUnitSize);
      }

      /// <summary>
      /// Sends a synchronous initialize request to the router service with the bind address, MTU,
      /// buffer size, TTL, group and port. It waits for the reply without a limit (Int32.MaxValue),
      /// so the calling thread blocks until the router answers. A non-success status is thrown as
      /// MiddlewareException.
      /// </summary>
      private void CreateSocket()
      {
        Address requestAddress = new Address(udpTransmitter.application.ManagedEndPoint.EndPoint.Id, 0);

        MessageBuilder requestBuilder = new MessageBuilder();

        RouterRequestUdpInitialize.Serialize
          (
          requestBuilder,
          udpTransmitter.settings.bindAddress,
          0,
          udpTransmitter.maximumTransmissionUnitSize,
          udpTransmitter.settings.txBufferSize,
          udpTransmitter.settings.ttl,
          udpTransmitter.multicastGroup,
          udpTransmitter.port
          );

        SyncRequestId syncRequestId = new SyncRequestId();
        syncRequestId.Application = udpTransmitter.application;

        HeapMessage requestMessage = new HeapMessage(requestBuilder.Message, requestBuilder.Length);
        requestMessage.SetSourceAddress(requestAddress.EndPointId, requestAddress.PortId);
        requestMessage.MessageType = RouterRequestUdpInitialize.MessageType;
        requestMessage.RequestId = syncRequestId.RequestId;
        requestMessage.RequestId.Attributes = 0;

        udpTransmitter.application.RouterService.EndPoint.PostMessage(requestMessage);

        HeapMessage responseMessage = syncRequestId.GetResponse(Int32.MaxValue);
        StatusCode statusCode = responseMessage.StatusCode;
        if (statusCode != StatusCode.StatusCodeSuccess)
        {
          throw new MiddlewareException(statusCode);
        }
      }

      /// <summary>
      /// Second step after CreateSocket; it uses the same blocking request and reply pattern.
      /// Callers set socketOpen only when both steps succeed.
      /// </summary>
      private void StartRead()
      {
        Address requestAddress = new Address(udpTransmitter.application.ManagedEndPoint.EndPoint.Id, 0);

        SyncRequestId syncRequestId = new SyncRequestId();
        syncRequestId.Application = udpTransmitter.application;

        HeapMessage requestMessage = new HeapMessage();
        requestMessage.SetSourceAddress(requestAddress.EndPointId, requestAddress.PortId);
        requestMessage.MessageType = RouterRequestUdpStart.MessageType;
        requestMessage.RequestId = syncRequestId.RequestId;
        requestMessage.RequestId.Attributes = 0;

        udpTransmitter.application.RouterService.EndPoint.PostMessage(requestMessage);

        HeapMessage responseMessage = syncRequestId.GetResponse(Int32.MaxValue);
        StatusCode statusCode = responseMessage.StatusCode;
        if (statusCode != StatusCode.StatusCodeSuccess)
        {
          throw new MiddlewareException(statusCode);
        }
      }

      /// <summary>
      /// Finishes the datagram: it sets the no-critical flag if needed, sends, and stores a copy
      /// for retransmission. It then resets the builder and advances the sequence number. The
      /// sequence number still advances, and the datagram is still stored, when the send fails or
      /// the socket is closed.
      /// </summary>
      public void Flush(long currentTime)
      {
        // The flag is written into txBuffer before the send, so the transmitted bytes carry it.
        if (!hasCriticalData && udpTransmitter.settings.shouldSetNoCriticalDataFlag)
        {
          SetNoCriticalDataFlag();
        }

        if (socketOpen)
        {
          StatusCode statusCode = StatusCode.StatusCodeSuccess;
          try
          {
            udpTransmitter.routerService.Send(0, messageBuilder.Message, messageBuilder.Length);
            udpTransmitter.stats.numberOfTransmittedDatagrams++;
            hasTransmittedDatagram = true;
          }
          catch (MiddlewareException e)
          {
            statusCode = e.StatusCode;
            udpTransmitter.stats.numberOfTransmitFailures++;
          }

          if (statusCode != lastStatusCode)
          {
            LoggerHelper.TraceError("Write failed with status code: " + statusCode);
            lastStatusCode = statusCode;
          }
        }
        else
        {
          udpTransmitter.stats.numberOfTransmitFailures++;
        }

        // The retransmission flag is set after the send, so only the stored copy (cloned by
        // DatagramQueue.Append) carries it.
        if (udpTransmitter.isRetransmissionEnabled)
        {
          txBuffer[0] = SbdProtocolDefinitions.SbdV1.Start.retransmission.Set(txBuffer[0], 1);

          // Evicting from the front advances the queue's head sequence number, which keeps the
          // index mapping used by GetDatagram aligned.
          while (udpTransmitter.datagramQueue.IsFull)
          {
            udpTransmitter.datagramQueue.PopFront();
          }

          // Datagrams are appended in consecutive sequence order, so position i in the queue holds
          // head + i.
          udpTransmitter.datagramQueue.Append(currentTime, sequenceNumber, messageBuilder.Message, messageBuilder.Length);
        }

        // Ends the datagram; the next data message writes a new header into txBuffer.
        messageBuilder.Reset();
        hasCriticalData = false;

        // Each protocol version wraps the sequence number at its own width; any other version
        // leaves it unchanged.
        switch (udpTransmitter.settings.protocolVersion)
        {
          case 0:
            sequenceNumber = SbdProtocolDefinitions.SbdV0.GetNextSequenceNumber(sequenceNumber);
            break;
          case 1:
            sequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(sequenceNumber);
            break;
        }
      }

      /// <summary>
      /// Versions other than 0 and 1 leave byte 0 untouched.
      /// </summary>
      private void SetNoCriticalDataFlag()
      {
        switch (udpTransmitter.settings.protocolVersion)
        {
          case 0:
            txBuffer[0] = SbdProtocolDefinitions.SbdV0.Start.noCriticalData.Set(txBuffer[0], 1);
            break;

          case 1:
            txBuffer[0] = SbdProtocolDefinitions.SbdV1.Start.noCriticalData.Set(txBuffer[0], 1);
            break;
        }
      }

      #endregion

      #region Message processing methods

      /// <summary>
      /// Any protocolVersion other than 0 or 1 drops the message without counting it.
      /// </summary>
      internal void ProcessDataMessage
      (
        HeapMessage message,
        long currentTime,
        bool isCriticalData
      )
      {
        switch (udpTransmitter.settings.protocolVersion)
        {
          case 0:
            ProcessDataMessageProtocol0(message, currentTime, isCriticalData);
            break;

          case 1:
            ProcessDataMessageProtocol1(message, currentTime, isCriticalData);
            break;
        }
      }

      /// <summary>
      /// Rejects a message above 65535 bytes, or one whose header plus payload exceeds the MTU, and
      /// counts it as large. If the message would push an open datagram past the flush threshold,
      /// that datagram is sent first. It then starts a new datagram if needed and appends a 16-bit
      /// little-endian length plus the payload. It flushes again once the threshold is reached.
      /// </summary>
      private void ProcessDataMessageProtocol0
        (
          HeapMessage message,
          long currentTime,
          bool isCriticalData
        )
      {
        // The size is cast before the check, but the check tests the uncast Length, so a truncated
        // size is never appended.
        UInt16 messageSize = (UInt16)message.Length;
        if (message.Length > UInt16.MaxValue)
        {
          LoggerHelper.TraceWarning(String.Format("Message of size {0} over maximum supported message size of {1}", message.Length, UInt16.MaxValue));
          udpTransmitter.stats.numberOfLargeMessages++;
          return;
        }

        int datagramSize = Constants.DatagramHeader0Size + messageSize;
        if (datagramSize > udpTransmitter.maximumTransmissionUnitSize)
        {
          LoggerHelper.TraceWarning(String.Format("Message of size {0} ({1} with headers) too big for buffer size {2}",
            messageSize, datagramSize, udpTransmitter.maximumTransmissionUnitSize));
          udpTransmitter.stats.numberOfLargeMessages++;
          return;
        }

        // Accumulated size = current length + MessageHeaderSize + payload; exceeding the threshold
        // sends the partial datagram so this message starts the next one.
        if (messageBuilder.Length > 0)
        {
          int accumulatedDatagramSize = messageBuilder.Length + Constants.MessageHeaderSize + messageSize;
          if (accumulatedDatagramSize > flushByteThreshold)
          {
            Flush(currentTime);
          }
        }

        // A new datagram: allocate the buffer if this is the first use since the socket opened,
        // point the builder at it, write the header and stamp the start time.
        if (messageBuilder.Length == 0)
        {
          if (txBuffer.Length == 0)
          {
            txBuffer = new byte[txBufferSize];
          }

          // The builder writes directly into txBuffer, which is why Flush can patch txBuffer[0]
          // afterwards.
          messageBuilder.Initialize(txBuffer, txBuffer.Length, false);

          try
          {
            BuildHeader0();
          }
          catch (MiddlewareException)
          {
            return;
          }

          firstMessageInDatagramTime = currentTime;
        }

        // Append failures return without counting anything.
        try
        {
          messageBuilder.AppendUShort(messageSize, Endian.EndianLittle);
        }
        catch (MiddlewareException)
        {
          return;
        }

        // A zero-length message writes only its length prefix; the heartbeat relies on this.
        if (messageSize > 0)
        {
          try
          {
            messageBuilder.AppendBytes(message.Message, 0, message.Length);
          }
          catch (MiddlewareException)
          {
            return;
          }
        }

        // Sending as soon as the threshold is reached keeps the next message from triggering the
        // pre-flush check.
        if (messageBuilder.Length >= flushByteThreshold)
        {
          Flush(currentTime);
        }

        if (isCriticalData)
        {
          hasCriticalData = true;
        }
      }

      /// <summary>
      /// Protocol 0 header: one byte holding the source machine id and version 0, followed by the
      /// sequence number truncated to 16 bits, little-endian.
      /// </summary>
      private void BuildHeader0()
      {
        byte firstByte = 0;
        firstByte = SbdProtocolDefinitions.SbdV0.Start.sourceMachine.Set(firstByte, udpTransmitter.settings.sourceMachineId);
        firstByte = SbdProtocolDefinitions.SbdV0.Start.version.Set(firstByte, 0);

        messageBuilder.AppendByte(firstByte, Endian.EndianLittle);

        UInt16 sequenceNumber = (UInt16)this.sequenceNumber;
        messageBuilder.AppendUShort(sequenceNumber, Endian.EndianLittle);
      }

      /// <summary>
      /// Same steps as protocol 0, with the protocol 1 header size and BuildHeader1.
      /// </summary>
      private void ProcessDataMessageProtocol1
        (
          HeapMessage message,
          long currentTime,
          bool isCriticalData
        )
      {
        UInt16 messageSize = (UInt16)message.Length;
        if (message.Length > UInt16.MaxValue)
        {
          LoggerHelper.TraceWarning(String.Format("Message of size {0} over maximum supported message size of {1}", message.Length, UInt16.MaxValue));
          udpTransmitter.stats.numberOfLargeMessages++;
          return;
        }

        int datagramSize = Constants.DatagramHeader1Size + messageSize;
        if (datagramSize > udpTransmitter.maximumTransmissionUnitSize)
        {
          LoggerHelper.TraceWarning(String.Format("Message of size {0} ({1} with headers) too big for buffer size {2}",
            messageSize, datagramSize, udpTransmitter.maximumTransmissionUnitSize));
          udpTransmitter.stats.numberOfLargeMessages++;
          return;
        }

        if (messageBuilder.Length > 0)
        {
          int accumulatedDatagramSize = messageBuilder.Length + Constants.MessageHeaderSize + messageSize;
          if (accumulatedDatagramSize > flushByteThreshold)
          {
            Flush(currentTime);
          }
        }

        if (messageBuilder.Length == 0)
        {
          if (txBuffer.Length == 0)
          {
            txBuffer = new byte[txBufferSize];
          }

          messageBuilder.Initialize(txBuffer, txBuffer.Length, false);

          try
          {
            BuildHeader1();
          }
          catch (MiddlewareException)
          {
            return;
          }

          firstMessageInDatagramTime = currentTime;
        }

        try
        {
          messageBuilder.AppendUShort(messageSize, Endian.EndianLittle);
        }
        catch (MiddlewareException)
        {
          return;
        }

        if (messageSize > 0)
        {
          try
          {
            messageBuilder.AppendBytes(message.Message, 0, message.Length);
          }
          catch (MiddlewareException)
          {
            return;
          }
        }

        if (messageBuilder.Length >= flushByteThreshold)
        {
          Flush(currentTime);
        }

        if (isCriticalData)
        {
          hasCriticalData = true;
        }
      }

      /// <summary>
      /// Protocol 1 header: one byte with the source machine id, version 1 and, until a datagram
      /// has been sent, the initial-datagram flag, followed by a 3-byte little-endian sequence
      /// number. For example, 0x012345 is written as 45 23 01.
      /// </summary>
      private void BuildHeader1()
      {
        byte firstByte = 0;
        firstByte = SbdProtocolDefinitions.SbdV1.Start.sourceMachine.Set(firstByte, udpTransmitter.settings.sourceMachineId);

        if (!hasTransmittedDatagram)
        {
          firstByte = SbdProtocolDefinitions.SbdV1.Start.initialDatagram.Set(firstByte, 1);
        }

        firstByte = SbdProtocolDefinitions.SbdV1.Start.version.Set(firstByte, 1);

        messageBuilder.AppendByte(firstByte, Endian.EndianLittle);

        messageBuilder.AppendUIntegral(sequenceNumber, 3, Endian.EndianLittle);
      }

      #endregion

      #region Timer processing methods

      /// <summary>
      /// Retries the socket open on every lazy tick while the socket is closed; unlike
      /// ProcessSocketOpenMessage, it leaves the buffer and threshold settings as they are.
      /// </summary>
      private void ProcessLazyTimer()
      {
        if (!socketOpen)
        {
          try
          {
            CreateSocket();
            StartRead();
            socketOpen = true;
          }
          catch (MiddlewareException e)
          {
            LoggerHelper.TraceError(String.Format("Failed to open socket, {0}", e.StatusCode));
          }
        }
      }

      /// <summary>
      /// Appends an empty non-critical message and then flushes, so each heartbeat sends whatever
      /// is pending plus a zero-length entry and uses one sequence number.
      /// </summary>
      private void ProcessHeartbeatTimer()
      {
        long currentTime = udpTransmitter.TickCount;

        ProcessDataMessage(new HeapMessage(), currentTime, false);
        if (IsDatagramBeingBuilt())
        {
          Flush(currentTime);
        }
      }

      /// <summary>
      /// Timeout-driven flush for no-thread mode, where there is no Run loop; it also drains
      /// throttled retransmissions.
      /// </summary>
      private void ProcessFlushTimer()
      {
        if (IsDatagramBeingBuilt())
        {
          long currentTime = udpTransmitter.TickCount;
          if (ShouldFlush(currentTime))
          {
            Flush(currentTime);
          }
        }

        ProcessRetransmissionQueue();
      }

      /// <summary>
      /// Clears the counters, the retransmission queue's high-water mark and the out-of-range
      /// placeholders, so placeholders are rebuilt on the next request.
      /// </summary>
      private void ProcessResetTimer()
      {
        udpTransmitter.stats.Reset();

        udpTransmitter.retransmissionQueue.ResetHighestSize();

        udpTransmitter.nakDatagramMap.Clear();
      }

      #endregion

      #region Retransmission processing methods

      /// <summary>
      /// Sends from the front while the throttler reports no inactivity period. PostRetransmission
      /// calls Complete after each successful send, and each entry is popped after its send attempt
      /// whether or not the send succeeded.
      /// </summary>
      internal void ProcessRetransmissionQueue()
      {
        while (true)
        {
          if (udpTransmitter.retransmissionQueue.IsEmpty)
            break;

          if (0 != udpTransmitter.compartmentalizedMessageRateThrottler.InactivityPeriod)
            break;

          DatagramBuffer datagramBuffer = udpTransmitter.retransmissionQueue.Front();
          PostRetransmission(datagramBuffer.Buffer, datagramBuffer.Length);
          udpTransmitter.retransmissionQueue.PopFront();
        }
      }

      /// <summary>
      /// Deserialize failures propagate; ProcessReceivedDataMessage catches and logs them.
      /// </summary>
      private void ProcessRetransmitRequest(byte[] data, int dataLength)
      {
        messageValidatorRetransmitRequest.Initialize(data, dataLength);

        SbdRetransmitRequest sbdRetransmitRequest = new SbdRetransmitRequest();
        sbdRetransmitRequest.Deserialize(messageValidatorRetransmitRequest);

        ProcessRetransmitRequest(sbdRetransmitRequest);
      }

      /// <summary>
      /// Walks each inclusive range in the request; for example, (5, 7) handles 5, 6 and 7. Numbers
      /// already queued for retransmission are skipped. Numbers outside DatagramQueue get a
      /// placeholder, and the rest are resent from the stored copy. Every number visited is counted
      /// as a request.
      /// </summary>
      private void ProcessRetransmitRequest(SbdRetransmitRequest sbdRetransmitRequest)
      {
        if (!udpTransmitter.isRetransmissionEnabled)
          return;

        long currentTickCount = udpTransmitter.TickCount;

        for (int sequenceNumberRangeIndex = 0, sequenceNumberRangeCount = sbdRetransmitRequest.sequenceNumberRangeList.Count; sequenceNumberRangeIndex < sequenceNumberRangeCount; ++sequenceNumberRangeIndex )
        {
          SbdRetransmitRequest.SequenceNumberRange sequenceNumberRange = sbdRetransmitRequest.sequenceNumberRangeList[sequenceNumberRangeIndex];
          int sequenceNumber = (int)sequenceNumberRange.first;
          int lastSequenceNumber = (int)sequenceNumberRange.second;

          // The loop ends only on reaching the last number, stepping with the protocol 1 wrap. A
          // range whose first number lies past its last therefore runs through the wrap point.
          for( ; ; )
          {
            ++udpTransmitter.stats.numberOfRetransmitDatagramRequests;

            if (!udpTransmitter.retransmissionQueue.IsIn(sequenceNumber))
            {
              if (!udpTransmitter.datagramQueue.IsInRange(sequenceNumber))
              {
                ProcessOutOfRangeRetransmitRequest(currentTickCount, sequenceNumber);
              }
              else
              {
                RetransmitDatagram(currentTickCount, sequenceNumber);
              }
            }
            else
            {
              ++udpTransmitter.stats.numberOfIgnoredQueuedRetransmitRequests;
            }

            if (sequenceNumber == lastSequenceNumber)
              break;

            sequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(sequenceNumber);
          }
        }
      }

      /// <summary>
      /// For a datagram no longer held, the first request builds a placeholder. It has a header
      /// only, with the retransmission and no-critical flags set, and is remembered in
      /// nakDatagramMap. With a timeout of 250, a placeholder created at tick 1000 is sent
      /// immediately. A request at 1200 (200 ≤ 250) is ignored, while one at 1300 resends it and
      /// moves its tick to 1300.
      /// </summary>
      private void ProcessOutOfRangeRetransmitRequest(long currentTickCount, int sequenceNumber)
      {
        DatagramInfo datagramInfo;
        udpTransmitter.nakDatagramMap.TryGetValue(sequenceNumber, out datagramInfo);

        bool isWithinTimeout = false;
        if (datagramInfo != null)
        {
          long duration = currentTickCount - datagramInfo.TickCount;
          isWithinTimeout = duration <= udpTransmitter.settings.retransmission.timeout;
        }
        else
        {
          byte[] datagramBuffer = new byte[Constants.DatagramHeader1RetransmitSize];
          MessageBuilder messageBuilder = new MessageBuilder(datagramBuffer, datagramBuffer.Length);

          byte firstByte = 0;
          firstByte = SbdProtocolDefinitions.SbdV1.Start.sourceMachine.Set(firstByte, udpTransmitter.settings.sourceMachineId);
          firstByte = SbdProtocolDefinitions.SbdV1.Start.version.Set(firstByte, 1);
          firstByte = SbdProtocolDefinitions.SbdV1.Start.retransmission.Set(firstByte, 1);
          firstByte = SbdProtocolDefinitions.SbdV1.Start.noCriticalData.Set(firstByte, 1);
          
          messageBuilder.AppendByte(firstByte, Endian.EndianLittle);
          messageBuilder.AppendUIntegral(sequenceNumber, 3, Endian.EndianLittle);

          datagramInfo = new DatagramInfo(currentTickCount);
          // clone is false: the map entry aliases this freshly allocated buffer, which nothing
          // else holds.
          datagramInfo.Copy(messageBuilder.Message, messageBuilder.Length, false);

          udpTransmitter.nakDatagramMap[sequenceNumber] = datagramInfo;
        }

        if (isWithinTimeout)
        {
          udpTransmitter.stats.numberOfIgnoredRecentRetransmitRequests++;
        }
        else
        {
          datagramInfo.IncrementCount();
          datagramInfo.TickCount = currentTickCount;

          udpTransmitter.stats.numberOfOutOfRangeRetransmitRequests++;
          // If the throttler is idle the datagram goes out now; otherwise the queue takes a
          // reference to the same DatagramBuffer, not a copy.
          if (0 == udpTransmitter.compartmentalizedMessageRateThrottler.InactivityPeriod)
          {
            PostRetransmission(datagramInfo.Data, datagramInfo.Length);
          }
          else
          {
            udpTransmitter.retransmissionQueue.Append(sequenceNumber, datagramInfo.Buffer);
          }
        }
      }

      /// <summary>
      /// Precondition: DatagramQueue.IsInRange(sequenceNumber) is true. A Count of 0 means the
      /// datagram has never been retransmitted, so the first request is always honoured; later ones
      /// follow the same timeout rule as placeholders.
      /// </summary>
      private void RetransmitDatagram(long currentTickCount, int sequenceNumber)
      {
        DatagramInfo datagramInfo = udpTransmitter.datagramQueue.GetDatagram(sequenceNumber);
        bool isWithinTimeout;
        if (datagramInfo.Count == 0)
        {
          isWithinTimeout = false;
        }
        else
        {
          long duration = currentTickCount - datagramInfo.TickCount;
          isWithinTimeout = duration <= udpTransmitter.settings.retransmission.timeout;
        }

        if (isWithinTimeout)
        {
          udpTransmitter.stats.numberOfIgnoredRecentRetransmitRequests++;
        }
        else
        {
          datagramInfo.IncrementCount();
          datagramInfo.TickCount = currentTickCount;

          if (0 == udpTransmitter.compartmentalizedMessageRateThrottler.InactivityPeriod)
          {
            PostRetransmission(datagramInfo.Data, datagramInfo.Length);
          }
          else
          {
            udpTransmitter.retransmissionQueue.Append(sequenceNumber, datagramInfo.Buffer);
          }
        }
      }

      /// <summary>
      /// Sends stored bytes as-is. A success notifies the throttler and counts a retransmission; a
      /// failure, or a closed socket, counts as a transmit failure and the data is not requeued.
      /// </summary>
      private void PostRetransmission(byte[] data, int dataLength)
      {
        bool isRetransmitted = false;

        if (socketOpen)
        {
          StatusCode statusCode = StatusCode.StatusCodeSuccess;
          try
          {
            udpTransmitter.routerService.Send(0, data, dataLength);
          }
          catch (MiddlewareException e)
          {
            statusCode = e.StatusCode;
          }

          if (StatusCode.StatusCodeSuccess == statusCode)
          {
            isRetransmitted = true;
          }

          if (statusCode != lastStatusCode)
          {
            LoggerHelper.TraceError("Write failed with status code: " + statusCode);
            lastStatusCode = statusCode;
          }
        }

        if (isRetransmitted)
        {
          udpTransmitter.compartmentalizedMessageRateThrottler.Complete();
          udpTransmitter.stats.numberOfRetransmittedDatagrams++;
        }
        else
        {
          udpTransmitter.stats.numberOfTransmitFailures++;
        }
      }

      #endregion

      #region Incoming event handlers

      /// <summary>
      /// Parses only the back-channel header to learn the message type. After a failed parse, the
      /// switch still runs on whatever messageType the object holds. Retransmit requests are parsed
      /// again from the start, because ProcessRetransmitRequest re-initializes the shared
      /// validator, and any other type is ignored.
      /// </summary>
      public void ProcessReceivedDataMessage(HeapMessage heapMessage)
      {
        messageValidatorRetransmitRequest.Initialize(heapMessage.Message, heapMessage.Length);

        SbdBackChannelMessage sbdBackChannelMessage = new SbdBackChannelMessage();
        try
        {
          sbdBackChannelMessage.Deserialize(messageValidatorRetransmitRequest);
        }
        catch (MiddlewareException e)
        {
          LoggerHelper.TraceError(String.Format("Failed to deserialize SbdBackChannelMessage, {0}", e.StatusCode));
        }

        UInt16 messageType = sbdBackChannelMessage.messageType;
        switch (messageType)
        {
          case MessageConstants.SbdRetransmitRequestType:
            try
            {
              ProcessRetransmitRequest(heapMessage.Message, heapMessage.Length);
            }
            catch (MiddlewareException e)
            {
              LoggerHelper.TraceError(String.Format("Failed to process retransmit request, {0}", e.StatusCode));
            }
            return;
        }
      }

      #endregion
    }

    /// <summary>
    /// Window of sent datagrams in sequence order. headSequenceNumber is the number of the entry at
    /// index 0, so a number's index is its gap from the head; for example, head 100 and request 103
    /// give index 3.
    /// </summary>
    private class DatagramQueue
    {
      private int maxQueueSize;
      private int headSequenceNumber;
      private int higestQueueSize;
      private Deque<DatagramInfo> deque = new Deque<DatagramInfo>();

      public DatagramQueue(int maxQueueSize)
      {
        this.maxQueueSize = maxQueueSize;
      }

      /// <summary>
      /// Precondition: IsInRange(sequenceNumber) is true.
      /// </summary>
      public DatagramInfo GetDatagram(int sequenceNumber)
      {
        int index = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(headSequenceNumber, sequenceNumber);
        return deque[index];
      }

      /// <summary>
      /// Any number whose gap from the head is at least Count lies outside the window, as does
      /// every number when the queue is empty.
      /// </summary>
      public bool IsInRange(int sequenceNumber)
      {
        if( deque.Count == 0)
        {
          return false;
        }

        int index = SbdProtocolDefinitions.SbdV1.GetSequenceNumberGap(headSequenceNumber, sequenceNumber);
        if (index >= deque.Count)
        {
          return false;
        }

        return true;
      }

      /// <summary>
      /// Clones the bytes because Blocker reuses txBuffer for the next datagram. The head is set
      /// only on the first entry, and later appends rely on consecutive sequence numbers.
      /// </summary>
      public void Append(long tickCount, int sequenceNumber, byte[] datagramBuffer, int length)
      {
        int originalCount = deque.Count;

        DatagramInfo datagramInfo = new DatagramInfo(tickCount);
        deque.AddLast(datagramInfo);

        datagramInfo.Copy(datagramBuffer, length, true);

        if (originalCount == 0)
        {
          headSequenceNumber = sequenceNumber;
        }

        int currentSize = deque.Count;
        if (currentSize > higestQueueSize)
        {
          higestQueueSize = currentSize;
        }
      }

      /// <summary>
      /// Advancing the head with the protocol 1 wrap keeps index 0 matched to headSequenceNumber.
      /// </summary>
      public void PopFront()
      {
        deque.RemoveFirst();
        headSequenceNumber = SbdProtocolDefinitions.SbdV1.GetNextSequenceNumber(headSequenceNumber);
      }

      /// <summary>
      /// A maxQueueSize of 0 makes the queue always full; Flush uses it only when retransmission is
      /// enabled, that is, when the size is above 0.
      /// </summary>
      public bool IsFull
      {
        get
        {
          return deque.Count >= maxQueueSize;
        }
      }
    }

    /// <summary>
    /// clone true copies the first length bytes into an exact-size array; clone false aliases the
    /// caller's array.
    /// </summary>
    private class DatagramBuffer
    {
      private byte[] buffer;
      private int length;

      public DatagramBuffer(byte[] buffer, int length, bool clone)
      {
        if (clone)
        {
          this.buffer = new byte[length];
          Array.Copy(buffer, 0, this.buffer, 0, length);
          this.length = length;
        }
        else
        {
          this.buffer = buffer;
          this.length = length;
        }
      }

      public byte[] Buffer
      {
        get { return buffer; }
      }

      public int Length
      {
        get { return length; }
      }
    }

    /// <summary>
    /// Two uses: the tick constructor serves DatagramQueue and the placeholder map, tracking
    /// retransmit count and last send tick; the sequence constructor serves RetransmissionQueue
    /// entries that share another entry's DatagramBuffer.
    /// </summary>
    private class DatagramInfo
    {
      private int sequenceNumber;
      private DatagramBuffer datagramBuffer;
      private long tickCount;
      private int count;

      public DatagramInfo(long tickCount)
      {
        this.tickCount = tickCount;
        this.count = 0;
      }

      public DatagramInfo(int sequenceNumber, DatagramBuffer datagramBuffer)
      {
        this.sequenceNumber = sequenceNumber;
        this.datagramBuffer = datagramBuffer;
      }

      public int SequenceNumber
      {
        get { return sequenceNumber; }
      }

      public long TickCount
      {
        get { return tickCount; }
        set { tickCount = value; }
      }

      public void IncrementCount()
      {
        count++;
      }

      public DatagramBuffer Buffer
      {
        get { return datagramBuffer; }
      }

      /// <summary>
      /// Returns null when no buffer has been attached.
      /// </summary>
      public byte[] Data
      {
        get
        {
          if (datagramBuffer == null)
          {
            return null;
          }

          return datagramBuffer.Buffer;
        }
      }

      public int Length
      {
        get
        {
          return datagramBuffer.Length;
        }
      }

      public void Copy(byte[] buffer, int length, bool clone)
      {
        datagramBuffer = new DatagramBuffer(buffer, length, clone);
      }

      public int Count
      {
        get { return count; }
      }
    }

    /// <summary>
    /// FIFO of resends waiting for the throttler, with a BitSet of their sequence numbers so
    /// ProcessRetransmitRequest can skip duplicates without scanning. It is used only when
    /// retransmission is enabled, because ProcessRetransmitRequest returns early otherwise.
    /// </summary>
    private class RetransmissionQueue
    {
      private int maximumSize;
      private Deque<DatagramInfo> datagramQueue = new Deque<DatagramInfo>();
      private BitSet sequenceNumberSet = new BitSet();
      private int highestSize = 0;

      public RetransmissionQueue(int maximumSize)
      {
        this.maximumSize = maximumSize;
      }

      public void ResetHighestSize()
      {
        highestSize = 0;
      }

      /// <summary>
      /// At capacity the oldest pending resends are dropped to make room.
      /// </summary>
      public void Append(int sequenceNumber, DatagramBuffer datagramBuffer)
      {
        while (datagramQueue.Count >= maximumSize)
        {
          PopFront();
        }

        sequenceNumberSet.Set(sequenceNumber);

        DatagramInfo datagramInfo = new DatagramInfo(sequenceNumber, datagramBuffer);
        datagramQueue.AddLast(datagramInfo);

        if (datagramQueue.Count > highestSize)
        {
          highestSize = datagramQueue.Count;
        }
      }

      public bool IsIn(int sequenceNumber)
      {
        return sequenceNumberSet.Get(sequenceNumber);
      }

      public DatagramBuffer Front()
      {
        return datagramQueue.First.Value.Buffer;
      }

      /// <summary>
      /// The bit is cleared before removal so IsIn stays consistent with the queue contents.
      /// </summary>
      public void PopFront()
      {
        sequenceNumberSet.Set(datagramQueue.First.Value.SequenceNumber, false);
        datagramQueue.RemoveFirst();
      }

      public bool IsEmpty
      {
        get { return datagramQueue.Count == 0; }
      }
    }
    #endregion

    #region Variable members

    private Settings settings;

    /// <summary>
    /// writeMode holds the low 16 bits of the mode; useBlockingThread is false only for NO_THREAD
    /// (1).
    /// </summary>
    private int writeMode;
    private bool useBlockingThread;
    private bool useAggressiveFlush;

    /// <summary>
    /// Taken from the service access point URL's mtu parameter, or the default; it bounds datagram
    /// size and the flush threshold.
    /// </summary>
    private int maximumTransmissionUnitSize;

    /// <summary>
    /// Created only in threaded mode; it stays null in no-thread mode.
    /// </summary>
    private EndPoint blockingEndPoint;

    // Timers used for triggering heartbeat, lazy send, buffer flush, and counter reset messages.
    private Timer lazyTimer;
    private Timer resetTimer;
    private Timer heartbeatTimer;
    private Timer noThreadFlushTimer;

    private Blocker blocker;

    private UDPRouterService routerService;

    private bool isRetransmissionEnabled;

    private DatagramQueue datagramQueue;
    private RetransmissionQueue retransmissionQueue;
    /// <summary>
    /// Static and shared by every instance; the same message object is posted on each tick.
    /// </summary>
    private static HeapMessage heartbeatTimerMessage = CreateHeartbeatTimerMessage();
    private static HeapMessage lazyTimerMessage = CreateLazyTimerMessage();
    private static HeapMessage noThreadFlushTimerMessage = CreateNoThreadFlushTimerMessage();
    private static HeapMessage resetTimerMessage = CreateResetTimerMessage();
    /// <summary>
    /// Placeholders for requested datagrams that fell out of DatagramQueue, keyed by sequence
    /// number and cleared by the reset timer.
    /// </summary>
    private IDictionary<int, DatagramInfo> nakDatagramMap;
    private CompartmentalizedMessageRateThrottler compartmentalizedMessageRateThrottler;

    private string multicastGroup;
    private int port;

    private TalraLin application;

    /// <summary>
    /// Volatile and set on first use in InternalWrite to blockingEndPoint.
    /// </summary>
    private volatile EndPoint endPoint;

    #endregion

    #region Construction

    /// <summary>
    /// The order matters: the queues and throttler exist before the Blocker thread starts. The URL
    /// is parsed before CreateSocket, which uses its group, port and MTU. In no-thread mode
    /// CreateSocket runs inline and blocks the constructor until the router replies. An invalid URL
    /// throws after the component has been registered and the blocking end point created.
    /// </summary>
    public UdpTransmitter(TalraLin application, Settings settings)
    {
      this.application = application;
      application.ManagedEndPoint.Component = this;

      routerService = (UDPRouterService)application.RouterService;

      this.settings = settings;

      // Example: the default 65538 & 65535 = 2, threaded unbuffered write with aggressive flush; a
      // mode of 1 runs without a thread.
      writeMode = settings.multicastMode & Settings.MULTICAST_MODE_TYPE_MASK;
      useBlockingThread = (1 != writeMode);
      useAggressiveFlush = (0 != (settings.multicastMode & Settings.MULTICAST_MODE_AGGRESSIVE_FLUSH));
      maximumTransmissionUnitSize = Constants.DefaultMaximumTransmissionUnitSize;
      isRetransmissionEnabled = settings.retransmission.maxDatagramQueueSize > 0;

      datagramQueue = new DatagramQueue(settings.retransmission.maxDatagramQueueSize);
      retransmissionQueue = new RetransmissionQueue(settings.retransmission.maxDatagramQueueSize);
      nakDatagramMap = new Dictionary<int, DatagramInfo>();
      compartmentalizedMessageRateThrottler = new CompartmentalizedMessageRateThrottler(settings.retransmission.datagramsPerSecond, 10);

      if (useBlockingThread)
      {
        blockingEndPoint = new EndPoint(0);
      }
      
      GetMulticastInfo(settings.serviceAccessPoint.Url);

      blocker = new Blocker(this);

      if (useBlockingThread)
      {
        new Thread(blocker.Run).Start();
      }

      CreateSocket();

      // Due time 0, so the first lazy tick fires immediately, then every 1000 ms.
      lazyTimer = new Timer((s) =>
      {
          ProcessLazyTimer();
      }, "", 0, LazyTimerPeriod);

      // Adding a day and subtracting the hours, minutes and seconds gives the next local midnight,
      // keeping the milliseconds. Example: at 14:30:15.250 the first reset is due in 9h29m45s =
      // 34,185,000 ms, then repeats every Constants.ResetMilliseconds.
      DateTime expireTime = DateTime.Now;

      DateTime resetTime = DateTime.Now;
      resetTime += new TimeSpan(1, 0, 0, 0);
      resetTime = resetTime.AddHours(-resetTime.Hour);
      resetTime = resetTime.AddMinutes(-resetTime.Minute);
      resetTime = resetTime.AddSeconds(-resetTime.Second);
      resetTimer = new Timer((s) =>
      {
          ProcessResetTimer();
      }, "", (int)(resetTime - expireTime).TotalMilliseconds, Constants.ResetMilliseconds);

      // Due time 0, so a heartbeat datagram is sent at startup and then every heartbeatInterval
      // ms.
      if (settings.heartbeatInterval != 0)
      {
        heartbeatTimer = new Timer((s) =>
        {
          ProcessHeartbeatTimer();
        }, "", 0, settings.heartbeatInterval);
      }

      // Only no-thread mode needs this timer; in threaded mode Run flushes on its own timeout.
      if (!useBlockingThread)
      {
        noThreadFlushTimer = new Timer((s) =>
        {
          ProcessNoThreadFlushTimer();
        }, "", 0, Constants.NoThreadFlushTimerPeriod);
      }
    }

    /// <summary>
    /// The URL protocol must be "sbd". Its location becomes the multicast group and its port the
    /// port. An "mtu" parameter overrides the default, so "mtu=1400" gives 1400 and a non-numeric
    /// value throws InvalidFormat. Other parameters are ignored.
    /// </summary>
    private void GetMulticastInfo(string urlString)
    {
      Url url = new Url();
      StatusCode statusCode = url.Parse(urlString);
      if (statusCode != StatusCode.StatusCodeSuccess)
      {
        throw new MiddlewareException(statusCode);
      }

      if (url.Protocol != "sbd")
      {
        throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
      }

      multicastGroup = url.Location;
      port = url.Port;

      maximumTransmissionUnitSize = Constants.DefaultMaximumTransmissionUnitSize;
      foreach (string key in url.ParameterMap.Keys)
      {
        string value = url.ParameterMap[key];
        switch (key)
        {
          case "mtu":
            try
            {
              maximumTransmissionUnitSize = int.Parse(value);
            }
            catch (FormatException)
            {
              throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }
            break;
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Disposes every timer, then posts shutdown so the Run thread stops after handling messages
    /// already queued; in no-thread mode only the timers are stopped.
    /// </summary>
    public void Shutdown()
    {
      if (lazyTimer != null)
      {
        lazyTimer.Dispose();
        lazyTimer = null;
      }

      if (resetTimer != null)
      {
        resetTimer.Dispose();
        resetTimer = null;
      }

      if (heartbeatTimer != null)
      {
        heartbeatTimer.Dispose();
        heartbeatTimer = null;
      }

      if (noThreadFlushTimer != null)
      {
        noThreadFlushTimer.Dispose();
        noThreadFlushTimer = null;
      }

      if (useBlockingThread)
      {
        HeapMessage shutdownMessage = new HeapMessage();
        shutdownMessage.MessageType = Constants.ShutdownMessageType;
        blockingEndPoint.PostMessage(shutdownMessage);
      }
    }

    /// <summary>
    /// A null message is ignored. The message type is overwritten, so the HeapMessage itself
    /// carries the critical or non-critical marking to the Run thread.
    /// </summary>
    private void InternalWrite(HeapMessage heapMessage, bool isCriticalData)
    {
      if (endPoint == null)
      {
        endPoint = blockingEndPoint;
      }

      if (heapMessage == null)
      {
        return;
      }

      heapMessage.MessageType = isCriticalData
        ? MessageConstants.CriticalPostMessageType
        : MessageConstants.NonCriticalPostMessageType;
      endPoint.PostMessage(heapMessage);
    }

    /// <summary>
    /// In threaded mode the open request is queued to the Run thread; otherwise it is processed
    /// inline, blocking until the router answers.
    /// </summary>
    private void CreateSocket()
    {
      HeapMessage createSocketMessage = new HeapMessage();
      createSocketMessage.MessageType = Constants.SocketOpenMessageType;

      if (useBlockingThread)
      {
        blockingEndPoint.PostMessage(createSocketMessage);
      }
      else
      {
        blocker.ProcessMessage(createSocketMessage, TickCount);
      }
    }

    #endregion

    #region Write methods

    /// <summary>
    /// Messages written without a flag are treated as critical.
    /// </summary>
    public void Write(byte[] message, int length)
    {
      Write(message, length, true);
    }

    /// <summary>
    /// Threaded mode queues the message; no-thread mode appends it on the caller's thread and then
    /// drains any throttled retransmissions.
    /// </summary>
    public void Write(byte[] message, int length, bool isCriticalData)
    {
      if (useBlockingThread )
      {
        InternalWrite(new HeapMessage(message, length), isCriticalData);
      }
      else
      {
        blocker.ProcessDataMessage(new HeapMessage(message, length), TickCount, isCriticalData);
        blocker.ProcessRetransmissionQueue();
      }
    }

    /// <summary>
    /// In threaded mode a flush message is posted only for unbuffered-write or aggressive flush;
    /// otherwise Run's timeout flush handles it. In no-thread mode the open datagram is sent if
    /// aggressive flush is on or its timeout has elapsed, and throttled retransmissions are drained
    /// either way.
    /// </summary>
    public void Flush()
    {
      bool shouldAggressiveFlush = useAggressiveFlush;
      if (useBlockingThread)
      {
        HeapMessage flushMessage = null;
        if (Settings.MULTICAST_MODE_UNBUFFERED_WRITE == writeMode || shouldAggressiveFlush)
        {
          flushMessage = new HeapMessage();
          flushMessage.MessageType = Constants.FlushMessageType;
        }

        if (flushMessage != null)
        {
          blockingEndPoint.PostMessage(flushMessage);
        }
      }
      else
      {
        if (blocker.IsDatagramBeingBuilt())
        {
          long tickCount = TickCount;
          if (shouldAggressiveFlush || blocker.ShouldFlush(tickCount))
          {
            blocker.Flush(tickCount);
          }
        }

        blocker.ProcessRetransmissionQueue();
      }
    }

    #endregion

    #region Timer message creation and processing

    /// <summary>
    /// The timer id rides in the source port id, which Blocker.OnTimer switches on.
    /// </summary>
    private static HeapMessage CreateHeartbeatTimerMessage()
    {
      HeapMessage heapMessage = new HeapMessage();
      heapMessage.SetSourceAddress(0, TimerIdHeartbeat);
      heapMessage.MessageType = MessageConstants.AlarmClockMessageType;
      return heapMessage;
    }

    private static HeapMessage CreateLazyTimerMessage()
    {
      HeapMessage heapMessage = new HeapMessage();
      heapMessage.SetSourceAddress(0, TimerIdLazy);
      heapMessage.MessageType = MessageConstants.AlarmClockMessageType;
      return heapMessage;
    }

    private static HeapMessage CreateNoThreadFlushTimerMessage()
    {
      HeapMessage heapMessage = new HeapMessage();
      heapMessage.SetSourceAddress(0, TimerIdNoThreadFlush);
      heapMessage.MessageType = MessageConstants.AlarmClockMessageType;
      return heapMessage;
    }

    private static HeapMessage CreateResetTimerMessage()
    {
      HeapMessage heapMessage = new HeapMessage();
      heapMessage.SetSourceAddress(0, TimerIdReset);
      heapMessage.MessageType = MessageConstants.AlarmClockMessageType;
      return heapMessage;
    }

    /// <summary>
    /// Timer callbacks post instead of calling Blocker. In no-thread mode the message goes to the
    /// application end point, which delivers it to OnMessage and then to blocker.OnTimer.
    /// </summary>
    private void ProcessHeartbeatTimer()
    {
      if (useBlockingThread)
      {
        blockingEndPoint.PostMessage(heartbeatTimerMessage);
      }
      else
      {
        application.ManagedEndPoint.EndPoint.PostMessage(heartbeatTimerMessage);
      }
    }

    private void ProcessNoThreadFlushTimer()
    {
      if (useBlockingThread)
      {
        blockingEndPoint.PostMessage(noThreadFlushTimerMessage);
      }
      else
      {
        application.ManagedEndPoint.EndPoint.PostMessage(noThreadFlushTimerMessage);
      }
    }

    private void ProcessResetTimer()
    {
      if (useBlockingThread)
      {
        blockingEndPoint.PostMessage(resetTimerMessage);
      }
      else
      {
        application.ManagedEndPoint.EndPoint.PostMessage(resetTimerMessage);
      }
    }

    private void ProcessLazyTimer()
    {
      if (useBlockingThread)
      {
        blockingEndPoint.PostMessage(lazyTimerMessage);
      }
      else
      {
        application.ManagedEndPoint.EndPoint.PostMessage(lazyTimerMessage);
      }
    }

    #endregion

    #region IComponent Implementations

    /// <summary>
    /// Responses and requests are acknowledged without any action.
    /// </summary>
    StatusCode IComponent.OnResponse(HeapMessage message)
    {
      return StatusCode.StatusCodeSuccess;
    }

    StatusCode IComponent.OnRequest(HeapMessage message)
    {
      return StatusCode.StatusCodeSuccess;
    }

    #endregion

    /// <summary>
    /// In threaded mode, back-channel and UDP data messages are forwarded to the Run thread;
    /// otherwise they are handled inline. Alarm messages call blocker.OnTimer on the delivering
    /// thread in both modes.
    /// </summary>
    StatusCode IComponent.OnMessage(HeapMessage heapMessage)
    {
      switch (heapMessage.MessageType)
      {
        case MessageConstants.IndicatePostMessageType:
          if (useBlockingThread)
          {
            blockingEndPoint.PostMessage(heapMessage);
          }
          else
          {
            blocker.ProcessReceivedDataMessage(heapMessage);
          }
          break;
        case IndicationConstants.UdpDataIndicationMessageType:
          if (useBlockingThread)
          {
            blockingEndPoint.PostMessage(heapMessage);
          }
          else
          {
            blocker.ProcessMessage(heapMessage, TickCount);
          }
          break;
        case MessageConstants.AlarmClockMessageType:
          blocker.OnTimer(heapMessage);
          break;
      }
      return StatusCode.StatusCodeSuccess;
    }
  }
}
