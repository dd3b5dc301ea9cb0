/*
 * Component that handles responses, requests and plain messages, each returning a StatusCode.
 */
namespace BriroVio.Middleware.System
{
    public interface IComponent
    {
        StatusCode OnResponse(HeapMessage message);
        StatusCode OnRequest(HeapMessage message);
        StatusCode OnMessage(HeapMessage message);
    }
}
