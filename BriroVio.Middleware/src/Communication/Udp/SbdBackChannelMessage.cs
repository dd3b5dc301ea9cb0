using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Communication.Udp
{
	/// <summary>
	/// Class SbdBackChannelMessage
	/// </summary>
	internal class SbdBackChannelMessage
	{
		/// <summary>
		/// Serializes this into messageBuilder.
		/// </summary>
		/// <param name="messageBuilder"></param>
		/// <param name="messageType">A message type.</param>
		public static void Serialize(MessageBuilder messageBuilder, ushort messageType)
		{
			// Written little-endian. Deserialize reads it back with the same byte order, so the
			// two must change together.
			messageBuilder.AppendUShort(messageType, Endian.EndianLittle);
		}

		/// <summary>
		/// Deserializes fields from message. Message type is already read and validated.
		/// </summary>
		/// <param name="messageValidator"></param>
		public virtual void Deserialize(MessageValidator messageValidator)
		{
			this.messageType = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
		}

		internal ushort messageType;
	}
}
