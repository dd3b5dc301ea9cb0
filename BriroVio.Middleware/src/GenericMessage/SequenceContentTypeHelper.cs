using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	///  Represents a generic serialize helper for sequences of objects
	/// </summary>
	/// <typeparam name="T">The sequence element type</typeparam>
	public class SequenceContentTypeHelper<T> : ContentTypeHelper<IList<T>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SequenceContentTypeHelper{T}"/> class.
		/// </summary>
		/// <param name="fieldType">The field type of the sequence elements.</param>
		public SequenceContentTypeHelper(FieldType fieldType)
		{
			this.fieldType = fieldType;
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF THE DOCUMENTATION
		/// Gets the content type.
		/// </summary>
		/// <returns></returns>
		public ContentType GetContentType(IList<T> sequence)
		{
			return ContentType.ContentTypeSequence;
		}

		/// <summary>
		/// Gets the length length.
		/// </summary>
		/// <returns></returns>
		public int GetLengthLength(IList<T> sequence)
		{
			// The length bytes are sized to hold the element count, not the byte size of the
			// elements.
			return SmallestIntegralSize.GetSmallestIntegralSize(sequence.Count);
		}

		/// <summary>
		/// Serializes the specified message builder.
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="numberOfBytes"> The number of bytes with which the parent message will code the length of this field.</param>
		public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, IList<T> sequence)
		{
			// The count is written before the elements. Deserialize reads it with the same byte
			// width and endianness.
			messageBuilder.AppendUIntegral(sequence.Count, numberOfBytes, Endian.EndianLittle);
			foreach (T t in sequence)
			{
				// Each element is written with its header and body but no id, so the placeholder
				// id 0 never reaches the stream. Deserialize mirrors this with
				// DeserializeFieldHeaderBody.
				Reference<T> reference = new Reference<T>(new Field<T>(0, fieldType, FieldTraits.MandatoryTraits), t);
				reference.SerializeFieldHeaderBody(messageBuilder);
			}
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// Deserializes the specified message validator.
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="contentType">The content type of the field to deserialize. This parameter is used e.g. for serialize helpers that can serialize multiple field types and will, therefore, have to select the proper serialization method based on the field type</param>
		/// <param name="numberOfBytes">The number of bytes with which the length of this field is coded.</param>
		/// <returns>The deserialized value.</returns>
		public IList<T> Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
		{
			IList<T> list = new List<T>();
			// Only the sequence content type is accepted, and anything else throws.
			if (ContentType.ContentTypeSequence == contentType)
			{
				int count = (int)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
				for (int index = 0; index < count; index++)
				{
					// A fresh reference is created per element so each decoded value comes from
					// its own header and body.
					Reference<T> reference = new Reference<T>(new Field<T>(0, fieldType, FieldTraits.MandatoryTraits), default(T));
					reference.DeserializeFieldHeaderBody(messageValidator);
					list.Add(reference.Value);
				}
				return list;
			}
			else
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
			}
		}

		private readonly FieldType fieldType;
	}
}
