/*
 * Reconnect policy that keeps retrying with the same connect parameters and never switches server.
 * The two delays are only stored here and handed back through the properties.
 */
using BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Reconnects
{
    public class ReconnectPolicyRetry : IReconnectPolicy
    {
        private readonly ConnectParameters reconnectParameters;
        private readonly int breakReconnectTimeout;
        private readonly int connectionFailedReconnectTimeout;

        public ReconnectPolicyRetry(ConnectParameters reconnectParameters, int breakReconnectTimeout, int connectionFailedReconnectTimeout)
        {
            this.reconnectParameters = reconnectParameters;
            this.breakReconnectTimeout = breakReconnectTimeout;
            this.connectionFailedReconnectTimeout = connectionFailedReconnectTimeout;
        }

        /// <summary>
        /// Defaults: no delay after a break, and 5000 ms after a failed connect.
        /// </summary>
        public ReconnectPolicyRetry(ConnectParameters connectParameters) : this(connectParameters, 0, 5000)
        {
        }


        #region IReconnectPolicy Members

        public void OnConnect()
        {
        }

        /// <summary>
        /// Every status code leads to a retry, because the code is not examined.
        /// </summary>
        public bool OnConnectFailed(StatusCode errorCode)
        {
            return true;
        }

        public bool OnBreak()
        {
            return true;
        }

        public ConnectParameters ReconnectParameters
        {
            // Returns the object given at construction, unchanged, so each retry goes to the same
            // URL.
            get { return reconnectParameters; }
        }

        public int BreakReconnectTimeout
        {
            get { return breakReconnectTimeout; }
        }

        public int ConnectFailedReconnectTimeout
        {
            get { return connectionFailedReconnectTimeout; }
        }

        public string CurrentUrl
        {
            get
            {
                // This policy never changes the URL, so the value reported here is the one it
                // started with.
                return reconnectParameters.Url;
            }
        }

        #endregion
    }
}
