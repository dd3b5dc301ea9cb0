/*
 * Static logging calls go through one replaceable ILogger, which by default writes to
 * System.Diagnostics.Trace.
 */
namespace BriroVio.Middleware.Misc
{
	#region Default logger

	internal class DefaultLogger : ILogger
	{
		public void TraceInformation(string s)
		{
			global::System.Diagnostics.Trace.TraceInformation(s);
		}

		public void TraceError(string s)
		{
			global::System.Diagnostics.Trace.TraceError(s);
		}

		public void TraceWarning(string s)
		{
			global::System.Diagnostics.Trace.TraceWarning(s);
		}

		public void WriteLine(string s)
		{
			global::System.Diagnostics.Trace.WriteLine(s);
		}
	}
	#endregion Default logger

	public class LoggerHelper
	{
		/// <summary>
		/// Shared by every caller; each call uses whichever logger was assigned last.
		/// </summary>
		private static ILogger logger = new DefaultLogger();

		public static ILogger Logger
		{
			get { return logger; }
			// The static methods call through this value without a null check, so it must not be
			// null.
			set { logger = value; }
		}

		public static void TraceInformation(string s)
		{
			logger.TraceInformation(s);
		}

		public static void TraceError(string s)
		{
			logger.TraceError(s);
		}

		public static void TraceWarning(string s)
		{
			logger.TraceWarning(s);
		}

		public static void WriteLine(string s)
		{
			logger.WriteLine(s);
		}
	}
}
