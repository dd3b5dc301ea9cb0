/*
 * Tests the content gateway client's local decoding and helper code without any network
 * connection. The small builders create typed field values. Update serializes them through
 * GatewayWriter into a record-update HeapMessage, and FieldDataOf runs that message back through
 * ContentGatewayClient.DeserializeRecordUpdate to keep only the field data. The tests then read
 * fields through FieldListValidator and check the universal field tables, the API version strings
 * and symbol pattern matching. They also check the status codes that bad input returns or throws.
 */
using System.Collections.Generic;
using BriroVio.ContentGatewayServer;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;
using Xunit;

namespace BriroVio.Tests
{
    public class ClientLocalTests
    {
        private static KeyValuePair<int, IFieldType> Field(int id, IFieldType value)
        {
            return new KeyValuePair<int, IFieldType>(id, value);
        }

        /// <summary>
        /// Wraps a long in the UInt field type through Set, so tests can later compare it by its
        /// ToString text.
        /// </summary>
        private static UInt Size(long size)
        {
            UInt value = new UInt();
            value.Set(size);
            return value;
        }

        /// <summary>
        /// The value is given in hundredths: 10025 with the two-decimal denominator reads back as
        /// 100.25. The up tick and trends are set so that a decoded TRational carries a defined
        /// tick.
        /// </summary>
        private static TRational Price(long hundredths)
        {
            TRational value = new TRational();
            value.Set(new Rational(hundredths, Denominator.Denominator2DP), Tick.TickUp, Trend.TrendUp, Trend.TrendUnchanged);
            return value;
        }

        /// <summary>
        /// Writes one record update for table 1, symbol SYM1, with the given flags and fields,
        /// passing 9 and 3 as they stand. The HeapMessage takes the builder's Length, not the size
        /// of its buffer.
        /// </summary>
        private static HeapMessage Update(byte flags, params KeyValuePair<int, IFieldType>[] fields)
        {
            MessageBuilder messageBuilder = new MessageBuilder();
            GatewayWriter.WriteRecordUpdate(messageBuilder, 9, flags, 1, "SYM1", 3, fields);
            return new HeapMessage(messageBuilder.Message, messageBuilder.Length, new RequestId(), RecordUpdate.MessageType, false);
        }

        /// <summary>
        /// Round-trips the fields through an update with flags 0 and asserts that decoding returns
        /// Normal, so callers get bare field data ready for a FieldListValidator.
        /// </summary>
        private static FieldData FieldDataOf(params KeyValuePair<int, IFieldType>[] fields)
        {
            RecordUpdate recordUpdate = new RecordUpdate();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.DeserializeRecordUpdate(9, new MessageValidator(), Update(0, fields), recordUpdate));
            return recordUpdate.FieldData;
        }

