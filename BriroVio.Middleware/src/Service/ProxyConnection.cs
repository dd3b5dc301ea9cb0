/*
 * Holds proxy settings for a connection: host, port, an optional authorization string, user and
 * password, plus an auto-configure mode that defaults to none. It also holds the property-name
 * constants for the first five of those values.
 */
namespace BriroVio.Middleware.Service
{
	using BriroVio.Middleware.System;

	/// <summary>
	/// Summary description for ProxyConnectionParameters.
	/// </summary>
	public class ProxyConnectionParameters
	{
		public string ProxyHost;
		public int ProxyPort;
		public string ProxyAuthorization = null;
		public string ProxyUser;
		public string ProxyPassword;

		/// <summary>
		/// Starts as ProxyAutoConfigureNone unless a caller sets it.
		/// </summary>
		public ProxyAutoConfigure ProxyAutoConfigure = ProxyAutoConfigure.ProxyAutoConfigureNone;
	}

	public class ProxyConnectionProperties
	{
		public const string ProxyHostPropertyName = "melvilix.proxyHost";
		public const string ProxyPortPropertyName = "melvilix.proxyPort";
		public const string ProxyAuthorizationPropertyName = "melvilix.proxyAuthorization";
		public const string ProxyUserPropertyName = "melvilix.proxyUser";
		public const string ProxyPasswordPropertyName = "melvilix.proxyPassword";
	}
}
