/*
 * Describes one block of a request, with flags, a relationship id and a list of field ids, and
 * writes it to a MessageBuilder in that order.
 */
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    // shared states or values for the request block used by the server and the client
    //
    public class RequestBlock {
        public const int FlagNone = 0x0;
        public const int FlagAllFields = 1;

        public int Flags;
        public int RelationshipId;
        private IList<int> fieldIdList;

        public RequestBlock() {
        }

        /// <summary>
        /// Created on first read, so Serialize and Clear never meet a null list; the setter can
        /// still replace it, including with null, which the next get turns back into an empty list.
        /// </summary>
        public IList<int> FieldIdList {
            get {
                if (fieldIdList == null) {
                    fieldIdList = new List<int>();
                }
                return fieldIdList;
            }
            set { fieldIdList = value; }
        }

        /// <summary>
        /// Flags and RelationshipId are cast to ushort, so only their low 16 bits go on the wire,
        /// each as a big-endian pair of bytes.
        /// </summary>
        internal void Serialize(MessageBuilder messageBuilder) {
            messageBuilder.AppendUShort( (ushort)Flags, Endian.Big );
            messageBuilder.AppendUShort( (ushort)RelationshipId, Endian.Big );
            FieldIdListSerializer.Serialize( messageBuilder, FieldIdList );
        }

        /// <summary>
        /// Empties the list in place rather than replacing it, so any caller holding the list
        /// reference sees it cleared too.
        /// </summary>
        public void Clear() {
            FieldIdList.Clear();
            Flags = 0;
            RelationshipId = 0;
        }

    }
}
