/*
 * Exposes a single write-only integer NoDelay setting.
 */
namespace BriroVio.Middleware.Protocols
{
    public interface IProtocolCallback
    {
        int NoDelay { set; }
    }
}
