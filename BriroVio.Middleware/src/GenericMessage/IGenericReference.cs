/*
 * Reads a field's body from a MessageValidator, given the field's header byte.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.GenericMessage
{
    public interface IGenericReference
    {
        void DeserializeBody(MessageValidator messageValidator, byte fieldHeader);
    }
}
