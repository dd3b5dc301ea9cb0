#if !WindowsCE
#endif

namespace BriroVio.Middleware.Misc
{
    public class MiddlewareVersionInfo
    {
        public static global::System.Reflection.Assembly GetAssembly()
        {
            return global::System.Reflection.Assembly.GetExecutingAssembly();
        }
    }
}
