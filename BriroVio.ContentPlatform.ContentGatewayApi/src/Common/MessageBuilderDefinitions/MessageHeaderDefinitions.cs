namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message message header definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	[global::System.CLSCompliant(false)]
	public class MessageHeaderDefinitions
	{
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public const int FlagsLength = 3;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageTypeOffset = 3;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageTypeLength = 5;
		
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsBitMask = 0x0007;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsBitShift = 5;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageTypeBitMask = 0x001F;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageTypeBitShift = 0;

		/// <summary>
		/// Return the full Message Header from the specified Message Header Flags structure and Message Type value.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageHeader(long flags, int messageType)
		{
			// Flags go in the top three bits and the type in the low five. For flags 4 and type 2:
			// (4 << 5) | 2 = 0x82. Flags above 7 or types above 31 overflow the byte or collide
			// with each other.
			return (byte)((flags << FlagsBitShift) | messageType);
		}

		/// <summary>
		/// Given the full Message Header, return the Message Type.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageType(byte messageHeader)
		{
			// Keeps the low five bits, so the type is 0 to 31.
			return (byte)(messageHeader & MessageTypeBitMask);
		}

		/// <summary>
		/// Given the full Message Header, return the Flags.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static ushort GetFlags(byte messageHeader)
		{
			// Shifts the top three bits down; 0x82 gives flags 4.
			return (ushort)((messageHeader >> FlagsBitShift) & FlagsBitMask);
		}
	}
}
