using BriroVio.Middleware.BrivaTec;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// Represents functionality for serializing multi-field index for fields defined as reference fields (i.e., non-compound fields, such as base numeric fields, strings, etc.).
	/// </summary>
	public class MessageReference
	{
		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="f1">The f1.</param>
		public static void Serialize<T1>(MessageBuilder messageBuilder, FieldContainer<T1> f1)
		{
			// The header's field count must match the number of SerializeField calls that follow.
			// A reader loops exactly that many times, so a mismatch misaligns or truncates the
			// message.
			MessageBase.SerializeMessageHeader(messageBuilder, 1);
			SerializeField(messageBuilder, f1);
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="f1">The f1.</param>
		/// <param name="f2">The f2.</param>
		/// <param name="f3">The f3.</param>
		/// <param name="f4">The f4.</param>
		/// <param name="f5">The f5.</param>
		public static void Serialize<T1, T2, T3, T4, T5>(MessageBuilder messageBuilder, FieldContainer<T1> f1, FieldContainer<T2> f2, FieldContainer<T3> f3, FieldContainer<T4> f4, FieldContainer<T5> f5)
		{
			MessageBase.SerializeMessageHeader(messageBuilder, 5);
			// Fields are written in argument order. MessageStorage.Deserialize looks each one up
			// by the id read from the stream, so order changes only the byte layout.
			SerializeField(messageBuilder, f1);
			SerializeField(messageBuilder, f2);
			SerializeField(messageBuilder, f3);
			SerializeField(messageBuilder, f4);
			SerializeField(messageBuilder, f5);
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="f1">The f1.</param>
		/// <param name="f2">The f2.</param>
		/// <param name="f3">The f3.</param>
		/// <param name="f4">The f4.</param>
		/// <param name="f5">The f5.</param>
		/// <param name="f6">The f6.</param>
		/// <param name="f7">The f7.</param>
		/// <param name="f8">The f8.</param>
		/// <param name="f9">The f9.</param>
		/// <param name="f10">The f10.</param>
		/// <param name="f11">The f11.</param>
		/// <param name="f12">The f12.</param>
		/// <param name="f13">The f13.</param>
		public static void Serialize<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(MessageBuilder messageBuilder, FieldContainer<T1> f1, FieldContainer<T2> f2, FieldContainer<T3> f3, FieldContainer<T4> f4, FieldContainer<T5> f5, FieldContainer<T6> f6, FieldContainer<T7> f7, FieldContainer<T8> f8, FieldContainer<T9> f9, FieldContainer<T10> f10, FieldContainer<T11> f11, FieldContainer<T12> f12, FieldContainer<T13> f13)
		{
			// Keep this count equal to the thirteen fields written below when editing the
			// overload.
			MessageBase.SerializeMessageHeader(messageBuilder, 13);
			SerializeField(messageBuilder, f1);
			SerializeField(messageBuilder, f2);
			SerializeField(messageBuilder, f3);
			SerializeField(messageBuilder, f4);
			SerializeField(messageBuilder, f5);
			SerializeField(messageBuilder, f6);
			SerializeField(messageBuilder, f7);
			SerializeField(messageBuilder, f8);
			SerializeField(messageBuilder, f9);
			SerializeField(messageBuilder, f10);
			SerializeField(messageBuilder, f11);
			SerializeField(messageBuilder, f12);
			SerializeField(messageBuilder, f13);
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="f1">The f1.</param>
		/// <param name="f2">The f2.</param>
		/// <param name="f3">The f3.</param>
		/// <param name="f4">The f4.</param>
		/// <param name="f5">The f5.</param>
		/// <param name="f6">The f6.</param>
		/// <param name="f7">The f7.</param>
		/// <param name="f8">The f8.</param>
		/// <param name="f9">The f9.</param>
		/// <param name="f10">The f10.</param>
		/// <param name="f11">The f11.</param>
		/// <param name="f12">The f12.</param>
		/// <param name="f13">The f13.</param>
		/// <param name="f14">The f14.</param>
		/// <param name="f15">The f15.</param>
		/// <param name="f16">The f16.</param>
		public static void Serialize<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>(MessageBuilder messageBuilder, FieldContainer<T1> f1, FieldContainer<T2> f2, FieldContainer<T3> f3, FieldContainer<T4> f4, FieldContainer<T5> f5, FieldContainer<T6> f6, FieldContainer<T7> f7, FieldContainer<T8> f8, FieldContainer<T9> f9, FieldContainer<T10> f10, FieldContainer<T11> f11, FieldContainer<T12> f12, FieldContainer<T13> f13, FieldContainer<T14> f14, FieldContainer<T15> f15, FieldContainer<T16> f16)
		{
			// Sixteen fields follow. The count goes into the header, so it must stay in step with
			// the calls below.
			MessageBase.SerializeMessageHeader(messageBuilder, 16);
			SerializeField(messageBuilder, f1);
			SerializeField(messageBuilder, f2);
			SerializeField(messageBuilder, f3);
			SerializeField(messageBuilder, f4);
			SerializeField(messageBuilder, f5);
			SerializeField(messageBuilder, f6);
			SerializeField(messageBuilder, f7);
			SerializeField(messageBuilder, f8);
			SerializeField(messageBuilder, f9);
			SerializeField(messageBuilder, f10);
			SerializeField(messageBuilder, f11);
			SerializeField(messageBuilder, f12);
			SerializeField(messageBuilder, f13);
			SerializeField(messageBuilder, f14);
			SerializeField(messageBuilder, f15);
			SerializeField(messageBuilder, f16);
		}

		/// <summary>
		/// Writes the field's id, then its header, then its body. MessageStorage.Deserialize reads
		/// them back in that same order.
		/// </summary>
		private static void SerializeField<T>(MessageBuilder messageBuilder, FieldContainer<T> fieldContainer)
		{
			fieldContainer.SerializeFieldIdHeaderBody(messageBuilder);
		}
	}
}
