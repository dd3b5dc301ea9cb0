/*
 * Samples the usage of each logical processor through the Processor "% Processor Time" performance
 * counters, one counter instance per processor index. It returns the readings as whole percentages
 * in a stats object that is reused on every read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BriroVio.Middleware.SystemMonitor
{
    class SystemMonitor
    {
        private static IList<PerformanceCounter> ConstructPerformanceCounters()
        {
            IList<PerformanceCounter> performanceCounters = new List<PerformanceCounter>();
            // Counters are created for indices 0 up to cpuCount minus 1. Any counter that fails to
            // construct is skipped, so the list can hold fewer counters than there are processors.
            for (Int32 i = 0; i < cpuCount; i++)
            {
                try
                {
                    PerformanceCounter performanceCounter = new PerformanceCounter("Processor", "% Processor Time", i.ToString(), true);
                    // The first NextValue on a rate counter yields 0, so each counter is read once
                    // here to prime it. Later reads then measure the time since the previous read.
                    performanceCounter.NextValue();
                    performanceCounters.Add(performanceCounter);
                }
                catch (Exception)
                {
                }
            }
            return performanceCounters;
        }

        internal SystemMonitorStats Stats
        {
            get
            {
                // The same object is cleared and refilled on every read, so a caller still holding
                // an earlier result will see it change.
                systemMonitorStats.CpuUsageList.Clear();
                foreach (PerformanceCounter performanceCounter in performanceCounters)
                {
                    try
                    {
                        // Readings are rounded to whole percent, so 37.6 becomes 38. A counter
                        // that throws is left out, which shifts every later processor's entry down
                        // by one position.
                        systemMonitorStats.CpuUsageList.Add((byte)Math.Round(performanceCounter.NextValue()));
                    }
                    catch (Exception)
                    {
                    }
                }
                return systemMonitorStats;
            }
        }

        SystemMonitorStats systemMonitorStats = new SystemMonitorStats();
        IList<PerformanceCounter> performanceCounters = ConstructPerformanceCounters();
        /// <summary>
        /// Static initializers run before instance field initializers, so this count is already set
        /// when ConstructPerformanceCounters runs for the first instance.
        /// </summary>
        static int cpuCount = Environment.ProcessorCount;
    }
}
