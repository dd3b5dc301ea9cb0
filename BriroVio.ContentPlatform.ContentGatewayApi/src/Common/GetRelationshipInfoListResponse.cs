/*
 * Reads a 16-bit count, then that many RelationshipInfo records, each into a new object appended
 * to the list. With clearList false, the records are added after the existing entries.
 */
using System.Collections.Generic;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class GetRelationshipInfoListResponse
    {
        public static void Deserialize(MessageValidator messageValidator, IList<RelationshipInfo> list, bool clearList)
        {
            int length = messageValidator.ValidateUnsignedBinaryIntegralShort();
            if (clearList)
            {
                list.Clear();
            }
            for (int i = 0; i < length; ++i)
            {
                RelationshipInfo relationshipInfo = new RelationshipInfo();
                relationshipInfo.Deserialize(messageValidator);
                list.Add(relationshipInfo);
            }               
        }
    }
}
