/*
 * Reads a 16-bit entry count, then for each entry a key string and a 32-bit unsigned size, into a
 * map that can be cleared first.
 */
using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class NewsSubscriptionMapSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, IDictionary<string, int> map, bool shouldClearContainer)
        {
            int count = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 65535);
            if (shouldClearContainer)
            {
                map.Clear();
            }
            for (int index = 0; index < count; ++index)
            {
                string key = messageValidator.ValidateString();
                long commandsSize = messageValidator.ValidateUnsignedBinaryIntegralInt();
                // The size is cast to int; with the usual dictionaries Add throws if the key is
                // already present, including a key left from an earlier call when clearing is off.
                map.Add(key, (int)commandsSize);
            }
        }
    }
}
