/*
 * Carries one public 64-bit bandwidth threshold field and has no behavior of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class ClientConflationParameters
    {
        public Int64 BandwidthThreshold;
    }
}
