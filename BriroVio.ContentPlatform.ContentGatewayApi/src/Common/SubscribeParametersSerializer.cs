/*
 * Writes the parameters common to every subscription: the type byte, then an event type list only
 * for the include and exclude filter types.
 */
using System;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    class SubscribeParametersSerializer {

        internal static void Serialize(MessageBuilder messageBuilder, SubscribeParameters subscribeParameters) {
            byte type = (byte)subscribeParameters.Type;
            // Message versions below 3 have no subscription layout, so the request is rejected
            // with an exception before anything is appended.
            if (messageBuilder.MessageVersion < 3) {
                throw new MiddlewareException( StatusCode.ErrorContentGatewayInvalidRequest );
            }
            messageBuilder.AppendByte( type, Endian.Big );
            // Example: a filter include list with event types 2 and 5 writes type byte 0x2
            // followed by that list; TypeFull or TypeAddOrDelete write only the type byte.
            if (SubscribeParameters.TypeEnum.TypeEventTypeFilterIncludeList == subscribeParameters.Type ||
                SubscribeParameters.TypeEnum.TypeEventTypeFilterExcludeList == subscribeParameters.Type) {
                EventTypeListSerializer.Serialize( messageBuilder, subscribeParameters.EventTypeList );
            }
        }

    }
}
