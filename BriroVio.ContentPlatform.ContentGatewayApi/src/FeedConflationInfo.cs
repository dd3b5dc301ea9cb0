/*
 * Describes a conflation interval change for one table at one permission level, giving the
 * interval before and after.
 */
using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class FeedConflationInfo
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageFeedConflationChange;
        public Byte PermissionLevel;
        public Int32 TableNumber;

        public Int32 PreviousConflationInterval;
        public Int32 ConflationInterval;
    }
}
