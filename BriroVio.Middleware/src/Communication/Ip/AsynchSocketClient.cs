/*
 * Runs a TCP client connection with asynchronous I/O and reports to an
 * ICommunicationComponentCallback. InitiateConnection creates the callback delegates and connects
 * synchronously, then calls OnConnected, or OnDisconnected if the connect fails. Run starts a
 * receive loop: each ReceiveCallback hands a copy of the received bytes to OnDataRead and then
 * posts the next receive. Sends go into a locked queue whose head is the buffer being written.
 * SendCallback works through partial writes and starts the next buffer, so one send is in flight
 * at a time. Terminate sets a flag that the callbacks check, so no disconnect is reported after
 * it.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace BriroVio.Middleware.Communication.Ip
{
    public class AsynchSocketClient : ICommunicationComponent
    {
        /// <summary>
        /// Each receive reads at most 8192 bytes.
        /// </summary>
        private const int ReadBufferSize = 0x2000;
        private ICommunicationComponentCallback callback;

        /// <summary>
        /// These delegates are created in InitiateConnection, so Run and Send need that call to
        /// have happened first.
        /// </summary>
        public AsyncCallback asyncReadCallback;

        public AsyncCallback asyncSendCallback;
        
        private byte[] readBuffer = new byte[ReadBufferSize];
        /// <summary>
        /// A FIFO of whole outgoing buffers. The first entry is the buffer with a send outstanding,
        /// and every access happens under a lock on this list.
        /// </summary>
        private LinkedList<byte[]> writeBuffers = new LinkedList<byte[]>();
        private Socket clientSocket;
        /// <summary>
        /// Counts the bytes of the head buffer already written. It is reset to 0 when the head is
        /// removed.
        /// </summary>
        private int writeBufferOffset;
        /// <summary>
        /// Volatile because Terminate runs on a caller's thread while the I/O callbacks read the
        /// flag on pool threads.
        /// </summary>
        private volatile bool terminateRequested;

        #region ICommunicationComponent members

        public void InitiateConnection(String location, int port, ICommunicationComponentCallback callback, IDictionary<String, String> parameterMap, int timeout)
        {
            asyncSendCallback = new AsyncCallback(SendCallback);
            asyncReadCallback = new AsyncCallback(ReceiveCallback);

            this.callback = callback;

            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                clientSocket.Connect(location, port);
            }
            catch (Exception e)
            {
                LoggerHelper.TraceError("Failed to open socket with exception: " + e.Message);
                callback.OnDisconnected();
                return;
            }

            if (parameterMap != null)
            {
                // Only the presence of the key matters; its value is never read.
                if (parameterMap.ContainsKey("noDelay"))
                {
                    clientSocket.NoDelay = true;
                }
            }

            callback.OnConnected();
        }

        public int NoDelay
        {
            set
            {
            }
        }

        private static void ReceiveCallback(IAsyncResult asyncResult)
        {
            AsynchSocketClient client = (AsynchSocketClient)asyncResult.AsyncState;

            // Returning here ends the receive loop without any callback once Terminate has run.
            if (client.terminateRequested)
                return;

            try
            {
                int bytesRead = client.clientSocket.EndReceive(asyncResult);

                if (bytesRead > 0)
                {
                    // The bytes are copied because readBuffer is reused by the receive started
                    // right after OnDataRead.
                    byte[] bytes = new byte[bytesRead];

                    Array.Copy(client.readBuffer, 0, bytes, 0, bytesRead);

                    client.callback.OnDataRead(bytes, bytesRead);
                    // The next receive is posted only after OnDataRead returns, so chunks are
                    // delivered in order and never at the same time.
                    client.clientSocket.BeginReceive(client.readBuffer, 0, client.readBuffer.Length, SocketFlags.None, client.asyncReadCallback, client);
                }
                else
                {
                    // Zero bytes means the peer closed the connection, and no further receive is
                    // posted.
                    if (!client.terminateRequested)
                        client.callback.OnDisconnected();
                }
            }
            catch (Exception)
            {
                client.clientSocket.Close();

                if (!client.terminateRequested)
                    client.callback.OnDisconnected();

                return;
            }
        }

        public void Send(IList<byte[]> dataList)
        {
            byte[] writeBuffer = GetWriteBuffer(dataList);

            lock (writeBuffers)
            {
                // An empty queue means no send is running, so this buffer starts one. Otherwise
                // SendCallback starts it once the earlier buffers finish.
                if (writeBuffers.Count == 0)
                {
                    writeBuffers.AddLast(writeBuffer);
                    clientSocket.BeginSend(writeBuffer, 0, writeBuffer.Length, SocketFlags.None, asyncSendCallback, this);
                }
                else
                    writeBuffers.AddLast(writeBuffer);
            }
        }

        public void Send(byte[] data, int arrayOffset, int numWrite)
        {
            lock (writeBuffers)
            {
                byte[] writeBuffer = GetWriteBuffer(data, arrayOffset, numWrite);

                if (writeBuffers.Count == 0)
                {
                    writeBuffers.AddLast(writeBuffer);

                    try
                    {
                        clientSocket.BeginSend(writeBuffer, 0, writeBuffer.Length, SocketFlags.None, asyncSendCallback, this);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                    writeBuffers.AddLast(writeBuffer);
            }
        }

        private static void SendCallback(IAsyncResult asyncResult)
        {
            AsynchSocketClient client = (AsynchSocketClient)asyncResult.AsyncState;

            if (client.terminateRequested)
                return;

            try
            {
                int bytesWritten = client.clientSocket.EndSend(asyncResult);

                byte[] writeBuffer;

                lock (client.writeBuffers)
                {
                    // The head is always the buffer whose send just completed.
                    writeBuffer = client.writeBuffers.First.Value;

                    client.writeBufferOffset += bytesWritten;

                    // Handles partial sends. For a 100-byte head, a write of 60 sets the offset to
                    // 60 and resends the last 40. The next write of 40 reaches 100, so the head is
                    // removed, the offset is reset and the next buffer, if any, is started.
                    if (client.writeBufferOffset == writeBuffer.Length)
                    {
                        client.writeBuffers.RemoveFirst();

                        if (client.writeBuffers.Count != 0)
                            writeBuffer = client.writeBuffers.First.Value;
                        else
                            writeBuffer = null;

                        client.writeBufferOffset = 0;
                    }

                    if (writeBuffer != null)
                    {
                        // Started inside the lock, so a concurrent Send sees a non-empty queue and
                        // does not begin a second send.
                        client.clientSocket.BeginSend(writeBuffer,
                                                      client.writeBufferOffset,
                                                      writeBuffer.Length - client.writeBufferOffset,
                                                      SocketFlags.None,
                                                      client.asyncSendCallback,
                                                      client);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private byte[] GetWriteBuffer(IList<byte[]> dataList)
        {
            // A single array is passed on as it is. Otherwise arrays of, say, 3 and 5 bytes are
            // joined into one 8-byte array in list order.
            if (dataList.Count == 1)
                return GetWriteBuffer(dataList[0], 0, dataList[0].Length);

            int bufferLength = 0;

            foreach (byte[] data in dataList)
                bufferLength += data.Length;

            byte[] dest = new byte[bufferLength];
            int offset = 0;

            foreach (byte[] data in dataList)
            {
                Array.Copy(data, 0, dest, offset, data.Length);
                offset += data.Length;
            }

            return dest;
        }

        private byte[] GetWriteBuffer(byte[] data, int arrayOffset, int numWrite)
        {
            // When the whole array is sent, the caller's array is queued without a copy, so its
            // contents must not change until the send completes.
            if ((arrayOffset == 0) && (numWrite == data.Length))
                return data;

            byte[] destination = new byte[numWrite];
            Array.Copy(data, arrayOffset, destination, 0, numWrite);
            return destination;
        }

        public void Terminate()
        {
            // The flag is set before the close, so callbacks that run because of the close return
            // quietly.
            terminateRequested = true;
            clientSocket.Close();
        }

        public void Run()
        {
            clientSocket.BeginReceive(readBuffer, 0, readBuffer.Length, SocketFlags.None, asyncReadCallback, this);
        }

        public TunnelType TunnelType
        {
            get { return TunnelType.None; }
        }

        #endregion
    }
}
