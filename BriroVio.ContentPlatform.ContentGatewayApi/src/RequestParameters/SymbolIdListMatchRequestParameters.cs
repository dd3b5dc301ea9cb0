/*
 * Match request for several symbols. After the realtime fields it writes the symbol id list, with
 * the serializer's flag set for message version 6 or lower, then the match type as a full int.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolIdListMatchRequestParameters : MatchRequestParameters
    {
        private IList<SymbolId> symbolIdList;

        public SymbolIdListMatchRequestParameters()
        {
        }

        /// <summary>
        /// There is no setter. Callers fill the list returned here, which is created on first read.
        /// </summary>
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
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);
            SymbolIdListSerializer.Serialize(messageBuilder, SymbolIdList, messageBuilder.MessageVersion <= 6);
            // The match type is written as a full int, not 16 bits; for example, primary is sent
            // as 1.
            messageBuilder.AppendInt((int)MatchType);
        }

    }
}
