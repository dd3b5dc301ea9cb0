/*
 * Reads a 16-bit count and then that many 16-bit ids, each checked against 0 to 65535, appending
 * them to a list that may be cleared first.
 */
using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class PermissionIdListSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, IList<int> list, bool shouldClearContainer)
        {
            int count = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 65535);
            if (shouldClearContainer)
            {
                list.Clear();
            }
            for (int index = 0; index < count; ++index)
            {
                int result = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 65535);
                list.Add(result);
            }
        }
    }
}
