/*
 * Holds what any table needs: the field list that fixes record layout and length, the index list
 * with its count, and the primary index number. DeserializeSpecification reads the table
 * specification and a counted list of index specifications. Deserialize reads a counted list of
 * records, each initialized against this table, so FieldList must be set first. The index count is
 * stored apart from indexList and kept in step by whoever adds indexes.
 */
namespace BriroVio.Middleware.Database
{
	using global::System.Collections;
	using global::System.Collections.Generic;

	using BriroVio.Middleware.BrivaTec;

	// Common table object.  Contains common information about a table that is
	// applicable to local and remote tables.  Both local and remote tables
	// contain one of these objects.
	//
	public class Table : ITable
	{
		public IList<IIndex> indexList = new List<IIndex>();

		public Table()
		{
		}

		public void Deserialize( MessageValidator messageValidator, IList<Record> recordList )
		{
			int count = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			for ( int i = 0; i < count; i++ )
			{
				Record record = new Record();
				// Record.Deserialize calls back into ResetRecord and RecordLength on this table.
				record.Deserialize( this, messageValidator );
				recordList.Add( record );
			}
		}

		public void ResetRecord( Record record )
		{
			fieldList.ResetData( record.Get() );
			// -1 marks a record with no id yet.
			record.Id = -1;
		}

		public string Name;
		public long Properties;
		public long InitialMaxRecords;
		public long NGrowRecords;
		public long CacheSize;

		public FieldList FieldList
		{
			get { return fieldList; }
			set { fieldList = value; }
		}

		public IIndex GetIndex( int indexNo )
		{
			IIndex index;

			// Checked against nIndexes rather than indexList.Count; a negative number passes and
			// the list indexer throws ArgumentOutOfRangeException.
			if ( indexNo < nIndexes )
			{
				index = indexList[indexNo];
			}
			else
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidIndex );
			}

			return index;
		}

		public int RecordLength
		{
			get { return fieldList.DataLength; }
		}

		public int PrimaryIndexNumber
		{
			get { return primaryIndexNo; }
			set { primaryIndexNo = value; }
		}

		public int NumberOfIndexes
		{
			get { return nIndexes; }
			set { nIndexes = value; }
		}

		public bool IsPrimaryIndexDefined
		{
			// Any number other than 65535 counts as defined.
			get { return ( IndexSpecification.UndefinedIndexNumber != primaryIndexNo ); }
		}

		public void DeserializeSpecification( MessageValidator messageValidator, 
			TableSpecification tableSpecification,
			IList<IndexSpecification> indexSpecificationList )
		{
			tableSpecification.Deserialize( messageValidator );

			// This local count is not stored in NumberOfIndexes; callers count indexes as they
			// build them.
			int nIndexes = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
			indexSpecificationList.Clear();
			for ( int i = 0; i < nIndexes; i++ )
			{
				IndexSpecification indexSpecification = new IndexSpecification();
				indexSpecification.Deserialize( messageValidator );
				indexSpecificationList.Add( indexSpecification );
			}
		}

		private FieldList fieldList;
		private int primaryIndexNo;
		private int nIndexes;             // Number of indexes in the table
	}
}
