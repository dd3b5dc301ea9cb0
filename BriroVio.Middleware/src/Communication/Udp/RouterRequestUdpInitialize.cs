/*
 * Carries the parameters of a UDP initialize request. Serialize appends them to a MessageBuilder
 * in a fixed order, and Deserialize reads them back from a HeapMessage into public fields in that
 * same order, so the two methods must change together. RouterRequestUdpStart only names the
 * message type of the follow-up read request.
 */
using System.Net.Sockets;

using BriroVio.Middleware.System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Communication.Udp
{
	/// <summary>
	/// Router.Request.Udp.Initiatlize container, serialize and deserialize definitions.
	/// </summary>
	public class RouterRequestUdpInitialize
	{
		public const int MessageType = MiddlewareMessageTypes.RouterRequestUserUdpInit;

		/// <summary>
		/// Serializes the message into the messageBuilder.
		/// </summary>
		public static void Serialize(MessageBuilder messageBuilder, string address, int port, int rxBufferSize, int txBufferSize, int ttl, string multicastGroup, int groupPort)
		{
			// Field order here is the wire layout: address, four little-endian ints, the group
			// string, then the group port; Deserialize depends on it.
			messageBuilder.AppendString(address);
			messageBuilder.AppendInt(port, Endian.EndianLittle);
			messageBuilder.AppendInt(rxBufferSize, Endian.EndianLittle);
			messageBuilder.AppendInt(txBufferSize, Endian.EndianLittle);
			messageBuilder.AppendInt(ttl, Endian.EndianLittle);
			messageBuilder.AppendString(multicastGroup);
			messageBuilder.AppendInt(groupPort, Endian.EndianLittle);
		}


		/// <summary>
		/// Deserializes the message. 
		/// </summary>
		public void Deserialize(HeapMessage message)
		{
			MessageValidator messageValidator = new MessageValidator(message.Message, message.Length);
			address = messageValidator.ValidateString();

			// The same onOffset is passed by reference through all five integer reads, while the
			// two string reads do not take it.
			int onOffset = 0;
			port = messageValidator.ValidateSignedBinaryIntegralInt(Endian.EndianLittle, ref onOffset);
			rxBufferSize = messageValidator.ValidateSignedBinaryIntegralInt(Endian.EndianLittle, ref onOffset);
			txBufferSize = messageValidator.ValidateSignedBinaryIntegralInt(Endian.EndianLittle, ref onOffset);
			ttl = messageValidator.ValidateSignedBinaryIntegralInt(Endian.EndianLittle, ref onOffset);
			multicastGroup = messageValidator.ValidateString();
			groupPort = messageValidator.ValidateSignedBinaryIntegralInt(Endian.EndianLittle, ref onOffset);
		}

		public string address;
		public int port;
		public int rxBufferSize;
		public int txBufferSize;
		public int ttl;
		public string multicastGroup;
		public int groupPort;
	} // end: class RouterRequestUdpInitialize

	/// <summary>
	/// Router.Request.Udp.StartRead: starts reading from the socket opened by the initialize request.
	/// </summary>
	public class RouterRequestUdpStart
	{
		public const int MessageType = MiddlewareMessageTypes.RouterMessageUserUdpRead;
	}
}
