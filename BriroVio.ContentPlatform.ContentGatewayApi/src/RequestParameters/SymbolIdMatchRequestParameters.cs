/*
 * Single-symbol match request: the realtime fields, then the symbol id, then the match type from
 * MatchRequestParameters as an int.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolIdMatchRequestParameters : MatchRequestParameters
    {
        private SymbolId symbolId;

        public SymbolIdMatchRequestParameters()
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
            SymbolIdSerializer.Serialize(messageBuilder, SymbolId, messageBuilder.MessageVersion <= 6);
            // The match type follows the symbol id. The default, composite, is written as 0.
            messageBuilder.AppendInt((int)MatchType);
        }
    }
}
