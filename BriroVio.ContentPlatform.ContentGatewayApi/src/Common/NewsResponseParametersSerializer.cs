/*
 * Reads a leading version byte, records it on the validator so later reads such as the news-update
 * and permission decoders can branch on it, then hands the rest to
 * NewsResponseParameters.Deserialize.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class NewsResponseParametersSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, NewsResponseParameters responseParameters,
            bool clearResponseBlockList)
        {
            byte messageVersion = messageValidator.ValidateUnsignedBinaryIntegralByte();
            messageValidator.SetMessageVersion(messageVersion);
            NewsResponseParameters.Deserialize(messageValidator, responseParameters);
        }
    }
}
