/*
 * Holds one relationship entry and fills it from a message: a 16-bit id, a 32-bit context and two
 * strings, read in that fixed order.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class RelationshipInfo {
        public int RelationshipId;
        public long Context;
        public string Name;
        public string CodeIdentifier;

        /// <summary>
        /// Reading order must match the sender: short id, unsigned int context, then Name and
        /// CodeIdentifier strings; any reordering shifts every later read.
        /// </summary>
        public void Deserialize(MessageValidator messageValidator) {
            RelationshipId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            Context = messageValidator.ValidateUnsignedBinaryIntegralInt( Endian.Big );
            Name = messageValidator.ValidateString();
            CodeIdentifier = messageValidator.ValidateString();
        }
    }
}
