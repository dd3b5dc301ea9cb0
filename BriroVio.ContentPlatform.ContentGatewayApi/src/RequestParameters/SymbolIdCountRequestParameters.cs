/*
 * Realtime request for a number of records for one symbol. It writes the base fields, then the
 * symbol id with the serializer's flag set for message version 6 or lower, then the record count
 * as 16 bits.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolIdCountRequestParameters : RealtimeRequestParameters
    {
        private SymbolId symbolId;
        public int NumberOfRecords;

        public SymbolIdCountRequestParameters()
        {
            // Defaults to one record.
            NumberOfRecords = 1;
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
            // If null is set, the getter replaces it with a new SymbolId on the next read.
            set { symbolId = value; }
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);
            SymbolIdSerializer.Serialize(messageBuilder, SymbolId, messageBuilder.MessageVersion <= 6);
            messageBuilder.AppendUShort((ushort)NumberOfRecords);
        }
    }
}
