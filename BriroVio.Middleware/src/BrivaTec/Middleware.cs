/*
 * Shared building blocks for the middleware. They are an exception that carries a StatusCode,
 * 16-bit message type numbers built from a class byte and a sub-type byte, a helper that picks 1,
 * 2 or 4 bytes for a value, and a Guid wrapper. The wrapper writes its 16 bytes through
 * MessageBuilder and reads them back through MessageValidator. Apart from that wrapper's use of
 * the builder and validator, the types stand on their own.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace BriroVio.Middleware.BrivaTec
{
    public class MiddlewareException : Exception
    {
        private StatusCode statusCode;

        public StatusCode StatusCode { get { return statusCode; } }

        /// <summary>
        /// With no message given, the exception text comes from Misc.EnumDescription.GetDescription
        /// for the status code.
        /// </summary>
        public MiddlewareException(StatusCode statusCode) : base(Misc.EnumDescription.GetDescription(statusCode))
        {
            this.statusCode = statusCode;
        }

        public MiddlewareException(StatusCode statusCode, String message) : base(message)
        {
            this.statusCode = statusCode;
        }

        public override string ToString()
        {
            // Gives the type name, the status code, the message when present and, on a new line,
            // the stack trace.
            return GetType().ToString() + ": " + statusCode + (Message != null ? ", " + Message : "") + "\n" + StackTrace;
        }
    }

    /// <summary>
    /// Each message type is the class in the high byte plus a sub-type in the low byte. For
    /// example, RouterRequestInitialize is (4 &lt;&lt; 8) + 9 = 1033, which is 0x0409.
    /// </summary>
    [CLSCompliant(false)]
    public class MiddlewareMessageTypes
    {
        public const ushort SystemRequestToken = 2;
        public const ushort SystemRequestTokenInternal = 3;

        public const ushort MessageClassRouter = 4;
        public const ushort MessageClassTimer = 1;
        public const ushort MessageClassUdp = 10;
        public const ushort MessageClassMonitor = 12;

        public const ushort MessageClassUserBase = 64;

        public const ushort RouterRequestInternalSyn = (MessageClassRouter << 8) + 7;
        public const ushort RouterRequestInternalFin = (MessageClassRouter << 8) + 8;
        public const ushort RouterRequestInitialize = (MessageClassRouter << 8) + 9;
        public const ushort RouterRequestUserUdpInit = (MessageClassRouter << 8) + 10;
        public const ushort RouterRequestUserUdpMulticastJoin = (MessageClassRouter << 8) + 15;

        public const ushort RouterRequestTerminate = (MessageClassRouter << 8) + 18;
        public const ushort RouterRequestDisconnect = (MessageClassRouter << 8) + 19;

        public const ushort RouterMessageInternalSocketBreak = (MessageClassRouter << 8) + 6;
        public const ushort RouterMessageInternalSocketDisconnect = (MessageClassRouter << 8) + 7;
        public const ushort RouterMessageData = (MessageClassRouter << 8) + 15;
        public const ushort RouterMessageUserUdpRead = (MessageClassRouter << 8) + 17;

        public const ushort TimerMessageCancelTimer = (MessageClassTimer << 8) + 0;
        public const ushort TimerMessageOnTimer = (MessageClassTimer << 8) + 1;

        public const ushort UdpMessageData = (MessageClassUdp << 8) + 0;
        public const ushort UdpMessageSocketOpen = (MessageClassUdp << 8) + 1;
        public const ushort UdpMessageSocketClosed = (MessageClassUdp << 8) + 2;
        public const ushort UdpMessageShutdown = (MessageClassUdp << 8) + 3;
        public const ushort UdpMessageFlush = (MessageClassUdp << 8) + 4;
        public const ushort UdpMessageSingleMessage = (MessageClassUdp << 8) + 5;
        public const ushort UdpMessageNonCriticalData = (MessageClassUdp << 8) + 6;
        public const ushort UdpMessageRetransmit = (MessageClassUdp << 8) + 7;

        public const ushort MonitorMessageSystemState = (MessageClassMonitor << 8) + 0;
        public const ushort MonitorMessageEndpointStats = (MessageClassMonitor << 8) + 7;

        /// <summary>
        /// Combines with OR rather than +, which gives the same result as the constants when
        /// subType is 0 to 255: MakeMessageType(4, 9) gives 0x0409. A larger subType overlaps the
        /// class bits, and the cast keeps only the low 16 bits.
        /// </summary>
        public static ushort MakeMessageType(ushort messageClass, int subType)
        {
            return (ushort)((messageClass << 8) | subType);
        }
    }

    [CLSCompliant(false)]
    public class SmallestIntegralSize
    {
        /// <summary>
        /// Returns only 1, 2 or 4. For example, 200 gives 1 and 300 gives 2, while anything above
        /// 0xFFFF gives 4, even a value beyond 32 bits.
        /// </summary>
        public static int GetSmallestIntegralSize(ulong value)
        {
            if (value <= 0xFF)
                return 1;

            if (value <= 0xFFFF)
                return 2;

            return 4;
        }

        /// <summary>
        /// Uses the same thresholds for int. A negative value passes the first test and gives 1.
        /// </summary>
        public static int GetSmallestIntegralSize(int value)
        {
            if (value <= 0xFF)
                return 1;

            if (value <= 0xFFFF)
                return 2;

            return 4;
        }
    }

    public class Uuid
    {
        public const int UuidSize = 16;

        /// <summary>
        /// Serialize uses Guid.ToByteArray and Deserialize uses the Guid(byte[]) constructor, so
        /// bytes written by one read back through the other as an equal value.
        /// </summary>
        private Guid uuid;

        public Uuid()
        {
            uuid = Guid.NewGuid();
        }

        /// <summary>
        /// The Guid constructor needs exactly 16 bytes and throws ArgumentException for any other
        /// length.
        /// </summary>
        public Uuid(byte[] message)
        {
            uuid = new Guid(message);
        }

        public override String ToString()
        {
            return uuid.ToString();
        }

        public override int GetHashCode()
        {
            return uuid.GetHashCode();
        }

        public override bool Equals(Object o)
        {
            return uuid.Equals(((Uuid)o).uuid);
        }        
        
        public static int SerializedLength
        {
            get { return UuidSize; }
        }

        public void Serialize(MessageBuilder messageBuilder)
        {
            byte[] bytes = uuid.ToByteArray();
            messageBuilder.AppendBytes(bytes, 0, bytes.Length);
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            byte[] bytes = new byte[UuidSize];
            // Copies exactly UuidSize bytes from the validator into a fresh array before the Guid
            // is built.
            messageValidator.ValidateBytesCopy(UuidSize, bytes, 0);
            uuid = new Guid(bytes);
        }
    }
}
