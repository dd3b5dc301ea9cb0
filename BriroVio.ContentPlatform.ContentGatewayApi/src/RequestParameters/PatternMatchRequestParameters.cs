/*
 * Single-pattern request: it writes the base realtime fields, then the table number, one pattern
 * string and the flags, with both numbers as unsigned 16-bit values.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class PatternMatchRequestParameters : RealtimeRequestParameters
    {
        public const int RequestFlagNone = 0x0000;
        public const int RequestFlagWatch = 0x0001;
        public const int RequestFlagReverseOrder = 0x0002;

        public int TableNumber;
        public string SymbolPattern;
        public int RequestFlags;

        public PatternMatchRequestParameters()
        {
            TableNumber = 65535;
            RequestFlags = RequestFlagNone;
            // Empty by default, so a pattern string is always written.
            SymbolPattern = "";
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);

            // The order must match the reader: table, pattern, flags.
            messageBuilder.AppendUShort((ushort)TableNumber);
            messageBuilder.AppendString(SymbolPattern);
            messageBuilder.AppendUShort((ushort)RequestFlags);
        }

    }
}
