namespace BriroVio.Middleware.Service
{
	/// <summary>
	/// Summary description for HttpTunnelingProperties.
	/// </summary>
	public class HttpTunnelingProperties
	{
		/// <summary>
		/// Protocol identifiers for HTTP and HTTPS tunnelling in dual mode.
		/// </summary>
		public const string HttpTunnelProtocolDual = "t2";
		public const string HttpsTunnelProtocolDual = "t2s";
	}
}
