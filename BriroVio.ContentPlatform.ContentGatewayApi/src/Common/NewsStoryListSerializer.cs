/*
 * Reads a 16-bit story count followed by that many stories, optionally clearing the target list
 * first so the result replaces rather than extends its contents.
 */
using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class NewsStoryListSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, IList<NewsStory> list, bool shouldClearContainer)
        {
            int count = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 65535);
            if (shouldClearContainer)
            {
                list.Clear();
            }
            for (int index = 0; index < count; ++index)
            {
                // A new story object per entry, so list elements never share state between
                // entries.
                NewsStory element = new NewsStory();
                NewsStorySerializer.Deserialize(messageValidator, element);
                list.Add(element);
            }
        }
    }
}
