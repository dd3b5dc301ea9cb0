using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    /// <summary>
    /// Base subscription options. Enum values are written as the wire type byte, so their numbers
    /// must not change.
    /// </summary>
    public class SubscribeParameters {
        public enum TypeEnum {
            // tags used to mark the order in which the event types appear and should be maintianed
            // at all costs
            TypeNone = 0x0,
            TypeAddOrDelete = 0x1,
            TypeEventTypeFilterIncludeList = 0x2,
            TypeEventTypeFilterExcludeList = 0x3,
            TypeFull = 0x4,
            NumberOfTypes
        }
        public TypeEnum Type;
        private IList<byte> eventTypeList;

        public SubscribeParameters() {

            Type = TypeEnum.TypeNone;
        }
        /// <summary>
        /// Created on first access, and it is only written for include and exclude filter types.
        /// </summary>
        public IList<byte> EventTypeList {
            get {
                if (eventTypeList == null) {
                    eventTypeList = new List<byte>();
                }
                return eventTypeList;
            }
            set { eventTypeList = value; }
        }
    }
}
