/*
 * Writes a list of strings as a little-endian unsigned count followed by each string in order, and
 * reads that same layout back. Deserialize appends to the caller's list, so existing entries are
 * kept unless clearResponseBlockList is true.
 */
namespace BriroVio.Middleware.Service
{
    using BriroVio.Middleware.BrivaTec;
using global::System;
using global::System.Collections.Generic;

    public class ProcessorInfoListSerializer
    {
        public static void Deserialize(MessageValidator messageValidator, IList<string> list, bool clearResponseBlockList)
        {
            // The count is read before the list is cleared, and a count of zero adds nothing.
            long descriptorsNumber = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            if (clearResponseBlockList) 
            {
                list.Clear();
            }

            for (int i = 0; i < descriptorsNumber; i++) 
            {
                string descriptor = messageValidator.ValidateString();
                list.Add(descriptor);
            }
        }

        public static void Serialize(MessageBuilder messageBuilder, IList<string> list)
        {
            // The count is cast to UInt32 to match the unsigned count that Deserialize reads.
            messageBuilder.AppendUInt((UInt32)list.Count, Endian.EndianLittle);
            foreach (string descriptor in list) 
            {
                messageBuilder.AppendString(descriptor);
            }
        }
    }

}
