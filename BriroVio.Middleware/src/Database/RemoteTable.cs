/*
 * Builds a table from a specification message. The table settings are copied, a managed or
 * unmanaged field list is chosen from the managed flag, and one Index is made per index
 * specification using the matching factory. The primary index is picked while the indexes are
 * added.
 */
namespace BriroVio.Middleware.Database
{
	using global::System;
	using global::System.IO;
	using global::System.Collections;
	using global::System.Collections.Generic;

	using BriroVio.Middleware.BrivaTec;

	public class RemoteTable : Table
	{
		public RemoteTable()
			: base()
		{
		}

		public void Create( MessageValidator messageValidator )
		{
			TableSpecification tableSpecification = new TableSpecification();
			IList<IndexSpecification> indexSpecificationList = new List<IndexSpecification>();
			DeserializeSpecification( messageValidator, tableSpecification, indexSpecificationList );

			Name = tableSpecification.Name;
			IsManaged = tableSpecification.IsManaged;
			Properties = tableSpecification.Properties;
			InitialMaxRecords = tableSpecification.InitialMaxRecords;
			NGrowRecords = tableSpecification.NGrowRecords;
			CacheSize = tableSpecification.CacheSize;

			// Unmanaged lists take the declared record length, and their constructor rejects
			// fields extending past it.
			FieldList = IsManaged ?
				ManagedFieldListFactory.Instance.Create( tableSpecification.FieldSpecificationList ) :
				UnmanagedFieldListFactory.Instance.Create( tableSpecification.FieldSpecificationList, (int)tableSpecification.RecordLength );

			foreach ( IndexSpecification indexSpecification in indexSpecificationList )
			{
				Index index = IsManaged ?
					new Index( indexSpecification, FieldList, ManagedFieldListFactory.Instance ) :
					new Index( indexSpecification, FieldList, UnmanagedFieldListFactory.Instance );

				indexList.Add( index );
				// Kept in step with indexList because GetIndex bounds-checks against this count.
				NumberOfIndexes += 1;

				// Determine the primary index.

				if ( index.IsPrimaryUnique ||
					( !IsPrimaryIndexDefined && index.IsUnique ) )
				{
					PrimaryIndexNumber = index.Number;
				}
			}
		}

		public bool IsManaged;
	}
}
