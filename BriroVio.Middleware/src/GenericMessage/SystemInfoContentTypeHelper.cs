using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;
namespace BriroVio.Middleware.GenericMessage
{
	/// <summary>
	/// START TO IGNORE THIS PART OF DOCUMENTATION
	/// </summary>
	public class SystemInfoContentTypeHelper : ContentTypeHelper<SystemInfo>
	{
		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="t">The t.</param>
		/// <returns></returns>
		public ContentType GetContentType(SystemInfo t)
		{
			return ContentType.ContentTypeObject;
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="t">The t.</param>
		/// <returns></returns>
		public int GetLengthLength(SystemInfo t)
		{
			// Always four length bytes, so the placeholder written in Serialize is wide enough for
			// the patched size.
			return 4;
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageBuilder">The message builder.</param>
		/// <param name="numberOfBytes">The number of bytes.</param>
		/// <param name="value">The value.</param>
		public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, SystemInfo value)
		{
			// The size is not known until the body is written. A zero placeholder is written
			// first, then Length is rewound to patch it and restored afterwards. For example, a
			// 37-byte body starting at offset 10 gets 37 written at offset 6.
			int sizeIndex = messageBuilder.Length;
			messageBuilder.AppendUIntegral(0, numberOfBytes, Endian.EndianLittle);
			int markIndex = messageBuilder.Length;
			value.SerializeGeneric(messageBuilder);
			// The size covers the body only, not the length bytes in front of it.
			int sizeValue = messageBuilder.Length - markIndex;
			int messageBuilderLength = messageBuilder.Length;
			messageBuilder.Length = sizeIndex;
			messageBuilder.AppendUIntegral(sizeValue, numberOfBytes, Endian.EndianLittle);
			messageBuilder.Length = messageBuilderLength;
		}

		/// <summary>
		/// START TO IGNORE THIS PART OF DOCUMENTATION
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="contentType">Type of the content.</param>
		/// <param name="numberOfBytes">The number of bytes.</param>
		/// <returns></returns>
		public SystemInfo Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
		{
			// Reading a SystemInfo through this helper always throws.
			throw new MiddlewareException(StatusCode.StatusCodeNotSupported);
		}
	}
}
