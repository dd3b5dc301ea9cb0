/*
 * Fills a FieldData from a validator and records the stream's message version, so the copied bytes
 * can later be parsed under that version.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class FieldDataSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, FieldData fieldData)
        {
            fieldData.MessageVersion = messageValidator.MessageVersion;
            fieldData.Buffer.Deserialize(messageValidator);
        }
    }
}
