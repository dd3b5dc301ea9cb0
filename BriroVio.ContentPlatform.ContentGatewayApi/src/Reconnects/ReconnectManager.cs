/*
 * Reconnects a ContentGatewayClient after a break or a failed connect. It first asks the reconnect
 * policy whether to retry, then connects either at once or after a one-shot timer delay, with the
 * delay chosen by the kind of failure. The only shared state is reconnectionTimer. Scheduling a
 * new delay disposes the earlier timer, and OnConnect disposes it too, so a successful connection
 * cancels a pending retry.
 */
using System.Threading;
using BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Reconnects
{
    internal class ReconnectManager
    {
        private readonly IReconnectPolicy reconnectPolicy;
        /// <summary>
        /// Delay in milliseconds before reconnecting after a break. Zero reconnects on the calling
        /// thread.
        /// </summary>
        private readonly int breakReconnectTimeout;
        private readonly int connectionFailedReconnectTimeout;

        /// <summary>
        /// One-shot timer holding a pending delayed reconnect. It is null when none is scheduled.
        /// </summary>
        private Timer reconnectionTimer;

        public ReconnectManager(IReconnectPolicy reconnectPolicy, int breakReconnectTimeout, int connectionFailedReconnectTimeout)
        {
            this.reconnectPolicy = reconnectPolicy;
            this.breakReconnectTimeout = breakReconnectTimeout;
            this.connectionFailedReconnectTimeout = connectionFailedReconnectTimeout;
        }

        public void OnBreak(ContentGatewayClient client)
        {
            // The policy decides whether to retry and may also move to another server here, before
            // Connect reads ReconnectParameters.
            if (reconnectPolicy.OnBreak())
            {
                HandleReconnect(client, breakReconnectTimeout);
            }
        }

        public void OnConnectFailed(ContentGatewayClient client, StatusCode statusCode)
        {
            if (reconnectPolicy.OnConnectFailed(statusCode))
            {
                HandleReconnect(client, connectionFailedReconnectTimeout);
            }
        }

        public void OnConnect(ContentGatewayClient client)
        {
            reconnectPolicy.OnConnect();

            // Disposing the timer stops a delayed reconnect that is still pending, so the client
            // that just connected is not connected again.
            if (reconnectionTimer != null)
            {
                reconnectionTimer.Dispose();
                reconnectionTimer = null;
            }
        }

        private void HandleReconnect(ContentGatewayClient client, int timeout)
        {
            // Zero means no timer: the reconnect runs now, on the caller's thread.
            if (timeout == 0)
            {
                Connect(client);
            }
            else
            {
                // Dispose any earlier timer so that its delayed reconnect does not fire as well.
                if (reconnectionTimer != null)
                {
                    reconnectionTimer.Dispose();
                    reconnectionTimer = null;
                }

                // Timeout.Infinite as the period makes the timer fire once, after timeout
                // milliseconds. The callback ignores the state argument.
                reconnectionTimer = new Timer((s) => Connect(client), "", timeout, Timeout.Infinite);
            }
        }

        private void Connect(ContentGatewayClient client)
        {
            // The parameters are read at connect time, so the policy's latest choice of server is
            // used. A zero timeout reports the outcome through the callbacks, so a failed
            // reconnect reaches OnConnectFailed and may be retried.
            ConnectParameters reconnectParams = reconnectPolicy.ReconnectParameters;
            client.Connect(reconnectParams, 0);
        }
    }
}
