/*
 * Writes a list of request blocks as a one-byte count followed by each block's own serialization.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    class RequestBlockListSerializer {
        internal static void Serialize(MessageBuilder messageBuilder, IList<RequestBlock> requestBlockList) {
            // The count is cast to a byte, so callers must keep the list at 255 blocks or fewer
            // for the count to match the blocks written after it.
            messageBuilder.AppendByte( (byte)requestBlockList.Count, Endian.Big );
            for (int i = 0; i < requestBlockList.Count; ++i) {
                requestBlockList[i].Serialize( messageBuilder );
            }
        }
    }
}
