using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.System
{
    /// <summary>
    /// Messages that the monitor service publishes on the monitored end point.
    /// </summary>
    public enum ProtocolMessages
    {
        SystemStateMessage = MiddlewareMessageTypes.MonitorMessageSystemState,
        EndPointStatsMessage = MiddlewareMessageTypes.MonitorMessageEndpointStats
    }

    public enum TimeoutMessages
    {
        Timeout = MiddlewareMessageTypes.TimerMessageOnTimer
    }

    /// <summary>
    /// The ping request that the monitor service sends to the monitored end point, which answers it.
    /// </summary>
    public enum EndPointDefinedMessages
    {
        EndPointData = (MiddlewareMessageTypes.MessageClassMonitor << 8) + 1
    }

    public enum RequestAttributes
    {
        ServiceRequestData = RequestId.AttributeOn
    }
}
