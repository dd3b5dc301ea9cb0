using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    /// <summary>
    /// Handles serializing and deseriazlizing messages that interact with server. This is for 
    /// subscribing to tables' update.
    /// </summary>
    public class SubscribeTableRequest {
        public const int MessageType = Consts.MessageTypes.GatewayRequestSubscribeTable;

        /// <summary>
        /// The version is checked here as well as in the base serializer, so an old builder fails
        /// before any byte is written.
        /// </summary>
        public static void Serialize(MessageBuilder messageBuilder, SubscribeTableParameters subscribeTableParameters) {
            if (messageBuilder.MessageVersion < 3) {
                throw new MiddlewareException( StatusCode.ErrorContentGatewayInvalidRequest );
            }
            SubscribeTableParameters.Serialize( messageBuilder, subscribeTableParameters );
        }

    }
}
