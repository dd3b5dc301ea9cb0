/*
 * Writes a small versioned stats payload: a one-byte format version, then a counter cast to an
 * unsigned 64-bit value, both little-endian.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class ContentGatewayClientStats
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageStats;
        public static void Serialize(MessageBuilder messageBuilder, int numberOfFieldListValidatorConstructorCalls)
        {
            messageBuilder.AppendByte(currentVersion, Endian.LittleEndian);
            messageBuilder.AppendULong((ulong)numberOfFieldListValidatorConstructorCalls, Endian.LittleEndian);
        }

        /// <summary>
        /// Always written as the first byte, ahead of the counter.
        /// </summary>
        private const byte currentVersion = 1;
    }
}
