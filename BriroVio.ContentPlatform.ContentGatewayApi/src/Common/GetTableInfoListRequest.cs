/*
 * Table-info list request whose only payload is the permission level byte.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetTableInfoListRequest
    {
        public static void Serialize(MessageBuilder messageBuilder, byte permissionLevel)
        {
            messageBuilder.AppendByte(permissionLevel);
        }
    }
}
