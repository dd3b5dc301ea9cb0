/*
 * Writes table numbers as a big-endian 16-bit count followed by each number as a big-endian 16-bit
 * value, in list order.
 */
using System;
using System.Collections.Generic;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  internal class TableNumberListSerializer
  {
    internal static void Serialize(MW.BrivaTec.MessageBuilder messageBuilder, IList<int> tableNumberList)
    {
      messageBuilder.AppendUShort((ushort)tableNumberList.Count, MW.BrivaTec.Endian.Big);
      foreach(int tableNumber in tableNumberList)
        messageBuilder.AppendUShort((ushort)tableNumber, MW.BrivaTec.Endian.Big);
    }
  }
}
