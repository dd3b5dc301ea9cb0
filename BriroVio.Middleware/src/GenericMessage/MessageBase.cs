using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// Represents a generic message consisting of fields.
	/// </summary>
	public class MessageBase
	{
		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The output sink.</param>
		/// <param name="numberOfFields">The number of fields to be serialized.</param>
		public static void SerializeMessageHeader(MessageBuilder messageBuilder, byte numberOfFields)
		{
			// version -- always set to 0, at least for this version of the middleware 
			byte version = 0;
			messageBuilder.AppendByte(version, Endian.EndianLittle);
			messageBuilder.AppendByte(numberOfFields, Endian.EndianLittle);
		}

		/// <summary>
		///  START TO IGNORE THIS PART OF DOCUMENTATION
		/// NOTE: this method should almost certainly never be used because it generates unexpected results in most instances
		/// Validates the field associated with the current <see cref="MessageValidator"/> position and given field header, including its body, without regard for whether the field has been defined in the message.
		/// This can be useful to step through fields when the field is unknown ahead of time.
		/// </summary>
		/// <param name="messageValidator">The message validator pointing from which to validate.</param>
		/// <param name="fieldHeader">The field header to validate.</param>
		/// END TO IGNORE THIS PART OF DOCUMENTATION
		public static void ValidateUnknownField(MessageValidator messageValidator, byte fieldHeader)
		{
			switch ((ContentType)FieldHeader.contentType.GetShifted(fieldHeader))
			{
				case ContentType.ContentTypeInitial:
					UnsignedIntegralSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeInt:
					SignedIntegralSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeBool:
					BoolSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeString:
					StringSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeUndefinedField:
					FieldTypeSerializeHelper.ValidateUnknownUndefined(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypePair:
					PairSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeSequence:
					SequenceSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeAssociativeSequence:
					AssociativeSequenceSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeObject:
					ObjectSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				case ContentType.ContentTypeMessage:
					MessageSerializeHelper.ValidateUnknown(messageValidator, fieldHeader);
					break;
				default:
					if ((FieldHeader.contentType.GetShifted(fieldHeader)) < 14)
					{
						FieldTypeSerializeHelper.ValidateUnknownDefined(messageValidator, FieldHeader.contentType.GetShifted(fieldHeader), fieldHeader);
					}
					break;
			}
		}

		/// <summary>
		///  START TO IGNORE THIS PART OF DOCUMENTATION
		/// Adds the specified <paramref name="field"/> to the <paramref name="fieldsMap"/>.
		/// </summary>
		/// <typeparam name="T">The type of the field.</typeparam>
		/// <param name="fieldsMap">The fields map into which to add.</param>
		/// <param name="field">The field to add.</param>
		/// END TO IGNORE THIS PART OF DOCUMENTATION
		protected static void AddField<T>(IDictionary<byte, IGenericField> fieldsMap, T field) where T : IGenericField
		{
			fieldsMap[field.FieldId] = field;
		}
	}
}
