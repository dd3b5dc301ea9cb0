/*
 * Writes a list of per-CPU usage bytes as a one-byte count followed by each usage byte in list
 * order.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.SystemMonitor
{
    class CpuUsageListSerializer
    {
        internal static void Serialize(MessageBuilder messageBuilder, IList<byte> cpuUsageList)
        {
            // The cast keeps only the low eight bits, so the count equals the list length only for
            // lists of up to 255 entries.
            messageBuilder.AppendByte((byte)cpuUsageList.Count, BrivaTec.Endian.EndianLittle);
            foreach (byte cpuUsage in cpuUsageList)
            {
                messageBuilder.AppendByte(cpuUsage, BrivaTec.Endian.EndianLittle);
            }
        }
    }
}
