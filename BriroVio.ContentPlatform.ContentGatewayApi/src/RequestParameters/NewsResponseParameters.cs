/*
 * Holds a decoded news response: the list of stories and a subscription cookie, read from a
 * MessageValidator in that order.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class NewsResponseParameters
    {
        public long SubscriptionCookie;

        private IList<NewsStory> storyList;

        public NewsResponseParameters()
        {
            // 4294967295 is 2^32-1, the largest unsigned 32-bit value. It stays until Deserialize
            // overwrites the cookie.
            SubscriptionCookie = 4294967295L;
        }

        public IList<NewsStory> StoryList
        {
            get
            {
                if (storyList == null)
                {
                    storyList = new List<NewsStory>();
                }

                return storyList;
            }
        }

        public static void Deserialize(MessageValidator messageValidator, NewsResponseParameters responseParameters)
        {
            // Stories are read first, into the lazily created StoryList, and the cookie after
            // them, so the sender must use the same order.
            NewsStoryListSerializer.Deserialize(messageValidator, responseParameters.StoryList, false);
            responseParameters.SubscriptionCookie = messageValidator.ValidateUnsignedBinaryIntegralInt();
        }
    }
}
