/*
 * Watches one endpoint by pinging it on a fast timer and, on a slower timer, publishes system and
 * endpoint statistics to it. Each timer tick posts a prebuilt Timeout message. OnMessage hands
 * that message to OnTimer, which uses the source port id to pick the ping step or the reporting
 * step. A ping reply arrives through OnResponse and updates the peak round-trip time. The
 * reporting step reads and then clears that peak. Only one ping is ever in flight, and
 * StartMonitoring must run before anything happens; Terminate stops both timers.
 */
using System;
using System.Diagnostics;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;

namespace BriroVio.Middleware.SystemMonitor
{
    /// <summary>
    /// Tracks the single reusable ping: whether it is awaiting a reply, when it was sent in
    /// Stopwatch ticks, and the peak round trip in seconds since the last report.
    /// </summary>
    public class EndPointPing
    {
        public bool IsOutstanding = false;
        public HeapMessage HeapMessage = null;
        public Int64 StartTimeStamp = 0;
        public double LastPingTime = 0;
    }

    public class MonitorService : Service.Service
    {
        private const int EndpointMonitorTimerDelay = 500;
        private const int ReportingTimerDelay = 5000;
        private const int EndpointMonitorTimerId = 1;
        private const int ReportingTimerId = 2;

        /// <summary>
        /// Timers are not created here, so the service stays idle until StartMonitoring is called.
        /// </summary>
        public MonitorService(TalraLin application, EndPoint endPointToMonitor) : base(application.ApplicationId)
        {
            this.application = application;
            this.endPointToMonitor = endPointToMonitor;
        }

        public void StartMonitoring(MonitorServiceSettings monitorServiceSettings)
        {
            // The ping timer first fires after the 5000 ms reporting delay and then every 500 ms.
            // It posts a message rather than doing the work inside the timer callback.
            endPointMonitorTimer = new global::System.Threading.Timer((s) => EndPoint.PostMessage(endpointMonitorTimerMessage), "", ReportingTimerDelay, EndpointMonitorTimerDelay);
            long reportingTimerPeriod = ReportingTimerDelay;
            // Without settings, or with StatsTimer 0, statistics are reported every 5000 ms. For
            // example, StatsTimer 10000 gives one report every 10 seconds, with the first report
            // after the same 10 seconds.
            if (monitorServiceSettings != null && monitorServiceSettings.StatsTimer != 0)
            {
                reportingTimerPeriod = monitorServiceSettings.StatsTimer;
            }
            reportingTimer = new global::System.Threading.Timer((s) => EndPoint.PostMessage(reportingTimerMessage), "", reportingTimerPeriod, reportingTimerPeriod);
        }

        static HeapMessage ConstructReportingTimerMessage() 
        {
            HeapMessage heapMessage = new BriroVio.Middleware.System.HeapMessage();
            // The timer id goes into the source address so OnTimer can tell the two timers apart
            // by SourcePortId.
            heapMessage.SetSourceAddress(0, ReportingTimerId);
            heapMessage.MessageType = (int)TimeoutMessages.Timeout;
            return heapMessage;
        }

        static HeapMessage ConstructEndpointMonitorTimerMessage() 
        {
            HeapMessage heapMessage = new BriroVio.Middleware.System.HeapMessage();
            heapMessage.SetSourceAddress(0, EndpointMonitorTimerId);
            heapMessage.MessageType = (int)TimeoutMessages.Timeout;
            return heapMessage;
        }

