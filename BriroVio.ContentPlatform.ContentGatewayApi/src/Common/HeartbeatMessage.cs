/*
 * Holds the timestamp carried by a gateway heartbeat; Deserialize clears the previous value before
 * reading the new length-prefixed timestamp, so one instance can be reused for each heartbeat.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class HeartbeatMessage
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageHeartbeat;
        public BriroVio.Middleware.FieldTypes.DateTime DateTime = new BriroVio.Middleware.FieldTypes.DateTime();

        public void Deserialize(MessageValidator messageValidator)
        {
            DateTime.Clear();
            DateTime.DeserializeLengthAndBody(messageValidator);
        }
    }
}
