/*
 * A generic message field with an id byte, traits and a reference factory.
 */
namespace BriroVio.Middleware.GenericMessage
{
    public interface IGenericField
    {
        byte FieldId { get; }
        FieldTraits Traits { get; }
        IGenericReference CreateReference();
    }
}
