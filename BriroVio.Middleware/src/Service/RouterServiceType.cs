/*
 * Transport of a router service: TCP is 0 and the default, UDP is 1.
 */
namespace BriroVio.Middleware.Service
{
    public enum RouterServiceType
    {
        TCP, UDP
    }
}
