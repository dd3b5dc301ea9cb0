using BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Reconnects
{
    /// <summary>
    /// Decides whether and where ContentGatewayClient reconnects after a break or a failed connect.
    /// </summary>
    public interface IReconnectPolicy
    {
        void OnConnect();
        bool OnConnectFailed(StatusCode errorCode);
        bool OnBreak();
        ConnectParameters ReconnectParameters { get; }
        int BreakReconnectTimeout { get; }
        int ConnectFailedReconnectTimeout { get; }
        string CurrentUrl { get; }
    }
}
