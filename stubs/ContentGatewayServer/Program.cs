// Stand-in for the remote content gateway: a console program that serves the content gateway
// protocol on 127.0.0.1 only, at the port given as its first argument (then "ams" to serve AMS
// rather than BMS over plain TCP), from data/gateway.txt; the HTTP tunnel is served on the same port.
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
            GatewayServer server = new GatewayServer(GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "data", "gateway.txt")), int.Parse(args[0]),
                args.Length > 1 && args[1] == "ams");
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
