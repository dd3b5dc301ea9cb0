/*
 * Reads the subscription cookie from a subscribe table response as an unsigned 32-bit big-endian
 * value.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SubscribeTableResponse {
        public const int MessageType = Consts.MessageTypes.GatewayRequestSubscribeTable;
        /// <summary>
        /// Assigning through a local means a failed read leaves the caller's ref cookie unchanged.
        /// </summary>
        public static void Deserialize(MessageValidator messageValidator, ref long subscriptionCookie) {
            long subscriptionCookieLocal = messageValidator.ValidateUnsignedBinaryIntegralInt( Endian.Big );
			// subscriptionCookie maybe used to retrieve subscription by ref
			subscriptionCookie = subscriptionCookieLocal;
        }
    }
}
