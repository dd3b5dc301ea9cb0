// Stand-in for the content gateway: writes what only the gateway sends (record updates, field
// data, realtime response blocks), mirroring the client's deserializers in CG/Common.
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions;

namespace BriroVio.ContentGatewayServer
{
    public static class GatewayWriter
    {
        /// <summary>
        /// Field data: ushort LE length, then per field its header, type and value.
        /// </summary>
        public static void WriteFieldData(MessageBuilder messageBuilder, IEnumerable<KeyValuePair<int, IFieldType>> fields)
        {
            MessageBuilder fieldList = new MessageBuilder();
            foreach (KeyValuePair<int, IFieldType> field in fields)
            {
                fieldList.AppendUShort(FieldHeaderDefinitions.GetFieldHeader(field.Key, true));
                fieldList.AppendByte((byte)field.Value.Type);
                field.Value.SerializeLengthAndBody(fieldList);
            }
            messageBuilder.AppendUShort((ushort)fieldList.Length, Endian.EndianLittle);
            messageBuilder.AppendBytes(fieldList.Message, 0, fieldList.Length);
        }

        public static void WriteSymbolId(MessageBuilder messageBuilder, int tableNumber, string symbol, bool useContext)
        {
            messageBuilder.AppendUShort((ushort)tableNumber, Endian.Big);
            if (useContext)
            {
                messageBuilder.AppendUInt(uint.MaxValue, Endian.Big);
            }
            messageBuilder.AppendString(symbol);
        }

        /// <summary>
        /// A record update (RecordUpdateSerializer.Deserialize) with no request key or relationship id.
        /// </summary>
        public static void WriteRecordUpdate(MessageBuilder messageBuilder, int protocolVersion, byte flags, int tableNumber, string symbol,
            ushort updateId, IEnumerable<KeyValuePair<int, IFieldType>> fields)
        {
            messageBuilder.AppendByte(flags, Endian.Big);
            WriteSymbolId(messageBuilder, tableNumber, symbol, protocolVersion <= 6);
            messageBuilder.AppendUShort(updateId, Endian.Big);
            messageBuilder.AppendByte(0, Endian.Big); // event type none
            messageBuilder.AppendByte(0); // permission level type without delay
            if (protocolVersion >= 4)
            {
                messageBuilder.AppendUShort(0, Endian.Big);
            }
            WriteFieldData(messageBuilder, fields);
        }

        /// <summary>
        /// A realtime response block (ResponseBlockSerializer.Deserialize, version 8 and up): the
        /// record's fields, or status SourceNotFound when there is no record.
        /// </summary>
        public static void WriteResponseBlock(MessageBuilder messageBuilder, int tableNumber, string symbol, int relationshipId,
            IEnumerable<KeyValuePair<int, IFieldType>> fields)
        {
            ResponseBlock.StatusEnum status = fields == null ? ResponseBlock.StatusEnum.StatusSourceNotFound
                : relationshipId != 0 ? ResponseBlock.StatusEnum.StatusRelationshipNotFound : ResponseBlock.StatusEnum.StatusSuccess;
            messageBuilder.AppendByte((byte)status, Endian.Big);
            messageBuilder.AppendUShort((ushort)relationshipId, Endian.Big);
            messageBuilder.AppendUShort(0, Endian.Big); // permission id
            messageBuilder.AppendByte(0x40 | 0x80, Endian.Big); // requested and response keys are the resolved key
            WriteSymbolId(messageBuilder, tableNumber, symbol, false);
            if (status == ResponseBlock.StatusEnum.StatusSuccess)
            {
                messageBuilder.AppendByte(0); // permission level type without delay
                WriteFieldData(messageBuilder, fields);
            }
        }

        /// <summary>
        /// A table specification as TableSpecification.Deserialize reads it.
        /// </summary>
        public static void WriteTableSpecification(MessageBuilder messageBuilder, string name, IList<BriroVio.Middleware.Database.FieldSpecification> fields)
        {
            messageBuilder.AppendByte(BriroVio.Middleware.Database.TableSpecification.Version, Endian.EndianLittle);
            messageBuilder.AppendString(name);
            messageBuilder.AppendUInt(1, Endian.EndianLittle); // managed: the field list lays out the record
            messageBuilder.AppendUInt(0, Endian.EndianLittle); // properties
            messageBuilder.AppendUInt((uint)fields.Count, Endian.EndianLittle);
            long offset = 0;
            foreach (BriroVio.Middleware.Database.FieldSpecification field in fields)
            {
                messageBuilder.AppendUInt((uint)field.id, Endian.EndianLittle);
                messageBuilder.AppendString(field.name);
                messageBuilder.AppendUInt((uint)field.type, Endian.EndianLittle);
                messageBuilder.AppendUInt((uint)field.maxLength, Endian.EndianLittle);
                messageBuilder.AppendUInt((uint)offset, Endian.EndianLittle);
                messageBuilder.AppendUInt((uint)field.properties, Endian.EndianLittle);
                offset += field.maxLength;
            }
            messageBuilder.AppendUInt(0, Endian.EndianLittle); // initial max records
            messageBuilder.AppendUInt((uint)offset, Endian.EndianLittle); // record length
            messageBuilder.AppendUInt(0, Endian.EndianLittle); // records to grow by
            messageBuilder.AppendUInt(0, Endian.EndianLittle); // cache size
        }
    }
}
