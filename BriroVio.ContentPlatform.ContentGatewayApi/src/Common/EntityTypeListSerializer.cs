/*
 * Writes entity types as a ushort count followed by one byte per entry, in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	class EntityTypeListSerializer
	{
		internal static void Serialize(MessageBuilder messageBuilder, IList<Consts.EntityTypeEnum> list)
		{
			messageBuilder.AppendUShort((ushort)list.Count);

			foreach (Consts.EntityTypeEnum entityType in list)
			{
				// Entity number
				int number = (int)entityType;
				// Only the low byte is kept, so an enum value of 256 is written as 0.
				messageBuilder.AppendByte((byte)number);
			}
		}
	}
}
