using System.Collections;
using System.Collections.Generic;

namespace BriroVio.Middleware.Database
{
	// Factory class for creating unmanaged field lists.
	//
	public class UnmanagedFieldListFactory : IFieldListFactory
	{
		// Get factory instance.
		//
		public static UnmanagedFieldListFactory Instance
		{
			get
			{
				return instance;
			}
		}

		// Creates an unmanaged field list instance.
		//
		public FieldList Create( IList<FieldSpecification> fieldSpecificationList )
		{
			return new UnmanagedFieldList( fieldSpecificationList );
		}

		// Creates an unmanaged field list instance with a given data length.
		//
		public FieldList Create( IList<FieldSpecification> fieldSpecificationList, int dataLength )
		{
			return new UnmanagedFieldList( fieldSpecificationList, dataLength );
		}

		// Private Constructor
		//
		private UnmanagedFieldListFactory()
			: base()
		{
		}

		// Single static instance.
		//
		private static UnmanagedFieldListFactory instance = new UnmanagedFieldListFactory();
	}
}
