/*
 * Base class holding a user context string, empty by default. Version 9 and up sends it in front
 * of the realtime request fields.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class RequestParameters
    {
        public string UserContext = "";
    }
}
