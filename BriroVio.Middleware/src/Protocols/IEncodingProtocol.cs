/*
 * Encoding protocol that is set up with ProtocolParams. It turns an outgoing HeapMessage into
 * buffers, takes received bytes with their size, hands processed messages back into a list, and
 * writes a heartbeat into a buffer at an offset.
 */
using System.Collections.Generic;
using BriroVio.Middleware.System;

namespace BriroVio.Middleware.Protocols
{
    public interface IEncodingProtocol
    {
        void Initialize(ProtocolParams protocolParams);
        EncodingProtocolType Type { get; }
        void ConstructTxBuffers(HeapMessage message, IList<byte[]> buffers);
        void OnRxBuffer(byte[] bs, int size);
        void GetProcessedMessages(List<HeapMessage> messages);
        int BuildHeartbeatMessage(byte[] buffer, int offset);
    }
}
