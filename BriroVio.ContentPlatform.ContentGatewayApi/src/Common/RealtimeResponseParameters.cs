/*
 * Holds a realtime response's subscription cookie and its response blocks; the block list is
 * created on first access so a deserializer can append into it.
 */
using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class RealtimeResponseParameters
    {
        IList<ResponseBlock> responseBlockList = null;
        public long SubscriptionCookie;

        public IList<ResponseBlock> ResponseBlockList
        {
            get
            {
                if (responseBlockList == null)
                {
                    responseBlockList = new List<ResponseBlock>();
                }
                return responseBlockList;
            }
        }
    }
}
