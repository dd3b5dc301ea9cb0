namespace BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions
{
/// <summary>
/// Enumerates the ContentGateway message record message header definitions.
/// </summary>
/// <remarks>For internal BriroVio use only.</remarks>
/// <exclude/>
	public class RecordMessageHeaderDefinitions
	{
		/// <summary>
		/// Indicates the bit mask for the Message Header.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const MessageType MESSAGE_TYPE = MessageType.MessageTypeRecord;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsDeleteOffset = 0;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsDeleteLength = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsRefreshOffset = 1;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsRefreshLength = 1;
		
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsDeleteBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsDeleteBitShift = 2;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsRefreshBitMask = 0x0001;
		/// <summary>
		/// Indicates the bit mask for the Message Header structure.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		private const int MessageHeaderFlagsRefreshBitShift = 1;

		/// <summary>
		/// Returns the Message Header Flags constructed as specified with the Message Type bit set to MessageTypeRecord.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageHeader(bool isDelete, bool isRefresh)
		{
			// Record headers default to the record message type.
			return GetMessageHeader(isDelete, isRefresh, MessageType.MessageTypeRecord);	
		}

		/// <summary>
		/// Returns the Message Header Flags constructed as specified.
		/// </summary>
		/// <remarks>For internal BriroVio use only.</remarks>
		public static byte GetMessageHeader(bool isDelete, bool isRefresh, MessageType messageType)
		{
			// Delete is flag value 4 and refresh is 2, matching the private shift constants 2 and
			// 1. With both set on type 2: flags 6, header 0xC2.
			return MessageHeaderDefinitions.GetMessageHeader(
					(isDelete ? 4 : 0) 
					| (isRefresh ? 2 : 0), 
					(int)messageType);
		}
	}
}
