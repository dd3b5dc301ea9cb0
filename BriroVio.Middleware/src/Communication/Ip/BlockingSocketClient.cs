/*
 * Runs a TCP client connection with blocking calls and reports to an
 * ICommunicationComponentCallback. InitiateConnection can bind a local address first. It then
 * connects directly, or to an HTTP proxy followed by a CONNECT handshake, with or without a
 * timeout. Next it applies Nagle and buffer options from the parameter map and calls OnConnected;
 * a connect or handshake failure is logged and reported through OnDisconnected instead. Run then
 * occupies its calling thread, looping on Receive and passing the shared read buffer to OnDataRead
 * until the peer closes or an error occurs. Send writes synchronously and stops writing after its
 * first failure. Terminate marks the client terminated and closes the socket.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BriroVio.Middleware.Communication.Ip
{
    public class BlockingSocketClient : ICommunicationComponent
    {
        /// <summary>
        /// Each Receive reads up to 64 KiB by default, and a larger rxBufferSize replaces this
        /// buffer.
        /// </summary>
        private const int ReadBufferSize = 0x10000;
        private ICommunicationComponentCallback callback;
        private Socket clientSocket;
        private byte[] readBuffer = new byte[ReadBufferSize];
        /// <summary>
        /// Volatile because Terminate is called from another thread while Run is blocked in
        /// Receive.
        /// </summary>
        private volatile bool terminateRequested = false;
        /// <summary>
        /// Once a send fails this stays true, and every later Send returns without writing.
        /// </summary>
        private bool writeError = false;

        #region ICommunicationComponent members

        public void InitiateConnection(String location, int port, ICommunicationComponentCallback callback, IDictionary<String, String> parameterMap, int timeout)
        {
            // GetProperty treats a missing map, a missing key and an empty value all as null, so
            // an empty proxy host means a direct connection.
            String proxyHost = GetProperty("melvilix.proxyHost", parameterMap);

            this.callback = callback;
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            if (proxyHost != null)
            {
                // Used when melvilix.proxyPort is not set; a value that is not a number makes
                // int.Parse throw outside the try below.
                int proxyPort = 80;
                String proxyPortString = GetProperty("melvilix.proxyPort", parameterMap);

                if (proxyPortString != null)
                    proxyPort = int.Parse(proxyPortString);

                // A Proxy-Authorization header needs both the user and the password; the
                // authorization value only chooses the scheme.
                String proxyUser = GetProperty("melvilix.proxyUser", parameterMap);
                String proxyPassword = GetProperty("melvilix.proxyPassword", parameterMap);
                String proxyAuthorization = GetProperty("melvilix.proxyAuthorization", parameterMap);
                
                try
                {
                    // The bind value is an address or address:port. A port that is not numeric,
                    // such as the empty one in "address:", falls back to 0, which lets the system
                    // choose the local port. An address that IPAddress.Parse rejects throws into
                    // the catch below.
                    if ((parameterMap != null) && parameterMap.ContainsKey("bind"))
                    {
                        String bindAddr = parameterMap["bind"];
                        if (bindAddr.Contains(":"))
                        {
                            String[] bindAddrSplit = bindAddr.Split(':');
                            int bindPort;
                            try
                            {
                                bindPort = int.Parse(bindAddrSplit[1]);
                            }catch (FormatException ) {
                                bindPort = 0;
                            }
                            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(bindAddrSplit[0]), bindPort);
                            clientSocket.Bind(localEndPoint);
                        }
                        else
                        {
                            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(bindAddr), 0);
                            clientSocket.Bind(localEndPoint);
                        }
                    }

                    // The timeout is in milliseconds, and 0 means a plain blocking Connect. When
                    // the wait runs out the socket is closed, so EndConnect raises the failure
                    // into the catch below.
                    if (timeout != 0)
                    {
                        IAsyncResult ar = clientSocket.BeginConnect(proxyHost, proxyPort, null, null);
                        if (!ar.AsyncWaitHandle.WaitOne(timeout, true))
                        {
                            clientSocket.Close();
                        }
                        clientSocket.EndConnect(ar);
                    }
                    else
                    {
                        clientSocket.Connect(proxyHost, proxyPort);
                    }
                    // Runs on the socket already connected to the proxy. A rejected CONNECT throws
                    // and is handled the same way as a failed connect.
                    DoTunnelHandshake(clientSocket, location, port, proxyHost, proxyPort, proxyAuthorization, proxyUser, proxyPassword);
                }
                catch (Exception e)
                {
                    LoggerHelper.TraceError("Failed to open socket with exception: " + e.Message);
                    callback.OnDisconnected();
                    return;
                }
            }
            else
            {
                // Uses the same binding and timeout handling as the proxy path, but connects
                // straight to location and port.
                try
                {
                    if ((parameterMap != null) && parameterMap.ContainsKey("bind"))
                    {
                        String bindAddr = parameterMap["bind"];
                        if (bindAddr.Contains(":"))
                        {
                            String[] bindAddrSplit = bindAddr.Split(':');
                            int bindPort;
                            try
                            {
                                bindPort = int.Parse(bindAddrSplit[1]);
                            }
                            catch (FormatException )
                            {
                                bindPort = 0;
                            }
                            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(bindAddrSplit[0]), bindPort);
                            clientSocket.Bind(localEndPoint);
                        }
                        else
                        {
                            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(bindAddr), 0);
                            clientSocket.Bind(localEndPoint);
                        }
                    }
                    if (timeout != 0)
                    {
                        IAsyncResult ar = clientSocket.BeginConnect(location, port, null, null);
                        if (!ar.AsyncWaitHandle.WaitOne(timeout, true))
                        {
                            clientSocket.Close();
                        }
                        clientSocket.EndConnect(ar);
                    }
                    else
                    {
                        clientSocket.Connect(location, port);
                    }                   
                }
                catch (Exception e)
                {
                    LoggerHelper.TraceError("Failed to open socket with exception: " + e.Message);
                    callback.OnDisconnected();
                    return;
                }
            }

            if (parameterMap != null)
            {
                // Nagle is turned off either when the noDelay key is present or when localNagle is
                // "off" in any letter case.
                if (parameterMap.ContainsKey("noDelay") || (parameterMap.ContainsKey("localNagle") && parameterMap["localNagle"].ToLower() == "off"))
                {
                    clientSocket.NoDelay = true;
                }
            }
            // Set Buffer size if configured
            try
            {
                // Parse or option errors are only logged, and OnConnected still follows. An option
                // applied before the error stays in effect, for example a valid txBufferSize set
                // before an invalid rxBufferSize.
                if (parameterMap != null && parameterMap.ContainsKey("txBufferSize"))
                {
                    clientSocket.SendBufferSize = int.Parse(parameterMap["txBufferSize"]);
                }
                if (parameterMap != null && parameterMap.ContainsKey("rxBufferSize"))
                {
                    int bsize = int.Parse(parameterMap["rxBufferSize"]);
                    clientSocket.ReceiveBufferSize = bsize;
                    // The read buffer only grows. An rxBufferSize of 131072 replaces the
                    // 65536-byte buffer, while 4096 keeps it.
                    if (!(readBuffer.Length >= bsize))
                    {
                        this.readBuffer = new byte[bsize];
                    }                    
                }
                
            }
            catch (Exception e)
            {
                LoggerHelper.TraceError("Failed to parse socket Buffer Size with exception: " + e.Message);
            }
            callback.OnConnected();
        }

        public int NoDelay
        {
            set
            {
                // A value of 1 enables NoDelay and any other value disables it. Before a socket
                // exists, the value is dropped.
                Socket socket = clientSocket;

                if (socket != null)
                    socket.NoDelay = value == 1;
            }
        }

        private void DoTunnelHandshake(Socket tunnel, string host, int port, string tunnelHost, int tunnelPort, string proxyAuthorization, string proxyUser, string proxyPassword)
        {
            // The request line uses HTTP/1.0 and is followed by an optional Proxy-Authorization
            // header and a User-Agent header, then a blank line.
            string s = "CONNECT "
                     + host + ":" + port + " "
                     + "HTTP/1.0\r\n"
                     + GetTunnelConnectAuthorizationString(proxyAuthorization, proxyUser, proxyPassword)
                     + "User-Agent: "
                     + "melvilix"
                     + "\r\n\r\n";
            byte[] msg = Encoding.UTF8.GetBytes(s);


            tunnel.Send(msg);

            byte[] b = new byte[200];
            int i = 0;
            int newlinesSeen = 0;
            bool headerDone = false;     /* Done on first newline */
            int nread;

            // Reads one byte per Receive, so nothing past the proxy's blank line is taken from the
            // socket; those bytes are left for Run.
            byte[] byteArray = new byte[1];

            // newlinesSeen counts line ends in a row while ignoring carriage returns. The loop
            // therefore stops at the blank line that ends the headers, or when the proxy closes
            // the connection.
            while (newlinesSeen < 2)
            {
                nread = clientSocket.Receive(byteArray, 0, byteArray.Length, SocketFlags.None);
                if (nread == 0) break;

                for (int j = 0; j < nread; j++)
                {
                    if (byteArray[j] == '\n')
                    {
                        headerDone = true;
                        ++newlinesSeen;
                    }
                    else if (byteArray[j] != '\r')
                    {
                        newlinesSeen = 0;
                        // Only the status line is kept, capped at 200 bytes. Header lines after
                        // the first newline are read and dropped.
                        if (!headerDone && i < b.Length)
                        {
                            b[i++] = byteArray[j];
                        }
                    }
                }
            }
            // For example, "HTTP/1.0 200 Connection established" splits into a second part of
            // "200", which passes the check below.
            String result = Encoding.UTF8.GetString(b, 0, i);

            // Accepts any status line whose status code is 2xx, whatever the reason phrase;
            // anything else throws.
            String[] statusParts = result.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (statusParts.Length < 2 || statusParts[1].Length != 3 || statusParts[1][0] != '2')
            {
                throw new Exception("Unable to tunnel through "
                                   + tunnelHost + ":" + tunnelPort
                                   + ".  Proxy returns \"" + result + "\"");
            }
        }

        private string GetTunnelConnectAuthorizationString(string proxyAuthorization, string proxyUser, string proxyPassword)
        {
            // No header line is produced unless both user and password are set. The scheme
            // defaults to Basic, and the credentials are joined as user:password before
            // Base64Converter.Encode.
            if (proxyUser == null || proxyPassword == null)
            {
                return "";
            }
            else
            {
                return "Proxy-Authorization: "
                + (proxyAuthorization == null ? "Basic" : proxyAuthorization)
                + " "
                + Base64Converter.Encode(proxyUser + ":" + proxyPassword)
                + "\r\n";
            }
        }
        private String GetProperty(String propertyName, IDictionary<String, String> parameterMap)
        {
            String value = null;

            if (parameterMap != null)
                parameterMap.TryGetValue(propertyName, out value);

            if ((value != null) && (value.Length == 0))
                value = null;

            return value;
        }

        /// <summary>
        /// A single-element list is sent from its own array. Longer lists are joined first, so they
        /// go out in one Send call.
        /// </summary>
        public void Send(IList<byte[]> dataList)
        {
            byte[] writeBuffer = GetWriteBuffer(dataList);
            Send(writeBuffer, 0, writeBuffer.Length);
        }

        public void Send(byte[] data, int arrayOffset, int numWrite)
        {
            // Data is dropped without any callback after Terminate or after an earlier write
            // failure.
            if (terminateRequested || writeError)
                return;

            try
            {
                clientSocket.Send(data, arrayOffset, numWrite, SocketFlags.None);
            }
            catch (Exception e)
            {
                // The failure is logged and latched; Send itself never calls the callback.
                writeError = true;
                LoggerHelper.TraceError(e.ToString());
            }
        }

        private byte[] GetWriteBuffer(IList<byte[]> dataList)
        {
            // For list entries of 3 and 5 bytes, the result is one 8-byte array with the first
            // entry's bytes first.
            int numWriteBuffers = dataList.Count;

            if (numWriteBuffers == 1)
                return dataList[0];

            int bufferLength = 0;
            int j;

            for (j = 0; j < numWriteBuffers; j++)
                bufferLength += dataList[j].Length;

            byte[] dest = new byte[bufferLength];

            int offset = 0;

            for (j = 0; j < numWriteBuffers; j++)
            {
                byte[] data = dataList[j];

                Array.Copy(data, 0, dest, offset, data.Length);
                offset += data.Length;
            }

            return dest;
        }

        public void Terminate()
        {
            // The flag is set before the close, so a Receive failure that the close causes in Run
            // is not reported as a disconnect.
            terminateRequested = true;
            CleanUp();
        }

        /// <summary>
        /// Errors from Close are ignored. This method runs both from Terminate and at the end of
        /// Run.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                if (clientSocket != null)
                    clientSocket.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocks the calling thread. OnDataRead gets the shared readBuffer and a byte count, and
        /// the buffer's contents are overwritten by the next Receive once the callback returns.
        /// </summary>
        public void Run()
        {
            int bytesRead = 0;

            try
            {
                // A return of 0 means the peer closed, and the loop then falls through to CleanUp.
                while ((bytesRead = clientSocket.Receive(readBuffer, 0, readBuffer.Length, SocketFlags.None)) > 0)
                {
                    callback.OnDataRead(readBuffer, bytesRead);
                }
            }
            catch (Exception)
            {
                // After a receive error, OnDisconnected is reported unless Terminate was called.
                if (!terminateRequested)
                    callback.OnDisconnected();

                return;
            }

            CleanUp();
            
            if(!terminateRequested)
                callback.OnDisconnected();
        }

        public TunnelType TunnelType
        {
            get { return TunnelType.None; }
        }

        #endregion
    }
}
