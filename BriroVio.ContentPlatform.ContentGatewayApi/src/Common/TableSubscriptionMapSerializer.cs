/*
 * Reads a big-endian 16-bit count of pairs, each a 16-bit table number and a 32-bit subscription
 * id, into a dictionary keyed by table number.
 */
using System;
using System.Collections.Generic;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  internal class TableSubscriptionMapSerializer
  {
    internal static void Deserialize(MW.BrivaTec.MessageValidator messageValidator, IDictionary<int, int> map, bool shouldClearContainer)
    {
      int objectCount = messageValidator.ValidateUnsignedBinaryIntegralShort(Convert.ToUInt16(0), Convert.ToUInt16(ushort.MaxValue), MW.BrivaTec.Endian.Big);
      if(shouldClearContainer)
      {
        // Clearing follows the count read; otherwise pairs merge with existing entries.
        map.Clear();
      }

      for(int i=0; i<objectCount; ++i)
      {
        int tableNumber = messageValidator.ValidateUnsignedBinaryIntegralShort(Convert.ToUInt16(0), Convert.ToUInt16(ushort.MaxValue), MW.BrivaTec.Endian.Big);
        long subscriptionId = messageValidator.ValidateUnsignedBinaryIntegralInt(MW.BrivaTec.Endian.Big);

        // Add rejects a table number that is already present as a key.
        map.Add(tableNumber, (int)subscriptionId);
      }
    }
  }
}
