/*
 * Reads a big-endian 16-bit count and then that many TableInfo records, appending them to the list
 * in wire order.
 */
using System.Collections.Generic;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  internal class TableInfoListSerializer
  {
    internal static void Deserialize(MW.BrivaTec.MessageValidator messageValidator, IList<TableInfo> list, bool clearList)
    {
      int count = messageValidator.ValidateUnsignedBinaryIntegralShort(MW.BrivaTec.Endian.Big);
      // Clearing happens only after the count is read. Without clearing, the records are appended
      // after the existing items.
      if (clearList)
        list.Clear();

      for ( int i = 0; i < count; i++)
      {
        TableInfo tableInfo = new TableInfo();
        tableInfo.Deserialize(messageValidator);
        list.Add(tableInfo);
      }
    }
  }
}
