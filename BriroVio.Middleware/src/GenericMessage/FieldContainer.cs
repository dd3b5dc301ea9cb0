using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// Represents a field container.
	/// </summary>
	/// <typeparam name="T">The type of the value associated with the field container.</typeparam>
	public abstract class FieldContainer<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FieldContainer{T}"/> class.
		/// </summary>
		/// <param name="field">The field associated with the field container.</param>
		/// <param name="value">The value associated with the field container.</param>
		public FieldContainer(Field<T> field, T value)
		{
			this.field = field;
			this.value = value;
		}

		/// <summary>
		/// Gets and sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public T Value { get { return value; } set { this.value = value; } }

		/// <summary>
		/// Gets or sets the field.
		/// </summary>
		/// <value>
		/// The field.
		/// </value>
		public Field<T> Field { get { return this.field; } set { this.field = value; } }

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// Serializes (including field id) the part of the field container belonging to the field header and body.
		/// <para>This method does NOT assume that the destination buffer will be serialized in little or big endian format.</para>
		/// <para>This method does NOT assume that the field ID has not been already serialized.</para>
		/// <para><b>THIS METHOD DOES NOT RETURN ANYTHING, BUT WRITES INTO THE BUFFER STARTING AT THE BUFFERS CURRENT END POSITION.</b></para>
		/// END TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		public void SerializeFieldIdHeaderBody(MessageBuilder messageBuilder)
		{
			messageBuilder.AppendByte(field.FieldId, Endian.EndianLittle);
			SerializeFieldHeaderBody(messageBuilder);
		}

		/// <summary>
		///  START TO IGNORE THIS PART OF DOCUMENTATION
		/// Serializes the part of the field container belonging to the field header and body.
		/// <para>This method does NOT assume that the destination buffer will be serialized in little or big endian format, but assumes that the field ID has already been serialized.</para>
		/// <para><b>THIS METHOD DOES NOT RETURN ANYTHING, BUT WRITES INTO THE BUFFER STARTING AT THE BUFFERS CURRENT END POSITION.</b></para>
		/// END TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		public void SerializeFieldHeaderBody(MessageBuilder messageBuilder)
		{
			int numberOfBytes = field.ContentTypeHelper.GetLengthLength(value);
			byte fieldHeader = 0;
			fieldHeader = FieldHeader.contentType.Set(fieldHeader, (int)field.ContentTypeHelper.GetContentType(value));
			fieldHeader = FieldHeader.length.Set(fieldHeader, FieldHeader.IntegralLengthToLengthBits(numberOfBytes));
			messageBuilder.AppendByte(fieldHeader, Endian.EndianLittle);
			field.ContentTypeHelper.Serialize(messageBuilder, numberOfBytes, value);
		}

		/// <summary>
		/// Deserializes the field header and body.
		/// <para>This method does NOT assume that the destination buffer will be deserialized in little or big endian format, but assumes that the field ID has already been deserialized.</para>
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		public void DeserializeFieldHeaderBody(MessageValidator messageValidator)
		{
			byte fieldHeader = messageValidator.ValidateByteCopy();
			value = field.ContentTypeHelper.Deserialize(messageValidator, (ContentType)FieldHeader.contentType.GetShifted(fieldHeader), FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)));
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// Deserializes the part of the field container belonging to the field body, given its field header.
		/// <para>This method does NOT assume that the destination buffer will be deserialized in little or big endian format, but assumes that the field ID has already been deserialized.</para>
		/// END TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="fieldHeader">The field header.</param>
		public void DeserializeBody(MessageValidator messageValidator, byte fieldHeader)
		{
			value = field.ContentTypeHelper.Deserialize(messageValidator, (ContentType)FieldHeader.contentType.GetShifted(fieldHeader), FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)));
		}

		private Field<T> field;
		private T value;
	}
}
