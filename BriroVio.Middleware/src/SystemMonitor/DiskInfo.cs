/*
 * Holds one disk's name and usage percentage, and writes them as a string followed by a single
 * byte.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.SystemMonitor
{
    class DiskInfo
    {
        internal string DiskName = "";
        internal byte UsagePercentage;

        internal void Serialize(MessageBuilder messageBuilder)
        {
            messageBuilder.AppendString(this.DiskName);
            messageBuilder.AppendByte(this.UsagePercentage, BrivaTec.Endian.EndianLittle);
        }
    }
}
