/*
 * Reads the 32-bit subscription cookie first and then the response blocks, passing the clearing
 * flag through so the caller decides whether blocks replace or extend the list.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class RealtimeResponseParametersSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, RealtimeResponseParameters realtimeResponseParameters, bool clearResponseBlockList)
        {
            realtimeResponseParameters.SubscriptionCookie = messageValidator.ValidateUnsignedBinaryIntegralInt();
            ResponseBlockListSerializer.Deserialize(messageValidator, realtimeResponseParameters.ResponseBlockList, clearResponseBlockList);
        }
    }
}
