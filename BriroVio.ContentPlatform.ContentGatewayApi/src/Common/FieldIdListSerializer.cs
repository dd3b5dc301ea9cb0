/*
 * Writes and reads a list of field ids as a 16-bit count followed by one 16-bit value per id.
 */
using System.Collections.Generic;

using BriroVio.Middleware.Misc;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class FieldIdListSerializer
    {
        public static void Serialize(MessageBuilder messageBuilder, IList<int> fieldIdList)
        {
            // The count and each id are cast to ushort, so an id of 70000 would be written as
            // 4464.
            messageBuilder.AppendUShort((ushort)fieldIdList.Count);
            for (int i = 0; i < fieldIdList.Count; ++i)
            {
                int fieldId = fieldIdList[i];
                messageBuilder.AppendUShort((ushort)fieldId);
            }
        }             
        
        public static void Deserialize(MessageValidator messageValidator, IList<int> list, bool shouldClearContainer)
        {
            int length = messageValidator.ValidateUnsignedBinaryIntegralShort();
            // The count is read before the optional clear, and passing false appends the ids to
            // what the list already holds.
            if (shouldClearContainer)
            {
                list.Clear();
            }
            for (int i = 0; i < length; ++i)
            {
                int unsignedShort = messageValidator.ValidateUnsignedBinaryIntegralShort();
                list.Add(unsignedShort);
            }
        }
    }
}
