/*
 * Builds a FieldList from a list of field specifications through one method.
 */
using System.Collections.Generic;

namespace BriroVio.Middleware.Database
{
    public interface IFieldListFactory
    {
        FieldList Create(IList<FieldSpecification> fieldSpecificationList);
    }
}
