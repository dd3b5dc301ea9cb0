/*
 * Reconnect policy that picks a random service instance after every break and every failed
 * connect, and always requests a retry. The chosen index stays until the next failure.
 * ReconnectParameters copies the first access-point URL of that instance into the single
 * ConnectParameters object given at construction. Before any failure the index is 0, so the first
 * instance is used.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Reconnects
{
    public class ReconnectPolicyFindRandomAlternative : IReconnectPolicy
    {
        private readonly ConnectParameters reconnectParameters;
        private readonly int breakReconnectTimeout;
        private readonly int connectionFailedReconnectTimeout;

        private readonly IList<ServiceInstance> serviceInstanceList;
        /// <summary>
        /// Index of the current instance. It is replaced only on a failure.
        /// </summary>
        private int serviceIndex;

        public ReconnectPolicyFindRandomAlternative(IList<ServiceInstance> serviceInstanceList, ConnectParameters reconnectParameters, int breakReconnectTimeout,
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
        public ReconnectPolicyFindRandomAlternative(IList<ServiceInstance> serviceInstanceList, ConnectParameters connectParameters) : this(serviceInstanceList,
                                                                                                                                          connectParameters,
                                                                                                                                          0, 5000)
        {
        }


        private int NextServiceIndex
        {
            get
            {
                // Next(Count) returns a value from 0 to Count-1, so the pick can land on the
                // server that just failed. An empty list gives Next(0) = 0, and the later list
                // lookup then throws.
                Random random = new Random();
                return random.Next(serviceInstanceList.Count);
            }
        }

        #region IReconnectPolicy Members

        /// <summary>
        /// Nothing to reset on success. The server that connected stays selected.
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
                // This overwrites the URL in the shared parameters object, using only the first
                // access point of the chosen instance.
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
                // Reads the same entry as ReconnectParameters without changing the parameters
                // object.
                return serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url;
            }
        }

        #endregion
    }
}
