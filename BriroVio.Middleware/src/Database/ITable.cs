/*
 * Describes a table that deserializes records from a MessageValidator into a given list, resets
 * records, and exposes its fields and numbered indexes.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
    public interface ITable
    {
        void Deserialize(MessageValidator messageValidator, IList<Record> recordList);
        void ResetRecord(Record record);
        FieldList FieldList { get; }
        IIndex GetIndex(int indexNo);
        int RecordLength { get; }
        int PrimaryIndexNumber { get; }
        int NumberOfIndexes { get; }
    }
}
