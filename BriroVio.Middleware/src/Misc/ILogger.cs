/*
 * Logging sink with information, error and warning traces plus plain lines.
 */
namespace BriroVio.Middleware.Misc
{
    public interface ILogger
    {
        void TraceInformation(string s);
        void TraceError(string s);
        void TraceWarning(string s);
        void WriteLine(string s);
    }
}
