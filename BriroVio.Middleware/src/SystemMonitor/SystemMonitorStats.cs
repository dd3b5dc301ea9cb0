/*
 * Holds one sample of per-processor usage bytes and per-disk entries for serialization.
 */
using System.Collections.Generic;

namespace BriroVio.Middleware.SystemMonitor
{
    class SystemMonitorStats
    {
        internal IList<byte> CpuUsageList = new List<byte>();
        internal IList<DiskInfo> DiskInfoList = new List<DiskInfo>();
    }
}
