namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// Represents a reference to a field and its value.
	/// </summary>
	/// <typeparam name="T">The type of the value associated with the reference.</typeparam>
	public class Reference<T> : FieldContainer<T>, IGenericReference
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Reference{T}"/> class.
		/// </summary>
		/// <param name="field">The field associated with the reference.</param>
		/// <param name="value">The value associated with the reference.</param>
		public Reference(Field<T> field, T value)
			: base(field, value)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Reference{T}"/> class with the default value.
		/// </summary>
		/// <param name="field">The field associated with the reference.</param>
		public Reference(Field<T> field)
			: base(field, default(T))
		{
		}
	}
}
