namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message field header definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	[global::System.CLSCompliant(false)]
	public class FieldHeaderDefinitions
	{
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldUndefinedOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldUndefinedLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRulesPresentOffset = 1;
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRulesPresentLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldIdOffset = 2;
		/// <summary>
		/// Indicates the bit mask for the Field Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldIdLength = 14;
		
		/// <summary>
		/// Given the full Field Header, it returns the Field Id.
		/// </summary>
		/// <param name="fieldHeader">The 16-bit Field Header value.</param>
		/// <returns>The unsigned 14-bit Field Id.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static int GetFieldId(int fieldHeader)
		{
			// The low 14 bits carry the id, so 0xC005 gives 5 and the two top flag bits are
			// dropped.
			return fieldHeader & 0x3fff;
		}

		/// <summary>
		/// Returns a Field Header consisting of the field id and field defined specifier.
		/// </summary>
		/// <param name="fieldId">The unsigned 14-bit Field Id.</param>
		/// <param name="isFieldDefined">A boolean value which indicates that the field is defined.</param>
		/// <param name="isFieldRulesPresent">A boolean value which indicates that Field Rules are present.</param>
		/// <returns>A 16-bit Field Header value.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static ushort GetFieldHeader(int fieldId, bool isFieldDefined, bool isFieldRulesPresent)
		{
			// Bit 15 is set when the field is not defined, and bit 14 (FieldIdLength) marks field
			// rules. For id 5, defined, with rules: 5 | 0x4000 = 0x4005. An id wider than 14 bits
			// would spill into the flag bits.
			return (ushort)(fieldId | BoolToInt(!isFieldDefined) << 15
					| BoolToInt(isFieldRulesPresent) << FieldIdLength);
		}

		/// <summary>
		/// Same layout without the rules bit, so bit 14 stays clear unless fieldId itself reaches
		/// it.
		/// </summary>
		public static ushort GetFieldHeader(int fieldId, bool isFieldDefined)
		{
			return (ushort)(fieldId | BoolToInt(!isFieldDefined) << 15);
		}

		/// <summary>
		/// Determines if the Field Header specifies a defined field.
		/// </summary>
		/// <param name="fieldHeader">The 16-bit Field Header value.</param>
		/// <returns>True if the Field Header specifies a defined field; otherwise, false.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static bool IsFieldDefined(int fieldHeader)
		{
			// A clear top bit means defined; 0x8005 reads as undefined.
			return (fieldHeader >> 15 & 1) == 0;
		}

		/// <summary>
		/// Determines if the Field Header specifies field rule(s).
		/// </summary>
		/// <param name="fieldHeader">The 16-bit Field Header value.</param>
		/// <returns>True if the Field Header specifies field rule(s), otherwise false.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static bool IsFieldRulesPresent(int fieldHeader)
		{
			// Tests bit 14, the rules-present flag; 0x4005 gives true.
			return !((fieldHeader >> FieldIdLength & 1) == 0);
		}

		/// <summary>
		/// Converts a boolean to an int(false = 0, true = 1).
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		protected static int BoolToInt(bool b)
		{
			return b ? 1 : 0;
		}
	}
}
