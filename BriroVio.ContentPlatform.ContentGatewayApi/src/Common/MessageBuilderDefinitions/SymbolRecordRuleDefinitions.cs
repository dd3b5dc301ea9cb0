namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message symbol record update expression definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	public class SymbolRecordRuleDefinitions
	{
		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetNone = 0;

		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetTranslator = 1;
	
		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetContentServer = 2;

		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetCopy = 3;

		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetPartialBitUpdate = 4;

		/// <summary>
		/// Indicates which update expression the ContentGateway should evaluate for this symbol.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte RuleSetPartialByteUpdate = 5;

		/// <summary>
		/// Indicates the number of RuleSets currently supported by the ContentGateway.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const byte NumberOfRuleSets = 6;
	}
}
