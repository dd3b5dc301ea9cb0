/*
 * Builds the system-state payload. It writes the common header with an empty system name, then the
 * CPU usage list, then the disk list, then a fixed tail. The tail is an empty string, a zero byte,
 * a zero unsigned int and another empty string.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.SystemMonitor
{
    public class SystemStateMessage : Message
    {
        public const int MessageType = (int)BriroVio.Middleware.System.ProtocolMessages.SystemStateMessage;

        internal static void Serialize(MessageBuilder messageBuilder, IList<byte> cpuUsageList, IList<DiskInfo> diskInfoList)
        {
            string systemName = "";

            Message.Serialize(messageBuilder, systemName);
            CpuUsageListSerializer.Serialize(messageBuilder, cpuUsageList);
            DiskInfoListSerializer.Serialize(messageBuilder, diskInfoList);
            // The tail is written with the same constant values on every call, so the payload
            // always ends with these four fields whatever the lists hold.
            messageBuilder.AppendString("");
            messageBuilder.AppendByte(0, BrivaTec.Endian.EndianLittle);
            messageBuilder.AppendUInt(0, BrivaTec.Endian.EndianLittle);
            messageBuilder.AppendString("");
        }
    }
}
