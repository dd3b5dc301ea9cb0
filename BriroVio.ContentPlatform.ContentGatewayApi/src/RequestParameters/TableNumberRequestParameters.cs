/*
 * Realtime request for a number of records from a table. After the base fields it writes two
 * 16-bit values: the table number, then the record count.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class TableNumberRequestParameters : RealtimeRequestParameters
    {
        public int TableNumber;
        public int NumberOfRecords;

        public TableNumberRequestParameters()
        {
            NumberOfRecords = 1;
            // 65535 passes the ushort cast unchanged, and the record count defaults to one.
            TableNumber = 65535;
        }

        public override void Serialize(MessageBuilder messageBuilder)
        {
            base.Serialize(messageBuilder);
            messageBuilder.AppendUShort((ushort)TableNumber);
            messageBuilder.AppendUShort((ushort)NumberOfRecords);
        }
    }
}
