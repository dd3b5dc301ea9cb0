/*
 * Fills a PermissionInfo from a message: both permission levels' maps, each cleared and refilled
 * in order, then the symbol subscription quota, whose encoding depends on the message version
 * recorded earlier on the validator.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class PermissionInfoMessage
    {
        public const byte FlagNone = 0x00;
        public const byte FlagQuotaDefined = 0x01;

        public static void Deserialize(MessageValidator messageValidator, PermissionInfo permissionInfo)
        {
            // permission level info
            for (int level = 0; level < 2; level++)
            {
                PermissionIdInfoMapSerializer.Deserialize(messageValidator, permissionInfo.PermissionLevelInfo[level], true);
            }
            long symbolSubscriptionQuota;
            // Up to version 5 the quota is a bare 32-bit value; later versions send a flag byte
            // and include a length-prefixed quota only when FlagQuotaDefined is set, so flags 0x00
            // leaves the quota reset.
            if (messageValidator.MessageVersion <= 5)
            {
                symbolSubscriptionQuota = messageValidator.ValidateUnsignedBinaryIntegralInt();
                permissionInfo.SymbolSubscriptionQuota.Set(symbolSubscriptionQuota);
            }
            else
            {
                byte flags = messageValidator.ValidateUnsignedBinaryIntegralByte();
                if ((flags & FlagQuotaDefined) != 0)
                {
                    permissionInfo.SymbolSubscriptionQuota.DeserializeLengthAndBody(messageValidator);
                }
                else
                {
                    permissionInfo.SymbolSubscriptionQuota.Reset();
                }
            }
        }
    }
}
