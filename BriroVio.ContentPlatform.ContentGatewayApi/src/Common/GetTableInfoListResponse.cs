/*
 * Reads a table info list by delegating to TableInfoListSerializer with the clear flag set to
 * true.
 */
using System.Collections.Generic;

using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetTableInfoListResponse
    {
        public static void Deserialize(MessageValidator messageValidator, IList<TableInfo> tableInfoList)
        {
            TableInfoListSerializer.Deserialize(messageValidator, tableInfoList, true);
        }
    }
}
