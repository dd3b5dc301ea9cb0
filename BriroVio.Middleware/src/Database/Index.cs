/*
 * Builds the key layout of one table index from the table's record field list. Index fields are
 * placed first, in specification order, then cached fields, packed back to back by maximum length.
 * The record field number of each is kept so key positions map back to record positions. The
 * resulting list comes from the given factory, so managed or unmanaged layout follows the table.
 * Duplicate indexes reserve four extra key bytes after the field data for a data id, which
 * ResetKey sets to -1.
 */
using System.Collections;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	// Defines an index.
	public class Index : IIndex
	{
		/// <summary>
		/// nKeyFields is the count of index fields only; cached fields follow them in both
		/// recordFieldNoList and the built list.
		/// </summary>
		public Index( IndexSpecification indexSpecification, FieldList recordFieldList, IFieldListFactory fieldListFactory )
		{
			number = indexSpecification.Number;
			name = indexSpecification.Name;
			type = indexSpecification.Type;
			properties = indexSpecification.Properties;
			this.recordFieldList = recordFieldList;
			nKeyFields    = indexSpecification.IndexFieldSpecificationList.Count;

			// Build a list of field specifications for both index and cached fields.

			IList<FieldSpecification> indexFieldList = new List<FieldSpecification>();
			int dataOffset = 0;

			foreach ( IndexSpecification.Field indexField in indexSpecification.IndexFieldSpecificationList )
			{
				FieldSpecification fieldSpecification =
					new FieldSpecification( this.recordFieldList.GetFieldSpecification( indexField.FieldId ) );
				// Offsets accumulate from each maxLength: fields of 4 and 8 bytes get offsets 0
				// and 4, and the next field starts at 12.
				fieldSpecification.offset = dataOffset;
				dataOffset += (int)fieldSpecification.maxLength;

				// Overwrite the field and index properties.
				fieldSpecification.properties = indexField.Properties;

				// Position k in recordFieldNoList matches position k in the key field list.
				int recordFieldNumber = recordFieldList.GetFieldNumber( indexField.FieldId );
				recordFieldNoList.Add( recordFieldNumber );

				indexFieldList.Add( fieldSpecification );
			}

			foreach ( int fieldId in indexSpecification.CachedFieldIdList )
			{
				FieldSpecification fieldSpecification =
					this.recordFieldList.GetFieldSpecification( fieldId );
				fieldSpecification.offset = dataOffset;
				dataOffset += (int)fieldSpecification.maxLength;

				// Overwrite the field and index properties.
				fieldSpecification.properties = 0;

				int recordFieldNumber = recordFieldList.GetFieldNumber( fieldId );
				recordFieldNoList.Add( recordFieldNumber );

				indexFieldList.Add( fieldSpecification );
			}

			// The factory decides the layout, so managed lists add their definition bitmap and
			// recompute offsets.
			fieldList = fieldListFactory.Create( indexFieldList );
		}

		public FieldList FieldList
		{
			get { return fieldList; }
		}

		/// <summary>
		/// For duplicate indexes the 4-byte data id sits just past the field data: DataLength 12
		/// gives KeyLength 16.
		/// </summary>
		public int KeyLength
		{
			get
			{
				if ( IsDuplicate )
				{
					return fieldList.DataLength + 4;
				}
				else
				{
					return fieldList.DataLength;
				}
			}
		}

		/// <summary>
		/// Managed lists clear only their definition bitmap here; unmanaged lists zero every data
		/// byte.
		/// </summary>
		public void ResetKey( Key key )
		{
			byte[] keyData = key.Get();

			fieldList.ResetData( keyData );

			if ( IsDuplicate )
			{
				SetDuplicateKeyId( keyData, fieldList, -1 );
			}
		}

		public int Number
		{
			get { return number; }
		}

		public bool IsUnique
		{
			get { return 0 != (properties & IndexSpecification.PropertyUnique); }
		}

		public bool IsPrimaryUnique
		{
			get { return 0 != (properties & IndexSpecification.PropertyPrimaryUnique); }
		}

		public bool IsDuplicate
		{
			get { return 0 != (properties & IndexSpecification.PropertyDuplicate); }
		}

		// Append the data id to the end of the key.
		//
		private void SetDuplicateKeyId( byte[] keyData, FieldList fieldList,
			int dataId )
		{
			// Writes the id little-endian at offset DataLength, the slot KeyLength adds; -1 is
			// stored as 0xFFFFFFFF.
			MessageHandler.WriteLittleEndianFromUInt((uint)dataId,
				keyData,
				fieldList.DataLength );
		}

		IndexSpecification.TypeEnum type;
		string name;
		int number;
		int properties;
		IList<int> recordFieldNoList = new List<int>();
		FieldList recordFieldList;
		int nKeyFields;
		FieldList fieldList;
	}
}
