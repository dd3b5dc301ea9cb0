// Stand-in for the remote content gateway: a console program that serves the content gateway
// protocol on 127.0.0.1 only, at the port given as its first argument.
namespace BriroVio.ContentGatewayServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
