/*
 * Subscription settings for a feed: always the full type, plus a permission level byte written
 * after the common parameters.
 */
using BriroVio.Middleware.BrivaTec;
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SubscribeFeedParameters : SubscribeParameters {
        public byte PermissionLevel;

        public SubscribeFeedParameters()
            : base() {
            // With TypeFull, SubscribeParametersSerializer writes no event type list, so only the
            // type byte and the permission level go out.
            Type = TypeEnum.TypeFull; // here it is always full
            PermissionLevel = (byte)BriroVio.ContentPlatform.ContentGatewayApi.Consts.PermissionLevelEnum.PermissionLevelNone;
        }

        /// <summary>
        /// Hides the base-class Serialize with the new keyword; the static type of the argument
        /// decides which version runs.
        /// </summary>
        new public static void Serialize(MessageBuilder messageBuilder, SubscribeFeedParameters subscribeParameters) {
            SubscribeParametersSerializer.Serialize( messageBuilder, subscribeParameters );
            messageBuilder.AppendByte( subscribeParameters.PermissionLevel, Endian.Big );
        }
    }
}
