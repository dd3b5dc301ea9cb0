/*
 * Writes a dictionary as an associative sequence. numberOfBytes is the width used for the count,
 * and GetLengthLength works that width out from Count alone. After the count comes each pair,
 * written as two mandatory fields with id 0, so the sequence needs no field ids of its own.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// Serializing part of AssociatedSequenceContentTypeHelper: the count, then each key and value
    /// as a field header and body.
    /// </summary>
    public partial class AssociatedSequenceContentTypeHelper<K, V>
    {
        public ContentType GetContentType(IDictionary<K, V> associatedSequence)
        {
            return ContentType.ContentTypeAssociativeSequence;
        }

        public int GetLengthLength(IDictionary<K, V> associatedSequence)
        {
            // Depends only on the number of entries, not on their contents.
            return SmallestIntegralSize.GetSmallestIntegralSize(associatedSequence.Count);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, IDictionary<K, V> associatedSequence)
        {
            // The count is written little-endian in numberOfBytes bytes.
            messageBuilder.AppendUIntegral(associatedSequence.Count, numberOfBytes, Endian.EndianLittle);
            // Pairs are written in the dictionary's own enumeration order; a SortedDictionary
            // gives key order, a Dictionary gives no defined order.
            foreach (KeyValuePair<K, V> pair in associatedSequence)
            {
                new Reference<K>(new Field<K>(0, keyFieldType, FieldTraits.MandatoryTraits), pair.Key).SerializeFieldHeaderBody(messageBuilder);
                new Reference<V>(new Field<V>(0, valueContentTypeHelper, FieldTraits.MandatoryTraits), pair.Value).SerializeFieldHeaderBody(messageBuilder);
            }
        }
    }
}
