using System.Collections;
using System.Collections.Generic;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	/// <summary>
	/// Singleton factory: the constructor is private, so every caller shares the one instance
	/// exposed by Instance.
	/// </summary>
	// Factory class for creating unmanaged field lists.
	//
	public class UnmanagedFieldListFactory : IFieldListFactory
	{
		#region Construction
		// Get factory instance.
		//
		public static UnmanagedFieldListFactory Instance
		{
			get
			{
				return instance;
			}
		}
		#endregion

		#region IFieldListFactory Interface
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

		/// <summary>
		/// This overload takes a concrete List and a data length and returns the concrete
		/// UnmanagedFieldList type rather than the FieldList base.
		/// </summary>
		public UnmanagedFieldList Create(List<FieldSpecification> fieldSpecificationList, int dataLength)
		{
			return new UnmanagedFieldList(fieldSpecificationList, dataLength);
		}
		#endregion

		// Private Constructor
		//
		private UnmanagedFieldListFactory()
			: base()
		{
		}

		#region Private Data Members
		// Single static instance.
		//
		private static UnmanagedFieldListFactory instance = new UnmanagedFieldListFactory();
		#endregion
	}
}
