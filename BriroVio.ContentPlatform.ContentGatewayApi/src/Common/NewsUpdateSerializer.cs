/*
 * Decodes a news update in wire order: flags, story, update id, then subscription cookies,
 * replacing any cookies already in the list.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class NewsUpdateSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, NewsUpdate newsUpdate)
        {
            // Message versions up to 5 carry an extra protocol byte that must equal 1, and any
            // other value is rejected as malformed; newer versions have no such byte, so the flags
            // come first.
            if (messageValidator.MessageVersion <= 5)
            {
                // protocol version
                short protocolVersion = messageValidator.ValidateUnsignedBinaryIntegralByte();
                if (protocolVersion != 1)
                {
                    throw new MiddlewareException(StatusCode.CCAT_MalformedMessage);
                }
            }
            newsUpdate.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte();
            NewsStorySerializer.Deserialize(messageValidator, newsUpdate.NewsStory);
            newsUpdate.UpdateId = messageValidator.ValidateUnsignedBinaryIntegralShort();
            SubscriptionCookieListSerializer.Deserialize(messageValidator, newsUpdate.SubscriptionCookieList, true);

        }
    }
}
