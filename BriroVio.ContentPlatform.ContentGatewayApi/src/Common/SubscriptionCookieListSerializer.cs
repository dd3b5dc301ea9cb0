/*
 * Writes and reads lists of subscription cookies as a 32-bit count followed by one 32-bit value
 * per cookie.
 */
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    class SubscriptionCookieListSerializer {

        /// <summary>
        /// The count goes out as a full unsigned int, though the reader below accepts no more than
        /// 0xffff.
        /// </summary>
        internal static void Serialize(MessageBuilder messageBuilder, IList<long> subscribtionCookies) {
            messageBuilder.AppendUInt( (uint)subscribtionCookies.Count, Endian.Big );
            foreach (uint subscriptionCookie in subscribtionCookies) {
                messageBuilder.AppendUInt( subscriptionCookie, Endian.Big );
            }
        }

        internal static void Deserialize(MessageValidator messageValidator, IList<long> list, bool shouldClearContainer) {
            // The count is checked to be in 0 to 0xffff; each cookie below may use the full 32 bits.
            long numberOfSubscriptionCookies = messageValidator.ValidateUnsignedBinaryIntegralInt(0, 0xffff, Endian.Big);
            // Clearing happens only after the count has been read; with false, cookies are added
            // after the list's existing entries.
            if (shouldClearContainer) {
                list.Clear();
            }
            for (int i = 0; i < numberOfSubscriptionCookies; i++) {
                long subscriptionCookie = messageValidator.ValidateUnsignedBinaryIntegralInt(0, uint.MaxValue, Endian.Big);
                list.Add( subscriptionCookie );
            }
        }
    }
}
