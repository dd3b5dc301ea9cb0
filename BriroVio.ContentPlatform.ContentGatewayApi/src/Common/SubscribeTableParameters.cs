/*
 * Subscription settings for one or more tables. It always uses the full type and writes, in order,
 * the common parameters, the table number list, an update request id and a permission level byte.
 * The list and request id are created on first access and have no setters, so callers fill the
 * objects these properties return.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    /// <summary>
    /// Subscribe to updates for one or more particular table numbers.
    /// </summary>
    public class SubscribeTableParameters : SubscribeParameters {
        public byte PermissionLevel;
        private IList<int> tableNumberList;
        /// <summary>
        /// Written at every serialize; if nobody touches it, a default RequestId is created and
        /// sent.
        /// </summary>
        private RequestId updateRequestId;

        public SubscribeTableParameters()
            : base() {
            Type = TypeEnum.TypeFull; // here it is always full
            PermissionLevel = (byte)BriroVio.ContentPlatform.ContentGatewayApi.Consts.PermissionLevelEnum.PermissionLevelNone;
        }

        public IList<int> TableNumberList {
            get {
                if (tableNumberList == null) {
                    tableNumberList = new List<int>();
                }
                return tableNumberList;
            }
        }

        public RequestId UpdateRequestId {
            get {
                if (updateRequestId == null) {
                    updateRequestId = new RequestId();
                }
                return updateRequestId;
            }
        }

        /// <summary>
        /// The order of these four writes is the wire layout, so the receiver must read them in the
        /// same sequence; it hides the base Serialize through the new keyword.
        /// </summary>
        new public static void Serialize(MessageBuilder messageBuilder, SubscribeTableParameters subscribeParameters) {
            SubscribeParametersSerializer.Serialize( messageBuilder, subscribeParameters );
            TableNumberListSerializer.Serialize( messageBuilder, subscribeParameters.TableNumberList );
            subscribeParameters.UpdateRequestId.Serialize( messageBuilder );
            messageBuilder.AppendByte(subscribeParameters.PermissionLevel, Endian.Big);
        }
    }
}
