namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message field rule definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	public class FieldRuleDefinitions
	{
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleDoNotUpdateOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleDoNotUpdateLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleReservedOffset = 1;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleReservedLength = 4;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleFieldStatusOffset = 5;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleFieldStatusLength = 3;
		
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleDoNotUpdateBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit shift for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleDoNotUpdateBitShift = 7;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleReservedBitMask = 0x000F;
		/// <summary>
		/// Indicates the bit shift for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleReservedBitShift = 3;
		/// <summary>
		/// Indicates the bit mask for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleFieldStatusBitMask = 0x0007;
		/// <summary>
		/// Indicates the bit shift for the Field Rule structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FieldRuleFieldStatusBitShift = 0;

		/// <summary>
		/// Given the full Field Rules, it returns the Field Status.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static short GetFieldStatus(short fieldRules)
		{
			// Status sits in the low three bits, so values range from 0 to 7.
			return (short)(fieldRules & FieldRuleFieldStatusBitMask);
		}

		/// <summary>
		/// Returns a boolean value indicating whether the client should update the field.
		/// </summary>
		/// <param name="fieldRules">The Field Rules.</param>
		/// <returns>True if the client should update the field; otherwise, false.</returns>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static bool ShouldUpdateField(short fieldRules)
		{
			// The do-not-update flag is bit 7; a rules byte of 0x80 gives false, 0x05 gives true.
			return (fieldRules >> FieldRuleDoNotUpdateBitShift
					& FieldRuleDoNotUpdateBitMask) == 0;
		}
	}
}
