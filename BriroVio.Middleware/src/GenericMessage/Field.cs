using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// Represents a field.
	/// </summary>
	/// <typeparam name="T">The type of value associated with the field.</typeparam>
	public class Field<T> : IGenericField
	{
		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <returns></returns>
		public IGenericReference CreateReference()
		{
			return new Reference<T>(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Field{T}"/> class.
		/// </summary>
		/// <param name="fieldId">The field ID.</param>
		/// <param name="fieldType">
		/// Type of the field.
		/// See <see cref=" BriroVio.Middleware.GenericMessage.FieldType"/> to see actual supported field types.
		/// </param>
		/// <param name="traits">The field traits.</param>
		public Field(byte fieldId, FieldType fieldType)
			: this(fieldId, fieldType, FieldTraits.MandatoryTraits)
		{
		}

		public Field(byte fieldId, FieldType fieldType, FieldTraits traits)
		{
			this.fieldId = fieldId;
			this.traits = traits;
			switch (fieldType)
			{
				case FieldType.UInt8:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new UInt8ContentTypeHelper();
					break;
				case FieldType.UInt16:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new UInt16ContentTypeHelper();
					break;
				case FieldType.UInt32:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new UInt32ContentTypeHelper();
					break;
				case FieldType.UInt64:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new UInt64ContentTypeHelper();
					break;
				case FieldType.Int32:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new Int32ContentTypeHelper();
					break;
				case FieldType.Boolean:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new BooleanContentTypeHelper();
					break;
				case FieldType.String:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new StringContentTypeHelper();
					break;
				case FieldType.Uuid:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new UuidContentTypeHelper();
					break;
				case FieldType.Address:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new AddressContentTypeHelper();
					break;
				case FieldType.DateTime:
					contentTypeHelper = (ContentTypeHelper<T>)(object)new DateTimeContentTypeHelper();
					break;
				default:
					contentTypeHelper = null;
					break;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Field{T}"/> class.
		/// </summary>
		/// <param name="fieldId">The field ID.</param>
		/// <param name="contentTypeHelper">
		/// The content type helper.
		/// </param>
		/// <param name="traits">The field traits.</param>
		public Field(byte fieldId, ContentTypeHelper<T> contentTypeHelper, FieldTraits traits)
		{
			this.fieldId = fieldId;
			this.traits = traits;
			this.contentTypeHelper = contentTypeHelper;
		}

		/// <summary>
		/// Gets the field id.
		/// </summary>
		/// <value>
		/// The field id.
		/// </value>
		public byte FieldId { get { return fieldId; } }

		/// <summary>
		/// Gets the field traits.
		/// </summary>
		/// <value>
		/// The field traits.
		/// </value>
		public FieldTraits Traits { get { return traits; } }

		/// <summary>
		/// Gets the content type helper.
		/// </summary>
		/// <value>
		/// The content type helper.
		/// </value>
		public ContentTypeHelper<T> ContentTypeHelper { get { return contentTypeHelper; } }

		private readonly byte fieldId;
		private readonly FieldTraits traits;
		private readonly ContentTypeHelper<T> contentTypeHelper;
	}
}
