/*
 * Base type whose virtual Deserialize does nothing; the bar and tick types override it to read
 * their own fields.
 */
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class FieldsSet
    {
        public virtual void Deserialize(MessageValidator messageValidator) {}
    }
}
