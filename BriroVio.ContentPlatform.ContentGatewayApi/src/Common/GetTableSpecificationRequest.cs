/*
 * Writes the permission level, table number and specification version in that order. The table
 * number is cast to ushort, so only its low 16 bits are sent.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetTableSpecificationRequest
    {
        public static void Serialize(MessageBuilder messageBuilder, byte permissionLevel,
            int tableNumber, byte tableSpecificationVersion)
        {
            messageBuilder.AppendByte(permissionLevel);
            messageBuilder.AppendUShort((ushort)tableNumber);
            messageBuilder.AppendByte(tableSpecificationVersion);
        }
    }
}
