// Stand-in for the content gateway: the HTTP tunnel (bmst2://) on the same port. A primary GET
// (/P0@client@address@protocol) opens the downstream stream of a session; each secondary GET
// (/S0@client@address@sequence@data) carries base64 data upstream to it.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentGatewayServer
{
    public partial class GatewayServer
    {
        private readonly Dictionary<string, Connection> tunnels = new Dictionary<string, Connection>();

        private void Tunnel(TcpClient client, NetworkStream stream)
        {
            StringBuilder head = new StringBuilder("GET ");
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int read = stream.ReadByte();
                if (read < 0)
                {
                    client.Close();
                    return;
                }
                head.Append((char)read);
            }
            string target = head.ToString().Split(' ')[1];
            string[] parts = (target.StartsWith("/") ? target : new Uri(target).AbsolutePath).Substring(1).Split('@');
            if (parts[0] == "P0")
            {
                MessageBuilder response = new MessageBuilder();
                byte[] headers = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n\n");
                response.AppendBytes(headers, 0, headers.Length); // the empty line: write to the same host and port
                response.AppendUShort(1, Endian.EndianLittle);
                response.AppendBytes(Encoding.ASCII.GetBytes("1"), 0, 1); // the server end point address
                response.AppendUShort(0, Endian.EndianLittle);
                stream.Write(response.Message, 0, response.Length);
                Connection connection = new Connection(this, client, parts[3] == "ams");
                lock (connections)
                {
                    connections.Add(connection);
                }
                lock (tunnels)
                {
                    tunnels[parts[1]] = connection;
                }
                connection.Read();
                lock (tunnels)
                {
                    tunnels.Remove(parts[1]);
                }
                return;
            }
            Connection session;
            lock (tunnels)
            {
                tunnels.TryGetValue(parts[1], out session);
            }
            if (session != null)
            {
                string data = parts[4].Replace('-', '+').Replace('_', '/');
                byte[] bytes = Convert.FromBase64String(data.PadRight((data.Length + 3) / 4 * 4, '='));
                session.Receive(bytes, bytes.Length);
            }
            byte[] reply = Encoding.ASCII.GetBytes(session != null ? "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            stream.Write(reply, 0, reply.Length);
            client.Close();
        }
    }
}
