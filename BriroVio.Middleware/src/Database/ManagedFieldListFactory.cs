using System.Collections;
using System.Collections.Generic;

namespace BriroVio.Middleware.Database
{
	// Factory class for creating managed field lists.
	//
	public class ManagedFieldListFactory : IFieldListFactory
	{
		// Get factory instance.
		//
		public static ManagedFieldListFactory Instance
		{
			// One shared instance is created at type initialization. The private constructor
			// prevents any other instances.
			get
			{
				return instance;
			}
		}

		// Creates a managed field list instance.
		//
		public FieldList Create( IList<FieldSpecification> fieldSpecificationList )
		{
			// An empty list throws from the ManagedFieldList constructor.
			return new ManagedFieldList( fieldSpecificationList );
		}

		// Private Constructor
		//
		private ManagedFieldListFactory()
			: base()
		{
		}

		// Single static instance.
		//
		private static ManagedFieldListFactory instance = new ManagedFieldListFactory();
	}
}
