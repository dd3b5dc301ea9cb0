/*
 * Holds the configuration for one application instance: a path to a service location ini file,
 * plus router and monitor settings objects that are created once with the Settings and handed out
 * by reference, so callers change their fields in place.
 */
using System;
using BriroVio.Middleware.SystemMonitor;

namespace BriroVio.Middleware.Application
{
    public class RouterServiceSettings
    {
        public int HeartbeatInterval;
        public int HeartbeatIntervalHttpT2;
    }

    public class Settings
    {
        public String ServiceLocationIniFile;

        private readonly RouterServiceSettings routerServiceSettings = new RouterServiceSettings();
        private readonly MonitorServiceSettings monitorServiceSettings = new MonitorServiceSettings();

        public RouterServiceSettings RouterServiceSettings { get { return routerServiceSettings; } }
        public MonitorServiceSettings MonitorServiceSettings { get { return monitorServiceSettings; } }
    }
}
