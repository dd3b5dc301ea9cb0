/*
 * Realtime request covering several symbol patterns in one table. It writes the base realtime
 * fields first, then the table number, the pattern list and the request flags.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class PatternMatchListRequestParameters : RealtimeRequestParameters
    {
        /// <summary>
        /// Bit values for RequestFlags, combined with OR; for example, watch plus reverse order is
        /// 0x0003.
        /// </summary>
        public const int RequestFlagNone = 0x0000;
        public const int RequestFlagWatch = 0x0001;
        public const int RequestFlagReverseOrder = 0x0002;

        public int TableNumber;
        public int RequestFlags;

        private IList<string> symbolPatternList;

        public PatternMatchListRequestParameters()
        {
            // 65535 is the largest ushort value, so it passes the cast in Serialize unchanged.
            TableNumber = 65535;
            RequestFlags = RequestFlagNone;
        }

        public IList<string> SymbolPatternList
        {
            get
            {
                if (symbolPatternList == null)
                {
                    symbolPatternList = new List<string>();
                }

                return symbolPatternList;
            }
            // Setting null is allowed, and the getter then creates a new empty list on the next
            // read.
            set { symbolPatternList = value; }
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);

            // Table numbers and flags above 65535 lose their high bits in the cast.
            messageBuilder.AppendUShort((ushort)TableNumber);
            SymbolPatternListSerializer.Serialize(messageBuilder, SymbolPatternList);
            messageBuilder.AppendUShort((ushort)RequestFlags);
        }
    }
}
