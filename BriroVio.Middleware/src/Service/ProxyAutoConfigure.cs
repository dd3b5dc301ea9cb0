/*
 * Proxy auto-configuration choice with explicit codes; 0 means none.
 */
namespace BriroVio.Middleware.Service
{
    public enum ProxyAutoConfigure
    {
        ProxyAutoConfigureNone = 0,
        ProxyAutoConfigureFromIE = 1
    }
}
