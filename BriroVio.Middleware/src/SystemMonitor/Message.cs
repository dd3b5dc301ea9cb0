/*
 * Writes the header shared by the monitoring messages: a version byte, a system name and the
 * machine name. For endpoint statistics it then appends the endpoint's counters and the ping time
 * in milliseconds. The seconds value is multiplied by 1000 and truncated by the cast, so 0.2567 s
 * is sent as 256.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.SystemMonitor
{
    public class Message
    {
        private const Byte CurrentVersion = 7;

        /// <summary>
        /// Read once when the type is first used, so every message from this process carries the
        /// same host name.
        /// </summary>
        private static string hostName = Environment.MachineName;

        public static void Serialize(MessageBuilder messageBuilder, string systemName)
        {
            messageBuilder.AppendByte(CurrentVersion, BrivaTec.Endian.EndianLittle);
            messageBuilder.AppendString(systemName);
            messageBuilder.AppendString(hostName);
        }
    }

    [CLSCompliant(false)]
    public class EndPointStatsMessage : Message
    {
        public const UInt16 MessageType = (UInt16)Middleware.System.ProtocolMessages.EndPointStatsMessage;

        public static void Serialize(MessageBuilder messageBuilder, System.EndPoint ep, System.EndPointStats endPointStats, double pingTime)
        {
            String systemName = "";

            Message.Serialize(messageBuilder, systemName);
            endPointStats.Serialize(messageBuilder, ep);
            messageBuilder.AppendUInt((UInt32)(pingTime * 1000), BrivaTec.Endian.EndianLittle);
        }
    }
}
