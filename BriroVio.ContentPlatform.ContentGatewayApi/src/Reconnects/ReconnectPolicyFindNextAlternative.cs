/*
 * Reconnect policy that walks through a list of service instances in order and requests a retry
 * after every break and every failed connect. Each failure moves the index one step forward and
 * wraps at the end. ReconnectParameters writes the first access-point URL of the selected instance
 * into the one ConnectParameters object given at construction. Until the first failure the index
 * is 0, so the first instance is used.
 */
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Reconnects
{
    public class ReconnectPolicyFindNextAlternative : IReconnectPolicy
    {
        private readonly ConnectParameters reconnectParameters;
        private readonly int breakReconnectTimeout;
        private readonly int connectionFailedReconnectTimeout;

        private readonly IList<ServiceInstance> serviceInstanceList;
        /// <summary>
        /// Index of the current instance. Only failures change it, so a successful connect stays on
        /// the server that answered.
        /// </summary>
        private int serviceIndex;

        public ReconnectPolicyFindNextAlternative(IList<ServiceInstance> serviceInstanceList, ConnectParameters reconnectParameters, int breakReconnectTimeout,
                                                  int connectionFailedReconnectTimeout)
        {
            this.serviceInstanceList = serviceInstanceList;
            this.reconnectParameters = reconnectParameters;
            this.breakReconnectTimeout = breakReconnectTimeout;
            this.connectionFailedReconnectTimeout = connectionFailedReconnectTimeout;
        }

        /// <summary>
        /// Defaults: reconnect immediately after a break, and after 5000 ms after a failed connect.
        /// </summary>
        public ReconnectPolicyFindNextAlternative(IList<ServiceInstance> serviceInstanceList, ConnectParameters connectParameters) : this(serviceInstanceList,
                                                                                                                                          connectParameters,
                                                                                                                                          0, 5000)
        {
        }


        private int NextServiceIndex
        {
            get
            {
                // Example with 3 instances: index 2 gives 3 % 3 = 0, which wraps back to the first
                // instance. An empty list makes the modulo throw DivideByZeroException.
                int nextServiceIndex = serviceIndex + 1;
                return nextServiceIndex % serviceInstanceList.Count;
            }
        }

        #region IReconnectPolicy Members

        /// <summary>
        /// There is nothing to reset on success, and the index stays where it is.
        /// </summary>
        public void OnConnect()
        {
        }

        public bool OnConnectFailed(StatusCode errorCode)
        {
            serviceIndex = NextServiceIndex;
            return true;
        }

        public bool OnBreak()
        {
            serviceIndex = NextServiceIndex;
            return true;
        }

        public ConnectParameters ReconnectParameters
        {
            get
            {
                // This changes the shared parameters object in place, so anyone holding it sees
                // the new URL. Only the first access point of each instance is ever used.
                reconnectParameters.Url = serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url;
                return reconnectParameters;
            }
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
                // Reads the same entry as ReconnectParameters but does not touch the parameters
                // object.
                return serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url;
            }
        }

        #endregion
    }
}
