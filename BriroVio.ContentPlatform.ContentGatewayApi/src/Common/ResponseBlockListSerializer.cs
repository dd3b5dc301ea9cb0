/*
 * Reads a one-byte count and then that many response blocks, appending each new block to a
 * caller-supplied list.
 */
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    internal class ResponseBlockListSerializer {

        internal static void Deserialize(MessageValidator messageValidator, IList<ResponseBlock> list, bool clearResponseBlockList) {
            int count = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );

            // When false, new blocks are added after the existing ones, so a caller can gather
            // several responses into one list.
            if (clearResponseBlockList == true) {
                list.Clear();
            }

            for (int i = 0; i < count; ++i) {
                // A fresh block is created for each entry, so list items never share key or field
                // data objects.
                ResponseBlock responseBlock = new ResponseBlock();
                ResponseBlockSerializer.Deserialize( messageValidator, responseBlock );
                list.Add( responseBlock );
            }
        }
    }
}
