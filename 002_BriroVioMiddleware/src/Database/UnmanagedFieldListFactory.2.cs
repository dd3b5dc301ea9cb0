using System.Collections.Generic;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.Database
{
    /// <summary>
    /// Singleton factory: the constructor is private, so every caller shares the one instance
    /// exposed by Instance.
    /// </summary>
    public class UnmanagedFieldListFactory: IFieldListFactory
    {
        #region Construction
        private UnmanagedFieldListFactory() { }
        public static UnmanagedFieldListFactory Instance
        {
            get { return instance; }
        }
        #endregion

        #region IFieldListFactory Interface
        /// <summary>
        /// This overload takes a concrete List and a data length and returns the concrete
        /// UnmanagedFieldList type rather than the FieldList base.
        /// </summary>
        public UnmanagedFieldList Create(List<FieldSpecification> fieldSpecificationList, int dataLength)
        {
            return new UnmanagedFieldList(fieldSpecificationList, dataLength);
        }

        public FieldList Create(IList<FieldSpecification> fieldSpecificationList)
        {
            return new UnmanagedFieldList(fieldSpecificationList);
        }
        #endregion

        #region Private Data Members
        private static UnmanagedFieldListFactory instance = new UnmanagedFieldListFactory();
        #endregion
    }
}
