/*
 * Reads the subscription cookie from a subscribe feed response as an unsigned 32-bit big-endian
 * value.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SubscribeFeedResponse {
        public const int MessageType = Consts.MessageTypes.GatewayRequestSubscribeFeed;
        /// <summary>
        /// The read goes to a local first, so if it throws, the caller's ref variable keeps its old
        /// value.
        /// </summary>
        public static void Deserialize(MessageValidator messageValidator, ref long subscriptionCookie) {
            long subscriptionCookieLocal = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.Big);
			// subscriptionCookie maybe used to retrieve subscription by ref
			subscriptionCookie = subscriptionCookieLocal;
        }
    }
}
