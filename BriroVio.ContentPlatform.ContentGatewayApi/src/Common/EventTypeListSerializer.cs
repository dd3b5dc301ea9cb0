/*
 * Writes event type bytes as a ushort entry count then each byte in list order; a count over 65535
 * wraps in the prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	class EventTypeListSerializer
	{
		internal static void Serialize(MessageBuilder messageBuilder, IList<byte> eventTypeList)
		{
			// Entry count.
			messageBuilder.AppendUShort((ushort)eventTypeList.Count);

			// Event types.
			foreach (byte evenType in eventTypeList)
			{
				messageBuilder.AppendByte(evenType);
			}
		}
	}
}
