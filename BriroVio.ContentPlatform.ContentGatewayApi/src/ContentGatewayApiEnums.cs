using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	/// <summary>
	/// Connection state of a ContentGatewayClient.
	/// </summary>
	public enum StateEnum
	{
		StateUninitialized,
		StateInitialized,
		StateW4Connect,
		StateLoggedOn,
		StateW4Disconnect
	}

	/// <summary>
	/// Tick conflation sends every update; the other types carry a conflation interval.
	/// </summary>
	public enum ConflationType : byte
	{
		ConflationTypeNone = 0,
		Tick = 1
	}

	public enum DynamicConflationTrigger : byte
	{
	}

	public enum UserTypeEnum : byte
	{
		UserTypeCSharpApi = 1
	}

	public enum EventTypeEnum : byte
	{
		EventTypeNone = 0
	}

	/// <summary>
	/// The record message types of the message header (five bits), and the news update message type.
	/// </summary>
	public enum MessageType
	{
		MessageTypeRecord = 1,
		MessageTypeSymbolRecord = 2,
		ENS_ContentGatewayNewsUpdateMessage = MessageTypes.GatewayMessageNewsUpdate
	}

	public enum MessageTypeEnum
	{
		GetNextRequest = MessageTypes.GatewayRequestGetNext,
		GetPreviousRequest = MessageTypes.GatewayRequestGetPrevious,
		GetMultipleEqualRequest = MessageTypes.GatewayRequestGetMultipleEqual,
		GetMultiplePatternMatchRequest = MessageTypes.GatewayRequestGetMultiplePatternMatch,
		GetMultiplePatternMatchListRequest = MessageTypes.GatewayRequestGetMultiplePatternMatchList,
		GetMultipleMatchRequest = MessageTypes.GatewayRequestGetMultipleMatch,
		GetNewsStoriesRequest = MessageTypes.GatewayRequestGetNewsStories,
		GetPermissionInfoRequest = MessageTypes.GatewayRequestGetPermissionInfo,
		GetRelationshipInfoListRequest = MessageTypes.GatewayRequestGetRelationshipInfoList,
		GetUniversalFieldHelperMapRequest = MessageTypes.GatewayRequestGetUniversalFieldHelperMap,
		GetTableInfoListRequest = MessageTypes.GatewayRequestGetTableInfoList,
		GetTableSpecificationRequest = MessageTypes.GatewayRequestGetTableSpecification
	}

	public enum CwMessageType
	{
		CwRecordUpdate = MessageTypes.GatewayMessageRecordUpdate
	}

	public enum BuiltInTableEnum
	{
		TableNone = 0
	}

	public enum SchemaTypeEnum
	{
		Output = 1
	}

	public enum FieldStatusEnum : byte
	{
		FieldStatusOk = FieldStatuses.FieldStatusDefined
	}

	/// <summary>
	/// Message versions up to Alpha4 carry a context with each symbol id of a subscription map.
	/// </summary>
	public enum ContentGatewayApiMessageProtocol : byte
	{
		Alpha4 = 6
	}

	/// <summary>
	/// Field ids of the feed conflation change message.
	/// </summary>
	public enum FeedConflationMessageFieldIds : byte
	{
		PermissionLevel = 1,
		TableId = 2,
		PreviousConflationInterval = 3,
		ConflationInterval = 4
	}

	public class MelvilixProtocol
	{
		public const byte MessageVersion5 = 5;
		public const byte MessageVersion6 = 6;
		public const byte MessageVersion9 = 9;
	}

	public class MessageVersions
	{
		public const byte V6 = 6;
		public const byte V8 = 8;
	}

	[global::System.CLSCompliant(false)]
	public class CwMessageConstants
	{
		public const uint WildSymbolContext = unchecked((uint)MiscConsts.ContextUndefined);
	}
}
