// Stand-in for the content gateway: the remote table service that TableClient opens. A table is
// named by its "spec" line; its indexes come from "index" lines and its records from the "record"
// lines of its table number. The table is built with the middleware's own RemoteTable, Record and
// Key classes, from the same specification bytes that the client receives.
using System.Collections.Generic;
using System.Linq;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Database;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentGatewayServer
{
    public partial class GatewayServer
    {
        internal partial class Connection
        {
            private RemoteTable table;
            private readonly List<Record> records = new List<Record>();
            private List<int> keyFieldIds;

            private static List<FieldSpecification> Fields(string[] spec)
            {
                return spec.Skip(3).Select(f => f.Split(':')).Select(f => new FieldSpecification(
                    int.Parse(f[0]), UniversalFieldHelper.g_universalFieldHelperList[int.Parse(f[0])].Name,
                    (DatabaseFieldType)EnumDescription.GetValueByDescription(typeof(DatabaseFieldType), f[1]), int.Parse(f[2]))).ToList();
            }

            /// <summary>
            /// Opens the table named by the service id; the reply carries its specification.
            /// </summary>
            private void OpenTable(HeapMessage message, string[] spec)
            {
                MessageBuilder specification = new MessageBuilder();
                List<FieldSpecification> fields = Fields(spec);
                GatewayWriter.WriteTableSpecification(specification, spec[2], fields);
                List<string[]> indexes = server.Data.All("index").Where(i => i[1] == spec[1]).ToList();
                specification.AppendUInt((uint)indexes.Count, Endian.EndianLittle);
                foreach (string[] index in indexes)
                {
                    specification.AppendUInt(uint.Parse(index[2]), Endian.EndianLittle);
                    specification.AppendString(index[3]);
                    specification.AppendUInt((uint)IndexSpecification.TypeEnum.TypeRedBlackTree, Endian.EndianLittle);
                    specification.AppendUInt(uint.Parse(index[4]), Endian.EndianLittle);
                    specification.AppendUInt((uint)(index.Length - 5), Endian.EndianLittle);
                    foreach (string fieldId in index.Skip(5))
                    {
                        specification.AppendUInt(uint.Parse(fieldId), Endian.EndianLittle);
                        specification.AppendUInt(0, Endian.EndianLittle);
                    }
                }
                table = new RemoteTable();
                table.Create(new MessageValidator(specification.Message, specification.Length));
                keyFieldIds = indexes[0].Skip(5).Select(int.Parse).ToList();
                records.Clear();
                foreach (string[] line in server.Data.All("record").Where(r => r[1] == spec[1]))
                {
                    Record record = new Record();
                    record.Initialize(table);
                    record.Id = records.Count;
                    record.SetField(keyFieldIds[0], line[2]);
                    foreach (KeyValuePair<int, string> value in GatewayData.Values(line, 3).Where(v => fields.Any(f => f.id == v.Key)))
                    {
                        record.SetField(value.Key, value.Value);
                    }
                    records.Add(record);
                }
                UserId = spec[2];

                MessageBuilder body = new MessageBuilder();
                body.AppendString(spec[2]);
                body.AppendBytes(new byte[16], 0, 16);
                body.AppendBytes(specification.Message, 0, specification.Length);
                new Address(0, 0).Serialize(body);
                body.AppendBoolean(false);
                Reply(message, body, StatusCode.StatusCodeSuccess);
            }

            private void WriteRecord(MessageBuilder body, Record record)
            {
                body.AppendByte(1, Endian.EndianLittle); // record version
                body.AppendBytes(record.Get(), 0, table.RecordLength);
                body.AppendUInt((uint)record.Id, Endian.EndianLittle);
            }

            /// <summary>
            /// The table requests of TableClient: a batch of records from a record id on, or the
            /// record with a key.
            /// </summary>
            private bool TableRequest(HeapMessage message, MessageValidator validator)
            {
                if (table == null)
                {
                    return false;
                }
                MessageBuilder body = new MessageBuilder();
                switch (message.MessageType)
                {
                    case TableMessages.ReqmtDatabaseStepMultipleFirst:
                    case TableMessages.ReqmtDatabaseStepMultipleNext:
                        int recordId = (int)validator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
                        int max = (int)validator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
                        List<Record> batch = records.Where(r => message.MessageType == TableMessages.ReqmtDatabaseStepMultipleFirst || r.Id > recordId).Take(max).ToList();
                        body.AppendUInt((uint)batch.Count, Endian.EndianLittle);
                        foreach (Record record in batch)
                        {
                            WriteRecord(body, record);
                        }
                        break;
                    case TableMessages.ReqmtDatabaseGetEqual:
                        TableMessage header = new TableMessage();
                        header.Deserialize(validator);
                        Key key = new Key();
                        key.Deserialize(table, validator);
                        Record found = records.FirstOrDefault(r => keyFieldIds.All(id => r.GetFieldString(id) == key.GetFieldString(id)));
                        if (found == null)
                        {
                            Reply(message, null, StatusCode.StatusCodeNotFound);
                            return true;
                        }
                        header.Serialize(body);
                        key.Serialize(body);
                        WriteRecord(body, found);
                        break;
                    default:
                        return false;
                }
                Reply(message, body, StatusCode.StatusCodeSuccess);
                return true;
            }
        }
    }
}
