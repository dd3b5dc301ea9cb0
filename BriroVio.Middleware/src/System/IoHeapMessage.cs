using System.Net;

namespace BriroVio.Middleware.System
{
    /// <summary>
    /// HeapMessage with an associated IP end point.
    /// </summary>
    public class IoHeapMessage : HeapMessage
    {
        /// <param name="ipEndPoint">Loopback address if the message was sent from the local sender transport on a loopback connection.</param>
        public IoHeapMessage(byte[] message, int length, IPEndPoint ipEndPoint)
            : base(message, length)
        {
            // The base constructor has already copied the first length bytes into a new array, so
            // the caller can reuse its receive buffer. The IP end point is stored as given.
            this.ipEndPoint = ipEndPoint;
        }

        /// <summary>
        /// The IP address that received the message.
        /// </summary>
        public IPEndPoint IpEndPoint
        {
            get { return ipEndPoint; }
        }

        private readonly IPEndPoint ipEndPoint;
    }
}
