/*
 * Reads an associative-sequence body into a dictionary. A little-endian pair count of
 * numberOfBytes width comes first. Then, for each pair, a key field and a value field are parsed
 * through temporary Reference wrappers around mandatory Fields. Keys are typed by a fixed
 * FieldType and values by a nested content-type helper, so any helper, including another of this
 * kind, can decode the values.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// AssociatedSequenceContentTypeHelper is a IContentTypeHelper
    /// that provides support for deserializing an
    /// IDictionary of K to V where both K and V are C# blittable types
    /// that are supported by the middleware.
    /// </summary>
    public partial class AssociatedSequenceContentTypeHelper<K, V> : ContentTypeHelper<IDictionary<K, V>>
    {
        private readonly FieldType keyFieldType;
        private readonly ContentTypeHelper<V> valueContentTypeHelper;

        public AssociatedSequenceContentTypeHelper(FieldType keyFieldType, ContentTypeHelper<V> valueContentTypeHelper)
        {
            this.keyFieldType = keyFieldType;
            this.valueContentTypeHelper = valueContentTypeHelper;
        }

        public IDictionary<K, V> Deserialize(MessageValidator messageValidator, ContentType contentType,
            int numberOfBytes)
        {
            var result = new Dictionary<K, V>();
            if (ContentType.ContentTypeAssociativeSequence == contentType)
            {
                // A count of zero returns an empty dictionary.
                var count = (int)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
                for (var i = 0; i < count; i++)
                {
                    var key = new Reference<K>(new Field<K>(0, keyFieldType, FieldTraits.MandatoryTraits), default(K));
                    key.DeserializeFieldHeaderBody(messageValidator);
                    var value = new Reference<V>(new Field<V>(0, valueContentTypeHelper, FieldTraits.MandatoryTraits), default(V));
                    value.DeserializeFieldHeaderBody(messageValidator);
                    // Indexer assignment rather than Add, so a repeated key keeps the last value
                    // read instead of throwing.
                    result[key.Value] = value.Value;
                }
                return result;
            }
            // Any other content type is rejected before a single byte is consumed.
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }
}
