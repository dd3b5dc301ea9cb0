/*
 * Writes a list of periods as one count byte followed by each Period's own encoding, and reads the
 * list back the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
	class PeriodListSerializer
	{
        public static void Serialize(MessageBuilder messageBuilder, IList<Period> periodList)
        {
            // The count is cast to a byte, so only lists of up to 255 periods round-trip; a list
            // of 256 would be written with a count of 0.
            messageBuilder.AppendByte((byte)periodList.Count);
            foreach (Period period in periodList)
            {
                period.Serialize(messageBuilder);
            }
        }

        public static void Deserialize(MessageValidator messageValidator, IList<Period> periodList, Boolean shouldClearContainer)
        {
            int periodListCount = messageValidator.ValidateUnsignedBinaryIntegralByte(0, 255);

            // The list is cleared only after the count has been read. When shouldClearContainer is
            // false, the new periods are appended after the existing items.
            if (shouldClearContainer)
            {
                periodList.Clear();
            }

            for (int i = 0; i < periodListCount; i++)
            {
                // A fresh Period is created for each entry, so items already in the list are never
                // reused or changed.
                Period period = new Period();
                period.Deserialize(messageValidator);
                periodList.Add(period);
            }
        }
    }
}
