/*
 * Realtime request for a list of symbols. It writes the base realtime fields and then the symbol
 * id list, whose serializer receives true for message version 6 or lower.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolIdListRequestParameters : RealtimeRequestParameters
    {
        private IList<SymbolId> symbolIdList;

        public SymbolIdListRequestParameters()
        {
        }

        public IList<SymbolId> SymbolIdList
        {
            get
            {
                if (symbolIdList == null)
                {
                    symbolIdList = new List<SymbolId>();
                }

                return symbolIdList;
            }
            // If null is set, the getter creates a new empty list on the next read.
            set { symbolIdList = value; }
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);
            // Nothing follows, so the list ends the message body.
            SymbolIdListSerializer.Serialize(messageBuilder, SymbolIdList, messageBuilder.MessageVersion <= 6);
        }
    }
}
