/*
 * Reads a count-prefixed sequence of symbol-id and subscription-id pairs from a message into a
 * dictionary. The two methods differ only in the count's width: 32-bit or 16-bit big-endian.
 */
using System.Collections.Generic;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  internal class SymbolSubscriptionMapSerializer
  {
    internal static void Deserialize(MW.BrivaTec.MessageValidator messageValidator, IDictionary<SymbolId, int> map, bool shouldClearContainer)
    {
      long objectCount = messageValidator.ValidateUnsignedBinaryIntegralInt(0, uint.MaxValue, MW.BrivaTec.Endian.Big);
      // The count is read before clearing, so a failed count read leaves the map untouched;
      // without clearing, the new pairs are added to the existing entries.
      if(shouldClearContainer)
      {
        map.Clear();
      }

      for ( long i = 0; i < objectCount; i++)
      {
        SymbolId symbolId = new SymbolId();
        // Messages of version Alpha4 or lower pass true, selecting the symbol-id layout
        // SymbolIdSerializer uses for those versions.
        SymbolIdSerializer.Deserialize(messageValidator, symbolId, messageValidator.MessageVersion <= (byte)ContentGatewayApiMessageProtocol.Alpha4);

        long subscriptionId = messageValidator.ValidateUnsignedBinaryIntegralInt(MW.BrivaTec.Endian.Big);

        // Add on an IDictionary rejects a key that is already present, so a repeated symbol id, or
        // one already kept from before, ends the read with an exception.
        map.Add(symbolId, (int)subscriptionId);
      }
    }

    internal static void Deserialize16(MW.BrivaTec.MessageValidator messageValidator, IDictionary<SymbolId, int> map, bool shouldClearContainer)
    {
      int objectCount = messageValidator.ValidateUnsignedBinaryIntegralShort(0, ushort.MaxValue, MW.BrivaTec.Endian.Big);
      if (shouldClearContainer)
      {
        map.Clear();
      }

      for (int i = 0; i < objectCount; i++)
      {
        SymbolId symbolId = new SymbolId();
        SymbolIdSerializer.Deserialize(messageValidator, symbolId, messageValidator.MessageVersion <= (byte)ContentGatewayApiMessageProtocol.Alpha4);

        long subscriptionId = messageValidator.ValidateUnsignedBinaryIntegralInt(MW.BrivaTec.Endian.Big);

        map.Add(symbolId, (int)subscriptionId);
      }
    }
  }
}
