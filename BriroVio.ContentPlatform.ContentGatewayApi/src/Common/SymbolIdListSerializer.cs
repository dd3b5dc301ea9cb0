using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    // shared states or values for the symbol id list used by the server and the client
    //
    internal class SymbolIdListSerializer {
        /// <summary>
        /// The count is written as 16 bits, so the list holds at most 65535 entries.
        /// </summary>
        internal static void Serialize(MessageBuilder messageBuilder, IList<SymbolId> symbolIdList, bool useContext) {
            messageBuilder.AppendUShort( (ushort)symbolIdList.Count, Endian.Big );
            foreach (SymbolId symbolId in symbolIdList) {
                SymbolIdSerializer.Serialize( messageBuilder, symbolId, useContext );
            }
        }
    }
}
