using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Communication.Udp
{
	/// <summary>
	/// Message types exchanged between the UDP components and the UDP router service.
	/// </summary>
	enum MessageTypes
	{
		UdpReceiverHoleTimer = MiddlewareMessageTypes.TimerMessageOnTimer,
		RouterRequestUdpInitialize = MiddlewareMessageTypes.RouterRequestUserUdpInit,
		RouterRequestUdpJoinMulticastGroup = MiddlewareMessageTypes.RouterRequestUserUdpMulticastJoin,
		RouterIndicationUdpData = MiddlewareMessageTypes.RouterRequestUserUdpMulticastJoin,
		RouterRequestUdpStartRead = MiddlewareMessageTypes.RouterMessageUserUdpRead,
		RouterRequestUdpSend = MiddlewareMessageTypes.UdpMessageData
	}

	/// <summary>
	/// Message types posted to the UDP transmitter.
	/// </summary>
	static class MessageConstants
	{
		public const int CriticalPostMessageType = MiddlewareMessageTypes.UdpMessageData;
		public const int NonCriticalPostMessageType = MiddlewareMessageTypes.UdpMessageNonCriticalData;
		public const int AlarmClockMessageType = MiddlewareMessageTypes.TimerMessageOnTimer;
		public const int IndicatePostMessageType = (int)MessageTypes.RouterIndicationUdpData;
		public const int SbdRetransmitRequestType = (int)SbdBackChannelMessageType.SbdMessageRetransmitRequest;
	}

	static class IndicationConstants
	{
		public const int UdpDataIndicationMessageType = MiddlewareMessageTypes.UdpMessageSingleMessage;
	}

	/// <summary>
	/// Internal message types, datagram sizes and timer periods of the UDP transmitter.
	/// </summary>
	static class Constants
	{
		public const int FlushMessageType = MiddlewareMessageTypes.UdpMessageFlush;
		public const int SocketOpenMessageType = MiddlewareMessageTypes.UdpMessageSocketOpen;
		public const int SocketCloseMessageType = MiddlewareMessageTypes.UdpMessageSocketClosed;
		public const int ShutdownMessageType = MiddlewareMessageTypes.UdpMessageShutdown;

		public const int DatagramHeader0Size = SbdProtocolDefinitions.SbdV0.HeaderLength;
		public const int DatagramHeader1Size = SbdProtocolDefinitions.SbdV1.HeaderLength;
		public const int DatagramHeader1RetransmitSize = SbdProtocolDefinitions.SbdV1.HeaderLength;
		// Each message in a datagram is preceded by its ushort length.
		public const int MessageHeaderSize = 2;
		public const int DefaultMaximumTransmissionUnitSize = SbdProtocolDefinitions.SbdDefaultMaxPayload;

		// The reset timer fires once a day, at midnight.
		public const int ResetMilliseconds = 24 * 60 * 60 * 1000;
		public const int NoThreadFlushTimerPeriod = 10;
	}

	/// <summary>
	/// Types of the messages that receivers send back to the transmitter.
	/// </summary>
	enum SbdBackChannelMessageType : ushort
	{
		SbdMessageRetransmitRequest = 1
	}
}
