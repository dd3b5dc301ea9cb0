/*
 * Writes the request context as an unsigned 32-bit value, so only its low 32 bits are sent.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class GetRelationshipInfoListRequest
    {
        public static void Serialize(MessageBuilder messageBuilder, long context)
        {
            messageBuilder.AppendUInt((uint)context);
        }
    }
}
