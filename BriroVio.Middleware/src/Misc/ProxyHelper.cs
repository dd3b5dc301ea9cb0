using System;
using BriroVio.Middleware.System;
using System.Net;

namespace BriroVio.Middleware.Misc
{
    class ProxyHelper
    {
        /// <summary>
        /// gets information about ie proxy settings and whether
        /// the settings have been bypassed for the passed in url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="proxyHost"></param>
        /// <param name="proxyPort"></param>
        /// <returns></returns>
        internal static bool GetIEProxySettings(Url url, out string proxyHost, out int proxyPort)
        {
            // Asks the system default proxy which proxy it would use for an http URL built from
            // this host and port.
            IWebProxy systemProxy = WebRequest.DefaultWebProxy;
            Uri target = new Uri("http://" + url.Location + ":" + url.Port);
            Uri innerUri = systemProxy.GetProxy(target) ?? target;
            
            proxyHost = innerUri.Host;
            proxyPort = innerUri.Port;
            
            // GetProxy returns the destination itself, or null, when the proxy is bypassed, so
            // true means a separate proxy is to be used. This relies on the host and port text
            // matching exactly.
            return !(url.Location == innerUri.Host && url.Port == innerUri.Port);           
        }      
    }
}
