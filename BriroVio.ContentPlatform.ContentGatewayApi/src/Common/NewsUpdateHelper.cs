/*
 * Checks that a received message is a news update before asking the client to decode it, returning
 * a non-message status code instead of decoding anything else.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class NewsUpdateHelper
    {
        public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage update, NewsUpdate newsUpdate)
        {
            if ((int)MessageType.ENS_ContentGatewayNewsUpdateMessage != update.MessageType)
            {
                return StatusCode.CCAT_OpenServiceNonMsg;
            }
            return client.DeserializeNewsUpdate(update, newsUpdate);
        }
    }
}
