/*
 * Realtime request for one symbol, written as the base realtime fields followed by its symbol id.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolIdRequestParameters : RealtimeRequestParameters
    {
        private SymbolId symbolId;

        public SymbolIdRequestParameters()
        {
        }

        public SymbolId SymbolId
        {
            get
            {
                if (symbolId == null)
                {
                    symbolId = new SymbolId();
                }
                return symbolId;
            }
            // If null is set, the getter creates a new SymbolId on the next read.
            set { symbolId = value; }
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);
            // The flag is true for message version 6 or lower: true at version 6, false at version
            // 9.
            SymbolIdSerializer.Serialize(messageBuilder, SymbolId, messageBuilder.MessageVersion <= 6);
        }
    }
}
