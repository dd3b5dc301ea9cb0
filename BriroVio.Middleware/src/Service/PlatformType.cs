/*
 * Operating system kinds with explicit, fixed codes; 0 means unknown and is the default.
 */
namespace BriroVio.Middleware.Service
{
    public enum PlatformType
    {
        PlatformTypeUnknown = 0, 
        PlatformTypeLinux = 1, 
        PlatformTypeWindows = 2, 
        PlatformTypeBsd = 3, 
        PlatformTypeDarwin = 4, 
        PlatformTypeSolaris = 5
    }
}
