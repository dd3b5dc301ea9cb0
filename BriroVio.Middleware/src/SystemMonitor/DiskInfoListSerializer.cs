/*
 * Writes a list of disks as a one-byte count followed by each entry's own name and usage fields in
 * list order. The count keeps only the low eight bits of the length.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.SystemMonitor
{
    class DiskInfoListSerializer
    {
        internal static void Serialize(MessageBuilder messageBuilder, IList<DiskInfo> diskInfoList)
        {
            messageBuilder.AppendByte((byte)diskInfoList.Count, BrivaTec.Endian.EndianLittle);
            foreach (DiskInfo diskInfo in diskInfoList)
            {
                diskInfo.Serialize(messageBuilder);
            }
        }
    }
}
