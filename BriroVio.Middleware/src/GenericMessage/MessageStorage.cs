using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;
using BriroVio.Middleware.Misc;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// START TO IGNORE THIS PART OF DOCUMENTATION
	/// Represents a message storage (or generic message).
	/// </summary>
	public class MessageStorage
	{
		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// Deserializes a message, storing its fields in this storage.
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="fieldsMap">The fields map.</param>
		public void Deserialize(MessageValidator messageValidator, IDictionary<byte, IGenericField> fieldsMap)
		{
			// Fields with NoTraits count as mandatory, and any other traits as optional. This
			// split decides which ids must appear in the stream.
			foreach (byte fieldID in fieldsMap.Keys)
			{
				if (fieldsMap[fieldID].Traits == FieldTraits.NoTraits)
				{
					mandatoryFieldIdBitmap[fieldID] = true;
				}
				else
				{
					optionalFieldIdList.Add(fieldID);
				}
			}
			// The first byte is read and discarded, and it is not checked.
			messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle); // version;
			// The count is a single byte, so one message holds at most 255 fields.
			byte numberOfFields = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle);
			for (int i = 0; i < numberOfFields; i++)
			{
				byte fieldId = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle);
				byte fieldHeader = messageValidator.ValidateByteCopy();
				IGenericField field = null;
				fieldsMap.TryGetValue(fieldId, out field);
				if (field != null)
				{
					IGenericReference fieldReference = field.CreateReference();
					fieldReference.DeserializeBody(messageValidator, fieldHeader);
					// A repeated id replaces the earlier reference, and SetFieldPresent keeps it
					// listed only once.
					fieldReferences[fieldId] = fieldReference;
					SetFieldPresent(fieldId);
				}
				else
				{
					// The unknown field's body still has to be consumed so that the next id is
					// read from the right position.
					MessageBase.ValidateUnknownField(messageValidator, fieldHeader);
					unknownFieldIdList.Add(fieldId);
				}
			}
			// Optional fields are marked present only after every mandatory field has arrived.
			// Otherwise the whole message is rejected.
			if (AreAllMandatoryFieldsPresent(presentFieldIdBitmap, fieldsMap))
			{
				SetOptionalFieldValues();
			}
			else
			{
				throw new MiddlewareException(StatusCode.StatusCodeMissingFields);
			}
		}

		private bool AreAllMandatoryFieldsPresent(IDictionary<byte, bool> presentFieldIdBitmap, IDictionary<byte, IGenericField> fieldsMap)
		{
			foreach (byte mandatoryFieldId in mandatoryFieldIdBitmap.Keys)
			{
				if (!presentFieldIdBitmap.ContainsKey(mandatoryFieldId))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Marks absent optional fields present without storing a reference, so Get returns
		/// default(T) for them.
		/// </summary>
		private void SetOptionalFieldValues()
		{
			for (int index = 0, count = optionalFieldIdList.Count; index < count; index++)
			{
				byte fieldId = optionalFieldIdList[index];
				if (!presentFieldIdBitmap.ContainsKey(fieldId))
				{
					SetFieldPresent(fieldId);
				}
			}
		}

		/// <summary>
		/// presentFieldIdList keeps the order ids were first seen and holds no duplicates.
		/// </summary>
		private void SetFieldPresent(byte id)
		{
			if (!presentFieldIdBitmap.ContainsKey(id))
			{
				presentFieldIdList.Add(id);
			}
			presentFieldIdBitmap[id] = true;
		}

		/// <summary>
		/// Gets the value for the specified field present in this message.
		/// </summary>
		/// <typeparam name="T">The value for the specified field.</typeparam>
		/// <param name="field">The field corresponding to the value to get.</param>
		/// <returns></returns>
		/// <exception cref="MiddlewareException">
		/// Thrown if the specified field is not present in this instance.
		/// </exception>
		public T Get<T>(Field<T> field)
		{
			if (presentFieldIdBitmap.ContainsKey(field.FieldId))
			{
				IGenericReference reference = null;
				fieldReferences.TryGetValue(field.FieldId, out reference);
				// A present field with no reference is an optional field that was absent. The cast
				// throws if the stored reference is not a Reference<T>.
				return reference != null ? ((Reference<T>)reference).Value : default(T);
			}
			else
			{
				throw new MiddlewareException(StatusCode.StatusCodeUndefinedField);
			}
		}

		private IList<byte> unknownFieldIdList = new List<byte>();
		private IList<byte> presentFieldIdList = new List<byte>();
		private IList<byte> optionalFieldIdList = new List<byte>();
		private IDictionary<byte, bool> presentFieldIdBitmap = new Dictionary<byte, bool>();
		private IDictionary<byte, bool> mandatoryFieldIdBitmap = new Dictionary<byte, bool>();
		private IDictionary<byte, IGenericReference> fieldReferences = new Dictionary<byte, IGenericReference>();
	}
}
