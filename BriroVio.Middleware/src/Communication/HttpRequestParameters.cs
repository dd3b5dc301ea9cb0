/*
 * Declares an empty class whose only member is a public parameterless constructor.
 */
namespace BriroVio.Middleware.Communication
{
    public class HttpRequestParameters
    {
        public HttpRequestParameters()
        {
        }
    }
}
