// Stand-in for the remote content gateway: a console program that serves the content gateway
// protocol on 127.0.0.1 only, at the port given as its first argument, from data/gateway.txt.
// Lines typed on its standard input change the data and push updates:
//   update <table> <symbol> <field id>=<value> ...
using System;
using System.IO;

namespace BriroVio.ContentGatewayServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            GatewayServer server = new GatewayServer(GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "data", "gateway.txt")), int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Content gateway stand-in listening on 127.0.0.1:" + server.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                server.Command(line);
            }
            server.Stop();
        }
    }
}
