/*
 * Reads a table definition: version, name, managed flag, properties, a counted field list, initial
 * record count, record length, grow count and cache size, all little-endian. The field list is
 * created on first access and cleared before each read.
 */
namespace BriroVio.Middleware.Database
{
	using global::System;
	using global::System.Collections.Generic;

	using BriroVio.Middleware.BrivaTec;
	using BriroVio.Middleware.Misc;

	// Defines a table and its fields
	//
	public class TableSpecification
	{
		public TableSpecification()
		{
			//empty constructor
		}

		public List<FieldSpecification> FieldSpecificationList
		{
			get 
			{
				if (fieldSpecificationList == null)
				{
					fieldSpecificationList = new List<FieldSpecification>();
				}
				return fieldSpecificationList;
			}
		}

		public void Deserialize( MessageValidator messageValidator )
		{
			byte version = messageValidator.ValidateUnsignedBinaryIntegralByte(
				Endian.EndianLittle );
			// Versions up to the current one are accepted: 0 and 1 pass, 2 throws.
			if ( version > Version )
			{
				throw new MiddlewareException( StatusCode.StatusCodeInvalidVersion );
			}

			Name = messageValidator.ValidateString();

			long managedUnmanaged = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
			// Any nonzero value means managed.
			IsManaged = ( 0 != managedUnmanaged );

			Properties = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			FieldSpecificationList.Clear();
			long nFields = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
			for ( int i = 0; i < nFields; i++ )
			{
				FieldSpecification fieldSpecification = new FieldSpecification();
				fieldSpecification.Deserialize( messageValidator );
				FieldSpecificationList.Add( fieldSpecification );
			}

			InitialMaxRecords = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			RecordLength = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );

			long nGrowRecords = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
			// 0xffffffff means unbounded growth; both branches store the same value.
			if ( GrowRecordsDefault == nGrowRecords )
			{
				NGrowRecords = GrowRecordsDefault;
			}
			else
			{
				NGrowRecords = nGrowRecords;
			}

			long cacheSize = messageValidator.ValidateUnsignedBinaryIntegralInt(
				Endian.EndianLittle );
			// 0xffffffff means the whole table is cached.
			if ( CacheComplete == cacheSize )
			{
				CacheSize = CacheComplete;
			}
			else
			{
				CacheSize = cacheSize;
			}
		}

		public const int Version = 1;

		// unbounded
		private const long GrowRecordsDefault = 0xffffffff;

		// the whole table will be cached.
		private const long CacheComplete = 0xffffffff;

		public string Name;
		public bool IsManaged;
		public long Properties;
		public long InitialMaxRecords;
		/// <summary>
		/// RemoteTable uses this only for unmanaged tables, narrowed to int.
		/// </summary>
		public long RecordLength;
		public long NGrowRecords;
		public long CacheSize;
		private List<FieldSpecification> fieldSpecificationList;
	}
}