        public override StatusCode OnMessage(HeapMessage message)
        {
            Int32 myMessageType = message.MessageType;

            if ((Int32)TimeoutMessages.Timeout == myMessageType)
            {
                OnTimer(message);
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// A source port id that matches neither timer is ignored.
        /// </summary>
        private void OnTimer(HeapMessage message)
        {
            switch (message.SourcePortId)
            {
                case EndpointMonitorTimerId:
                    ProcessPingTimer();
                    break;
                case ReportingTimerId:
                    ProcessLazyTimer();
                    break;
            }
        }

        public override StatusCode OnRequest(HeapMessage message)
        {
            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Only EndPointData responses count as ping replies; any other response is accepted and
        /// dropped.
        /// </summary>
        public override StatusCode OnResponse(HeapMessage response)
        {
            Int32 myMessageType = response.MessageType;

            if (EndPointDefinedMessages.EndPointData == (EndPointDefinedMessages)myMessageType)
            {
                ProcessEndPointPingResponse(response);
            }
            return StatusCode.StatusCodeSuccess;
        }

        public override void Terminate()
        {
            if (endPointMonitorTimer != null)
            {
                endPointMonitorTimer.Dispose();
                endPointMonitorTimer = null;
            }
            if (reportingTimer != null)
            {
                reportingTimer.Dispose();
                reportingTimer = null;
            }
        }

        private void ProcessPingTimer()
        {
            // Statistics are refreshed on every 500 ms tick, even when the method then returns
            // because a ping is still outstanding.
            endPointToMonitor.GetStats(stats);
            if (endPointPing.IsOutstanding)
            {
                return;
            }
            // The ping message is built once and reused. Its request attributes are set again
            // before every send, not only when it is first built.
            if (endPointPing.HeapMessage == null)
            {
                endPointPing.HeapMessage = new HeapMessage();
                RequestId endPointPingRequestId = new RequestId();
                endPointPing.HeapMessage.SetSourceAddress(EndPoint.Id, 0);
                endPointPing.HeapMessage.RequestId = endPointPingRequestId;
                endPointPing.HeapMessage.MessageType = (int)EndPointDefinedMessages.EndPointData;
            }
            endPointPing.HeapMessage.RequestId.Attributes = (byte)RequestAttributes.ServiceRequestData;
            endPointPing.StartTimeStamp = global::System.Diagnostics.Stopwatch.GetTimestamp();
            endPointPing.IsOutstanding = true;
            endPointToMonitor.PostMessage(endPointPing.HeapMessage);
        }

        private void ProcessEndPointPingResponse(HeapMessage response)
        {
            Int64 timeStamp = Stopwatch.GetTimestamp();
            // A reply with no ping outstanding is logged and ignored, so the timing is not
            // corrupted.
            if (!endPointPing.IsOutstanding)
            {
                LoggerHelper.TraceWarning(String.Format("Received invalid ping response for endpoint id {0}", endPointToMonitor.Id));
                return;
            }
            endPointPing.IsOutstanding = false;
            // Stopwatch ticks are divided by the tick frequency to get seconds. For example,
            // 2,500,000 ticks at 10,000,000 ticks per second is 0.25 s.
            double myPingTimeInSeconds = (double)(timeStamp - endPointPing.StartTimeStamp) / stopwatchFrequency;

            // We want to report the max peakPingTime
            if (myPingTimeInSeconds > endPointPing.LastPingTime)
            {
                endPointPing.LastPingTime = myPingTimeInSeconds;
            }
        }

        private void ProcessLazyTimer()
        {
            PublishSystemStats();
            PublishEndPointStats();
        }

        private void PublishSystemStats()
        {
            SystemMonitorStats systemStats = systemMonitor.Stats;
            messageBuilder.Reset();
            SystemStateMessage.Serialize(messageBuilder, systemStats.CpuUsageList, systemStats.DiskInfoList);
            HeapMessage heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, emptyRequestId, (Int32)ProtocolMessages.SystemStateMessage, false);
            endPointToMonitor.PostMessage(heapMessage);
        }

        private void PublishEndPointStats()
        {
            endPointToMonitor.GetStats(stats);
            double pingTimeInSeconds = 0.0;
            if (endPointPing.IsOutstanding)
            {
                // A ping that is still unanswered counts with its age so far. If it was sent 3.2 s
                // ago and the peak is 0.4 s, 3.2 s is reported.
                double myPingTimeInSeconds = ((double)(Stopwatch.GetTimestamp() - endPointPing.StartTimeStamp)) / stopwatchFrequency;
                pingTimeInSeconds = Math.Max(myPingTimeInSeconds, endPointPing.LastPingTime);
            }
            else
            {
                pingTimeInSeconds = endPointPing.LastPingTime;
            }
            // Clearing the peak makes each report cover only its own interval.
            endPointPing.LastPingTime = 0.0;
            messageBuilder.Reset();
            try
            {
                EndPointStatsMessage.Serialize(messageBuilder, endPointToMonitor, stats, pingTimeInSeconds);
                // The counters are reset only after serialization succeeds. If serialization
                // throws, the error is logged, the counters carry over into the next report, but
                // the peak has already been cleared.
                stats.Reset();
                HeapMessage heapMessage;
                // Without a factory on the application, the message is built straight from the
                // builder's buffer. With a factory, an allocated message is filled with the type,
                // the payload, the empty request id and a success status.
                if (application.HeapMessageFactory == null)
                {
                    heapMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, RequestId.GenerateEmptyRequestId(), EndPointStatsMessage.MessageType, false);
                }
                else
                {
                    heapMessage = application.HeapMessageFactory.CreateHeapMessage(EndPointStatsMessage.MessageType, messageBuilder.Length);
                    heapMessage.MessageType = EndPointStatsMessage.MessageType;
                    heapMessage.Append(messageBuilder.Message, 0, messageBuilder.Length);
                    heapMessage.RequestId = emptyRequestId;
                    heapMessage.StatusCode = StatusCode.StatusCodeSuccess;
                }
                endPointToMonitor.PostMessage(heapMessage);
            }
            catch (MiddlewareException ex)
            {
                LoggerHelper.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// These messages are static, so every MonitorService instance shares one pair and reposts
        /// them on each tick.
        /// </summary>
        private static HeapMessage endpointMonitorTimerMessage = ConstructEndpointMonitorTimerMessage();
        private static HeapMessage reportingTimerMessage = ConstructReportingTimerMessage();
        private global::System.Threading.Timer endPointMonitorTimer;
        private global::System.Threading.Timer reportingTimer;
        private EndPoint endPointToMonitor;
        private TalraLin application;
        /// <summary>
        /// Cached so every conversion from ticks to seconds uses the same frequency.
        /// </summary>
        private long stopwatchFrequency = Stopwatch.Frequency;
        private EndPointPing endPointPing = new EndPointPing();
        private EndPointStats stats = new EndPointStats();
        private BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder = new BrivaTec.MessageBuilder();
        private SystemMonitor systemMonitor = new SystemMonitor();
        private RequestId emptyRequestId = new RequestId();
    }

    public class MonitorServiceSettings
    {
        /// <summary>
        /// Reporting period in milliseconds; 0 selects the 5000 ms default.
        /// </summary>
        public int StatsTimer;
    }
}
