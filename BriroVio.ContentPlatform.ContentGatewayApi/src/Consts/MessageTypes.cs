/*
 * Defines ushort codes for the messaging middleware: message class numbers, then request and
 * message operation codes for the content gateway and for the publishing gateway. Every code is a
 * literal constant, so nothing here is computed at run time. Request codes and message codes are
 * separate sets whose numeric ranges overlap, so a code's meaning depends on whether it travels as
 * a request or as a message. A private helper forwards to the middleware's MakeMessageType.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    /// <summary>
    /// ushort is not a CLS-compliant type, so CLSCompliant(false) keeps the public ushort constants
    /// from raising CLS-compliance warnings in an assembly marked as compliant.
    /// </summary>
    [global::System.CLSCompliant(false)]
    public class MessageTypes {
        // Message Classes
        public const ushort MessageClassSystem = 0;
        /// <summary>
        /// The service classes run consecutively from 32 to 40, while System stays at 0, well apart
        /// from them.
        /// </summary>
        public const ushort MessageClassContentServer = 32;
        public const ushort MessageClassContentGateway = 33;
        public const ushort MessageClassSymbolDirectory = 34;
        public const ushort MessageClassRefreshRequester = 35;
        public const ushort MessageClassHistoryManager = 36;
        public const ushort MessageClassIngest = 37;
        public const ushort MessageClassNewsServer = 38;
        public const ushort MessageClassWorkstationService = 39;
        public const ushort MessageClassPublishingGateway = 40;

        // Request Operations
        public const ushort GatewayRequestUnsubscribeCookieSymbol = 8449;
        /// <summary>
        /// Request codes climb by one from 8449 to 8481 with no gaps; 8448 is 33 × 256 (0x2100), so
        /// the high byte of each code equals MessageClassContentGateway.
        /// </summary>
        public const ushort GatewayRequestGetFirst = 8450;
        public const ushort GatewayRequestGetLast = 8451;
        public const ushort GatewayRequestGetNext = 8452;
        public const ushort GatewayRequestGetPrevious = 8453;
        public const ushort GatewayRequestGetEqual = 8454;
        public const ushort GatewayRequestGetMultipleEqual = 8455;
        public const ushort GatewayRequestGetMultiplePatternMatch = 8456;
        public const ushort GatewayRequestSubscribeFeed = 8457;
        public const ushort GatewayRequestUnsubscribeFeed = 8458;
        public const ushort GatewayRequestUnsubscribeCookie = 8459;
        public const ushort GatewayRequestGetFirstHistory = 8460;
        public const ushort GatewayRequestGetNextHistory = 8461;
        public const ushort GatewayRequestGetFirstIntraday = 8462;
        public const ushort GatewayRequestGetNextIntraday = 8463;
        public const ushort GatewayRequestGetFirstTicks = 8464;
        public const ushort GatewayRequestGetNextTicks = 8465;
        public const ushort GatewayRequestUnsubscribeAll = 8466;
        public const ushort GatewayRequestGetMultiplePatternMatchList = 8467;
        public const ushort GatewayRequestGetSubscriptionInfo = 8468;
        public const ushort GatewayRequestGetMatch = 8469;
        public const ushort GatewayRequestSubscribeTable = 8470;
        public const ushort GatewayRequestGetSymbols = 8471;
        public const ushort GatewayRequestGetMultipleMatch = 8472;
        public const ushort GatewayRequestGetServerInfo = 8473;
        public const ushort GatewayRequestGetPermissionInfo = 8474;
        public const ushort GatewayRequestGetNewsStories = 8475;
        public const ushort GatewayRequestGetTableInfoList = 8476;
        public const ushort GatewayRequestGetTableSpecification = 8477;
        public const ushort GatewayRequestGetUniversalFieldHelperMap = 8478;
        public const ushort GatewayRequestGetRelationshipInfoList = 8479;
        public const ushort GatewayRequestUpdateSubscriptionConflationParameters = 8480;
        public const ushort GatewayRequestUpdateClientConflationParameters = 8481;

        // Message Operations
        public const ushort GatewayMessageRecordUpdate = 8448;
        /// <summary>
        /// 8449 also names the first request code above, and 8450–8471 overlap further request
        /// codes, so a handler has to know whether it holds a request or a message before matching
        /// on these values.
        /// </summary>
        public const ushort GatewayMessageReport = 8449;
        public const ushort GatewayMessageGreeting = 8450;
        public const ushort GatewayMessageUnsubscribeAll = 8451;
        public const ushort GatewayMessageUnsubscribeCookieList = 8452;
        public const ushort GatewayMessageUnsubscribeCookieSymbolList = 8453;
        public const ushort GatewayMessageGetUserIdCount = 8454;
        public const ushort GatewayMessageUserIdCount = 8455;
        public const ushort GatewayMessageSubLogon = 8456;
        public const ushort GatewayMessageSubLogoff = 8457;
        public const ushort GatewayMessageFailover = 8458;
        public const ushort GatewayMessageStats = 8459;
        public const ushort GatewayMessageInternalLogoff = 8460;
        public const ushort GatewayMessageContentGatewayInfoUpdate = 8461;
        public const ushort GatewayMessageNewsUpdate = 8462;
        /// <summary>
        /// Numbering jumps from 8462 to 8469 here, so code that walks 8448..8471 meets unassigned
        /// values in between.
        /// </summary>
        public const ushort GatewayMessageHeartbeat = 8469;
        public const ushort GatewayMessageFeedConflationChange = 8470;
        public const ushort GatewayMessageDynamicConflationChange = 8471;

        // Request Operations
        public const ushort PublishingGatewayRequestPublishSymbolRecord = 10240;
        /// <summary>
        /// Publishing codes start at 10240, which is 40 × 256 (0x2800), so their high byte equals
        /// MessageClassPublishingGateway.
        /// </summary>
        public const ushort PublishingGatewayRequestDeleteSymbolRecord = 10241;
        public const ushort PublishingGatewayRequestGetServerInfo = 10242;
        public const ushort PublishingGatewayRequestPublishRecord = 10243;
        public const ushort PublishingGatewayRequestDeleteRecord = 10244;
        public const ushort PublishingGatewayRequestGetPermissionInfo = 10245;

        // Message Operations
        public const ushort PublishingGatewayMessageReport = 10240;
        /// <summary>
        /// Publishing message codes reuse 10240–10245 from the publishing request block, so again
        /// the direction of traffic decides which name applies.
        /// </summary>
        public const ushort PublishingGatewayMessageFailover = 10241;
        public const ushort PublishingGatewayMessageStats = 10242;
        public const ushort PublishingGatewayMessageGreeting = 10243;
        public const ushort PublishingGatewayMessageGetUserIdCount = 10244;
        public const ushort PublishingGatewayMessageUserIdCount = 10245;

        /// <summary>
        /// Passes both arguments unchanged to MiddlewareMessageTypes.MakeMessageType and returns
        /// its result. Being private, it is reachable only inside this class, and const fields
        /// cannot call it because a const initializer must be a compile-time constant.
        /// </summary>
        private static ushort MakeMessageType(ushort messageClass, ushort id) {
            return MiddlewareMessageTypes.MakeMessageType(messageClass, id);
        }
    }
}
