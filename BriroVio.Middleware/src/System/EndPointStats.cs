/*
 * Holds an end point's current message count and two high-water marks, which EndPoint.GetStats
 * fills in. It serializes them into a versioned record, followed by an empty handle string and the
 * end point id. Reset clears the current count and the last high but keeps MessageCountHigh as the
 * peak across resets.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.System
{
	public class EndPointStats 	
	{
		public const byte currentSerializedVersion = 3; // increment if serialized data changes

        public int MessageCount;
        public int MessageCountLastHigh;
		public int MessageCountHigh;

		public override string ToString()
		{
            return "messageCount: " + MessageCount + ", messageCountLastHigh: " + MessageCountLastHigh + ", messageCountHigh: " + MessageCountHigh;
		}

		public void Serialize( MessageBuilder messageBuilder, EndPoint endPoint )
		{			
			Serialize(messageBuilder);

			messageBuilder.AppendString(""); // empty handle id

			// attach end point id
                  
			messageBuilder.AppendUShort((ushort)endPoint.Id, Endian.EndianLittle);
		}

		private void Serialize( MessageBuilder messageBuilder )
		{
			// The record is 38 bytes: a version byte, an unsigned short, three type bytes, then
			// eight 32-bit values. Only the first, second and sixth of those values carry data.
			messageBuilder.AppendByte(currentSerializedVersion, Endian.EndianLittle);
			messageBuilder.AppendUShort(1, Endian.EndianLittle);	

			const byte messageCountType = 2;
			const byte messageCountHighType = 1;
			const byte messageCountLastHighType = 0;

			messageBuilder.AppendByte(messageCountType, Endian.EndianLittle);
			messageBuilder.AppendByte(messageCountHighType, Endian.EndianLittle);
			messageBuilder.AppendByte(messageCountLastHighType, Endian.EndianLittle);

            // The values follow the order of the type bytes above: count, then high, with the last
            // high placed sixth.
            messageBuilder.AppendUInt((uint) MessageCount, Endian.EndianLittle);
            messageBuilder.AppendUInt((uint) MessageCountHigh, Endian.EndianLittle);

			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore
			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore
			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore (used to be thread count)

            messageBuilder.AppendUInt((uint) MessageCountLastHigh, Endian.EndianLittle);
			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore
			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore
			messageBuilder.AppendUInt(0, Endian.EndianLittle); // ignore (used to be thread count last high)
		}

		public void Reset()
		{
            MessageCount = 0;
            MessageCountLastHigh = 0;
		}
	}
}
