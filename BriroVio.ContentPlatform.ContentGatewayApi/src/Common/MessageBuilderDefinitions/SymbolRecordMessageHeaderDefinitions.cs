using System;
using System.Linq;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message symbol record message header definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	public class SymbolRecordMessageHeaderDefinitions
	{
		/// <summary>
		/// Indicates the bit mask for the Message Header.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const MessageType MsgType = MessageType.MessageTypeSymbolRecord;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsExpandedFormatOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsExpandedFormatLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsDoNotAddOffset = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsDoNotAddLength = 1;
		
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const short FlagsExpandedFormatBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsExpandedFormatBitShift = 7;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const short FlagsDoNotAddBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int FlagsDoNotAddBitShift = 6;

		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageHeaderFlagsDeleteOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageHeaderFlagsDeleteLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageHeaderFlagsCompositeOffset = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		internal const int MessageHeaderFlagsCompositeLength = 1;
		
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private static int MessageHeaderFlagsDeleteBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private static int MessageHeaderFlagsDeleteBitShift = 2;
		/// <summary>
		/// Indicates the bit mask for the Message Header Flags structure.
		/// </summary>
		private static int MessageHeaderFlagsCompositeBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private static int MessageHeaderFlagsCompositeBitShift = 1;

		/// <summary>
		/// The maximum length of a symbol name that can be containable in a symbol record or a symbol list.
		/// </summary>
		/// <remarks>This constant is intended for clients using the <see cref="SymbolDefinitionBase" />.</remarks>
		public static int MaxSymbolLength = 255;

		/// <summary>
		/// Constructs the Message Header Flags structure from the appropriate parameters.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetFlags(bool isExpandedFormat, bool isDoNotAdd)
		{
			// Expanded format is bit 7 (128) and do-not-add is bit 6 (64).
			return (byte)((isExpandedFormat ? 128 : 0) | (isDoNotAdd ? 64 : 0));
		}

		/// <summary>
		/// Returns the Message Header Flags constructed as specified.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageHeader(bool isDelete, bool isComposite)
		{
			// Symbol record headers default to the symbol record message type.
			return GetMessageHeader(isDelete, isComposite, MessageType.MessageTypeSymbolRecord);	
		}

		/// <summary>
		/// Returns the Message Header Flags constructed as specified.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageHeader(bool isDelete, bool isComposite, MessageType messageType)
		{
			// Delete is 1 << 2 = 4 and composite is 1 << 1 = 2, then packed into the top three
			// header bits as in MessageHeaderDefinitions.
			return MessageHeaderDefinitions.GetMessageHeader(
					(isDelete ? (MessageHeaderFlagsDeleteBitMask << MessageHeaderFlagsDeleteBitShift) : 0) 
					| (isComposite ? (MessageHeaderFlagsCompositeBitMask << MessageHeaderFlagsCompositeBitShift) : 0), 
					(int)messageType);
		}

	}
}