        [Fact]
        public void RecordUpdateDecodes()
        {
            RecordUpdate recordUpdate = new RecordUpdate();
            // Field 12 is built with the plain TRational constructor rather than Price, so it
            // carries no tick; the later assertion expects TickUndefined for it.
            HeapMessage update = Update(RecordUpdate.FlagRefresh, Field(0, Price(10025)), Field(1, Size(300)), Field(12, new TRational(new Rational(10040, Denominator.Denominator2DP))));
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.DeserializeRecordUpdate(9, new MessageValidator(), update, recordUpdate));
            Assert.Equal("SYM1", recordUpdate.SymbolId.Symbol);
            Assert.Equal(1, recordUpdate.SymbolId.TableNumber);
            Assert.Equal(RecordUpdate.FlagRefresh, recordUpdate.Flags);
            FieldListValidator fields = new FieldListValidator(recordUpdate.FieldData);
            UInt bidSize;
            fields.GetMelvilixFieldType(1, (int)FieldTypeEnum.FieldTypeUInt, out bidSize);
            Assert.Equal("300", bidSize.ToString());
            TRational bid;
            fields.GetMelvilixFieldType(0, (int)FieldTypeEnum.FieldTypeTRational, out bid);
            // 10025 hundredths decode to 100.25, compared to six decimal places.
            Assert.Equal(100.25, bid.Value.Double, 6);
            fields.GetMelvilixFieldType(12, (int)FieldTypeEnum.FieldTypeTRational, out bid);
            Assert.Equal(Tick.TickUndefined, bid.Tick);
            // Three fields were written, so a count of 3 shows none was dropped or duplicated on
            // decode.
            Assert.Equal(3, fields.GetNumberOfFields());
        }

        [Fact]
        public void FieldListAppliesUpdate()
        {
            FieldListValidator fields = new FieldListValidator(FieldDataOf(Field(1, Size(300)), Field(6, Size(500))));
            // Applying the update replaces field 6 (500 becomes 700), adds field 13, and leaves
            // field 1 at 300 because the update does not mention it.
            fields.ApplyUpdate(FieldDataOf(Field(6, Size(700)), Field(13, Size(10))));
            UInt value;
            fields.GetMelvilixFieldType(1, (int)FieldTypeEnum.FieldTypeUInt, out value);
            Assert.Equal("300", value.ToString());
            fields.GetMelvilixFieldType(6, (int)FieldTypeEnum.FieldTypeUInt, out value);
            Assert.Equal("700", value.ToString());
            Assert.True(fields.IsFieldPresent(13));
        }

        [Fact]
        public void UniversalFieldHelperLookups()
        {
            UniversalFieldHelper bidSize = UniversalFieldHelper.g_universalFieldHelperList[1];
            Assert.Equal("BidSize", bidSize.Name);
            // The list entry at index 1 and the code-id map entry must be the very same object,
            // not merely equal ones.
            Assert.Same(bidSize, UniversalFieldHelper.g_codeIdToUniversalFieldHelperMap["FID_BID_SIZE"]);
            Assert.Equal((short)FieldTypeEnum.FieldTypeUInt, bidSize.Type);
        }

        [Fact]
        public void ApiInfoNamesBothParts()
        {
            // The client is built on a fresh application only to read its version info; it never
            // connects.
            ApiInfo apiInfo = new ContentGatewayClient(new BriroVio.Middleware.Application.TalraLin(new BriroVio.Middleware.Application.Settings())).GetApiInfo();
            Assert.False(string.IsNullOrEmpty(apiInfo.ApiVersion));
            Assert.False(string.IsNullOrEmpty(apiInfo.MiddlewareVersion));
            Assert.False(string.IsNullOrEmpty(apiInfo.ApiBuildDateTime));
        }

        [Fact]
        public void SymbolPatternMatches()
        {
            SymbolPattern pattern = new SymbolPattern();
            // In "SY*1" the star matches one character in SYM1 and none in SY1, while SYM2 fails
            // on its last character; a backslash makes the star literal.
            pattern.Initialize("SY*1");
            Assert.True(pattern.IsMatch("SYM1", 0));
            Assert.True(pattern.IsMatch("SY1", 0));
            Assert.False(pattern.IsMatch("SYM2", 0));
            SymbolPattern literal = new SymbolPattern();
            literal.Initialize(@"SY\*1");
            Assert.True(literal.IsMatch("SY*1", 0));
        }

        [Fact]
        public void ClientErrorPaths()
        {
            HeapMessage update = Update(0, Field(1, Size(300)));
            // Claims one byte more than was written, and the decoder reports UnknownServiceMessage
            // rather than accepting the record.
            HeapMessage longer = new HeapMessage(update.Message, update.Length + 1, update.RequestId, update.MessageType, false);
            Assert.Equal(StatusCode.UnknownServiceMessage, ContentGatewayClient.DeserializeRecordUpdate(9, new MessageValidator(), longer, new RecordUpdate()));

            FieldListValidator fields = new FieldListValidator(FieldDataOf(Field(1, Size(300))));
            TextString text;
            // Field 1 holds a UInt, so asking for it as a TextString throws
            // MelvilixFieldTypeMismatch instead of converting.
            MiddlewareException mismatch = Assert.Throws<MiddlewareException>(() => fields.GetMelvilixFieldType(1, (int)FieldTypeEnum.FieldTypeTextString, out text));
            Assert.Equal(StatusCode.MelvilixFieldTypeMismatch, mismatch.StatusCode);

            // An empty pattern is already rejected at Initialize, with Gateway_BadPattern.
            MiddlewareException badPattern = Assert.Throws<MiddlewareException>(() => new SymbolPattern().Initialize(""));
            Assert.Equal(StatusCode.Gateway_BadPattern, badPattern.StatusCode);
        }
    }
}
