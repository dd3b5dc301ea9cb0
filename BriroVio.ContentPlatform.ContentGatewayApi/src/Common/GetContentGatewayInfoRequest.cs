/*
 * Defines the server-info request: the message type constant identifies it, and Serialize adds no
 * payload bytes.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetContentGatewayInfoRequest
    {
        public const int MessageType = Consts.MessageTypes.GatewayRequestGetServerInfo;
        public static void Serialize(MessageBuilder messageBuilder)
        {
        }
    }
}
