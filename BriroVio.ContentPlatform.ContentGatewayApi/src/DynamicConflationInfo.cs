/*
 * Carries one dynamic conflation change for a subscription, identified by its cookie. It records
 * the ideal conflation type and interval, the previous and current interval, and the current type.
 * It also holds the client bandwidth threshold, the last measured bandwidth and queue bytes, and
 * the trigger.
 */
using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class DynamicConflationInfo
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageDynamicConflationChange;
        public long SubscriptionCookie;

        public ConflationType IdealConflationType;
        public Int32 IdealConflationInterval;

        public Int32 PreviousConflationInterval;
        public ConflationType ConflationType;
        public Int32 ConflationInterval;

        public Int64 ClientBandwidthThreshold;
        public Int64 LastClientBandwidth;
        public Int64 LastClientHighTxQueueBytes;

        public DynamicConflationTrigger DynamicConflationTrigger;
        
    }
}
