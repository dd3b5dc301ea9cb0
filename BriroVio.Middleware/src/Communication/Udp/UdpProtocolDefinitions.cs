/*
 * Holds the header lengths and the start-section bit layout of plain UDP datagrams.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication.Udp
{
	/// <summary>
	/// Class UdpProtocolDefinitions.
	/// </summary>
	class UdpProtocolDefinitions
	{
		public const int HeaderLength = 3;
		public const int MpuPaddingLength = 5;

		/// <summary>
		/// UDP datagram protocol header start section bitfields.
		/// </summary>
		public static class Start
		{
			/// <summary>
			/// Widths 4, 2, 1, 1 fill 8 bits, and version gets 2 bits here, against 1 in the SBD
			/// layouts.
			/// </summary>
			public static readonly BitField sourceMachine = new BitField(0, 4);
			public static readonly BitField version = new BitField(sourceMachine.OffsetPlusLength, 2);
			public static readonly BitField noCriticalData = new BitField(version.OffsetPlusLength, 1);
			public static readonly BitField mpuPaddedFormat = new BitField(noCriticalData.OffsetPlusLength, 1);

			public static int CurrentVersion = 0;
		}
	}
}
