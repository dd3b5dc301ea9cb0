using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	/// <summary>
	/// Conflation parameters
	/// </summary>
	public class ConflationParameters
	{
		/// <summary>
		/// An invalid conflation interval.
		/// </summary>
		public const int InvalidConflationInterval = -1;

		/// <summary>
		/// Subscription conflation type
		/// </summary>
		public ConflationType Type;
		/// <summary>
		/// Subscription conflation interval turned into ms.
		/// </summary>
		public int Interval;
		/// <summary>
		/// whether it should use dynamic conflation
		/// </summary>
		public bool ShouldEnableDynamicConflation;

		/// <summary>
		/// Creates a new instance of <see cref="ConflationParameters"/>.
		/// </summary>
		public ConflationParameters()
		{
			// Conflation stays off unless a caller picks a type.
			this.Type = ConflationType.ConflationTypeNone;
			// Starts at -1 with no conflation, so an unset interval is told apart from a real one,
			// including zero.
			this.Interval = InvalidConflationInterval;
		}
	}
}
