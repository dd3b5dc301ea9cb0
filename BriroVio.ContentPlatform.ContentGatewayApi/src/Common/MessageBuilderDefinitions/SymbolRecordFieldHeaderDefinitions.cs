namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message symbol record field header definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	[global::System.CLSCompliant(false)]
	public class SymbolRecordFieldHeaderDefinitions : FieldHeaderDefinitions
	{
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
			// Builds the base header without rules, then ORs bit 14 when rules are present; the
			// result matches the base three-argument overload.
			return (ushort)(FieldHeaderDefinitions.GetFieldHeader(fieldId, isFieldDefined)
					| BoolToInt(isFieldRulesPresent) << 14);
		}
		
		/// <summary>
		/// Determines if the Field Header specifies a defined field.
		/// </summary>
		/// <param name="fieldHeader">The 16-bit Field Header value.</param>
		/// <returns>True if the Field Header specifies a defined field; otherwise, false.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public new static bool IsFieldDefined(int fieldHeader)
		{
			// Same test as the base class: bit 15 clear means defined.
			return (fieldHeader >> 15 & 1) == 0;
		}
	}
}
