/*
 * Fills a TableSpecification by letting it read itself from the validator's current position.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Database;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class GetTableSpecificationResponse
    {
        public static void Deserialize(MessageValidator messageValidator, TableSpecification tableSpecification)
        {
            tableSpecification.Deserialize(messageValidator);
        }
    }
}
