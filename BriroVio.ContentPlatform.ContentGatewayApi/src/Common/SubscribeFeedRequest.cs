/*
 * Serializes a subscribe feed request by handing its parameters to
 * SubscribeFeedParameters.Serialize; MessageType names the request in MessageTypes.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SubscribeFeedRequest {
        public const int MessageType = Consts.MessageTypes.GatewayRequestSubscribeFeed;

        public static void Serialize(MessageBuilder messageBuilder, SubscribeFeedParameters subscribeFeedParameters) {
            SubscribeFeedParameters.Serialize( messageBuilder, subscribeFeedParameters );
        }


    }
}
