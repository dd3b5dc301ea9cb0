/*
 * Reads subscription maps into a SubscriptionInfo, picking the wire layout by the stream's message
 * version.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetSubscriptionInfoResponse
    {
        public const int MessageType = Consts.MessageTypes.GatewayRequestGetSubscriptionInfo;
        public static void Deserialize(MessageValidator messageValidator, SubscriptionInfo subscriptionInfo)
        {
            // From V8 onward the symbol map is read with Deserialize; older versions use
            // Deserialize16.
            if (messageValidator.MessageVersion >= MessageVersions.V8)
            {
                SymbolSubscriptionMapSerializer.Deserialize(messageValidator, subscriptionInfo.SymbolSubscriptionMap,
                    true);
            }
            else
            {
                SymbolSubscriptionMapSerializer.Deserialize16(messageValidator, subscriptionInfo.SymbolSubscriptionMap,
                    true);
            }

            // The table map, feed count and news map exist only from V6 onward, and they must be
            // read in this order to match the stream.
            if (messageValidator.MessageVersion >= MessageVersions.V6)
            {
                TableSubscriptionMapSerializer.Deserialize(messageValidator,
                    subscriptionInfo.TableSubscriptionMap,
                    true);

                subscriptionInfo.FeedSubscriptionCount = 
                    messageValidator.ValidateUnsignedBinaryIntegralInt();

                NewsSubscriptionMapSerializer.Deserialize(messageValidator, subscriptionInfo.NewsSubscriptionMap,
                    true);
            }
            else
            {
                // Older messages lack these parts, so they are cleared and zeroed rather than left
                // holding values from an earlier use of the same SubscriptionInfo.
                subscriptionInfo.TableSubscriptionMap.Clear();
                subscriptionInfo.FeedSubscriptionCount = 0;
                subscriptionInfo.NewsSubscriptionMap.Clear();
            }
        }
    }
}
