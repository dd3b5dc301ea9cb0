/*
 * Defines the contracts between transport components and their owners. A stream component connects
 * to a location and port, then sends either one byte range or a list of buffers. A UDP component
 * connects with buffer sizes, a ttl and a group address, and can send to its default target or to
 * a given endpoint. Both report received bytes, connection and disconnection through one callback
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace BriroVio.Middleware.Communication
{
    public enum CompletionResult
    {
        CompletionResultOk = 0,
        CompletionResultCloseSocket
    }

    public enum TunnelType
    {
        None = 0,
        HttpT2
    }

    public interface IUdpComponent
    {
      void Connect(String bindAddress, Int32 port, Int32 rxBufferSize, Int32 txBufferSize, Int32 ttl, String group, Int32 groupPort, ICommunicationComponentCallback callback, IDictionary<string, string> parameterMap);
      void JoinGroup();
      void SendUdp(Byte[] data, Int32 arrayOffset, Int32 numWrite);
      void SendUdp(Byte[] data, Int32 arrayOffset, Int32 numWrite, IPEndPoint endPoint);
      void Terminate(); 
      void Run();
    }
    
    public interface ICommunicationComponent
    {
        void InitiateConnection(string location, Int32 port, ICommunicationComponentCallback callback, IDictionary<string, string> parameterMap, Int32 timeout);

        /// <summary>
        /// Write-only: no getter is declared, so a caller cannot read back the value it set.
        /// </summary>
        Int32 NoDelay { set; }

        void Send(Byte[] data, Int32 arrayOffset, Int32 numWrite);

        void Send(IList<Byte[]> dataList);

        void Terminate();

        void Run();

        TunnelType TunnelType { get; }
    }

    public interface ICommunicationComponentCallback
    {
        void OnDataRead(Byte[] bs, Int32 numRead);

        /// <summary>
        /// This overload also passes the sender's endpoint, matching the UDP send overload that
        /// takes an IPEndPoint.
        /// </summary>
        void OnDataRead(Byte[] bs, Int32 numRead, IPEndPoint endPoint);
        
        void OnConnected();

        void OnDisconnected();
    }
}
