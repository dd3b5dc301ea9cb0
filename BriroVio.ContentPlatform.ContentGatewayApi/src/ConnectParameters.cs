using System;

using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	/// <summary>
	/// Provides initializing information required when logging on to a CMA.
	/// </summary>
	public class ConnectParameters
	{
		/// <summary>
		/// No logon flags.
		/// </summary>
		public const long LogonFlagNone = 0;
		/// <summary>
		/// Disconnect existing client.
		/// </summary>
		public const long LogonFlagDisconnectExisting = 1;
		/// <summary>
		/// Validate session id.
		/// </summary>
		public const long LogonFlagValidateSessionId = 2;

		/// <summary>
		/// Created once with the object and exposed read-only, so callers change its fields in
		/// place and can never swap or null it.
		/// </summary>
		private readonly ProxyConnectionParameters proxyConnectionParameters = new ProxyConnectionParameters();

		/// <summary>
		/// Provider service identifier. Use the TaskName element of the Provider Configuration
		/// file to identify a service when multiple services are hosted in a
		/// single ProviderProcess.
		/// </summary>
		public String ServiceId;

		/// <summary>
		/// Provider URL.
		/// </summary>
		public String Url;

		/// <summary>
		/// User identifier.
		/// </summary>
		public String UserId;

		/// <summary>
		/// User password.
		/// </summary>
		public String Password;

		/// <summary>
		/// User context.
		/// </summary>
		public String UserContext;

		/// <summary>
		/// Logon flags.
		/// </summary>
		public Int64 LogonFlags;

		/// <summary>
		/// Connection parameters for the ACM proxy.
		/// </summary>
		public ProxyConnectionParameters ProxyConnectionParameters
		{
			get
			{
				// Returns the same instance every time, so edits made through it persist on these
				// parameters.
				return proxyConnectionParameters;
			}
		}

		/// <summary>
		/// Creates a new instance of <see cref="ConnectParameters"/> class.
		/// </summary>
		public ConnectParameters()
		{
			// Flags are single bits (1, 2) meant to be combined; for example, 3 asks both to
			// disconnect the existing client and to validate the session id.
			this.LogonFlags = LogonFlagNone;
		}
	}
}
