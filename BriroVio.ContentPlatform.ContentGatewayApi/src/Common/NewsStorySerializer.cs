/*
 * Fills a story in wire order: its symbol string, then its field data, then its permission id
 * list, which is cleared first so earlier ids are replaced rather than extended.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class NewsStorySerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, NewsStory newsStory)
        {
            newsStory.Symbol = messageValidator.ValidateString();
            FieldDataSerializer.Deserialize(messageValidator, newsStory.FieldData);
            PermissionIdListSerializer.Deserialize(messageValidator, newsStory.PermissionIdList, true);
        }
    }
}
