/*
 * Reads an 8-bit count, so at most 255 entries, then that many level bytes, appending them to a
 * list that can be cleared first.
 */
using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class PermissionLevelListSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, IList<byte> list, bool clearResponseBlockList)
        {
            int count = messageValidator.ValidateUnsignedBinaryIntegralByte();
            if (clearResponseBlockList)
            {
                list.Clear();
            }
            for (int index = 0; index < count; ++index)
            {
                byte result = messageValidator.ValidateUnsignedBinaryIntegralByte();
                list.Add(result);
            }
        }
    }
}
