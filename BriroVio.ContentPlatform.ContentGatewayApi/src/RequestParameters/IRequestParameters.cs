using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    /// <summary>
    /// Parameters of a request that ContentGatewayClient serializes into the request message.
    /// </summary>
    public interface IRequestParameters : ISerializable
    {
    }
}
