/*
 * Writes pattern strings to a message as a big-endian 16-bit count followed by each string in list
 * order.
 */
using System;
using System.Collections.Generic;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  internal class SymbolPatternListSerializer
  {
    internal static void Serialize(MW.BrivaTec.MessageBuilder messageBuilder, IList<string> symbolPatternList)
    {
      messageBuilder.AppendUShort((ushort)symbolPatternList.Count, MW.BrivaTec.Endian.Big);
      foreach(string patternString in symbolPatternList)
        messageBuilder.AppendString(patternString);
    }
  }
}
