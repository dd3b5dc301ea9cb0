/*
 * Handles values of one type: reports their ContentType and length size, and writes or reads a
 * value of a given byte count.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.GenericMessage
{
    public interface ContentTypeHelper<T>
    {
        int GetLengthLength(T t);
        ContentType GetContentType(T t);
        void Serialize(MessageBuilder messageBuilder, int numberOfBytes, T t);
        T Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes);
    }
}
