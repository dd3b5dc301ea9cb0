/*
 * Enumerates the middleware's result codes, each tagged with a readable EnumDescription text. Only
 * the first value is given explicitly; the rest count upward from zero in declaration order.
 * Inserting an entry in the middle therefore renumbers every later entry, which matters wherever
 * these numbers are stored or exchanged. After StatusCodeNum come aliases that give existing
 * numbers further names rather than adding codes.
 */
using BriroVio.Middleware.Misc;
namespace BriroVio.Middleware
{
    public enum StatusCode
    {
        /// <summary>
        /// Set to zero, so a StatusCode field that was never assigned (the enum's default) reads as
        /// success.
        /// </summary>
        [EnumDescription("success")]
        StatusCodeSuccess = 0,
        [EnumDescription("failure")]
        StatusCodeFailure,
        [EnumDescription("exit")]
        StatusCodeExit,
        /// <summary>
        /// Counting on from success at 0, StatusCodeFailure is 1, StatusCodeExit is 2 and
        /// StatusCodeShuttingDown is 3.
        /// </summary>
        [EnumDescription("shutting down")]
        StatusCodeShuttingDown,
        [EnumDescription("unhandled exception")]
        StatusCodeUnhandledException,
        [EnumDescription("unrecognized")]
        StatusCodeUnrecognized,
        [EnumDescription("not found")]
        StatusCodeNotFound,
        [EnumDescription("timeout")]
        StatusCodeTimeout,
        [EnumDescription("unchanged")]
        StatusCodeUnchanged,
        [EnumDescription("pending")]
        StatusCodePending,
        [EnumDescription("access denied")]
        StatusCodeAccessDenied,
        /// <summary>
        /// By the same counting, buffer overflow is 11 and buffer underrun is 12, two distinct
        /// codes.
        /// </summary>
        [EnumDescription("buffer overflow")]
        StatusCodeBufferOverflow,
        [EnumDescription("buffer underrun")]
        StatusCodeBufferUnderrun,
        [EnumDescription("not supported")]
        StatusCodeNotSupported,
        [EnumDescription("not initialized")]
        StatusCodeNotInitialized,
        [EnumDescription("missing args")]
        StatusCodeMissingArgs,
        [EnumDescription("not open")]
        StatusCodeNotOpen,
        [EnumDescription("already open")]
        StatusCodeAlreadyOpen,
        [EnumDescription("disabled")]
        StatusCodeDisabled,
        /// <summary>
        /// StatusCodeInvalidEndpoint is 19 and StatusCodeInvalidPort is 20. The combined
        /// StatusCodeInvalidEndpointPort further down is a separate code, 56, not a mix of the two.
        /// </summary>
        [EnumDescription("invalid endpoint")]
        StatusCodeInvalidEndpoint,
        [EnumDescription("invalid port")]
        StatusCodeInvalidPort,
        [EnumDescription("invalid version")]
        StatusCodeInvalidVersion,
        [EnumDescription("invalid length")]
        StatusCodeInvalidLength,
        [EnumDescription("invalid parameter")]
        StatusCodeInvalidParameter,
        [EnumDescription("invalid name")]
        StatusCodeInvalidName,
        [EnumDescription("invalid format")]
        StatusCodeInvalidFormat,
        [EnumDescription("invalid index")]
        StatusCodeInvalidIndex,
        [EnumDescription("invalid key")]
        StatusCodeInvalidKey,
        [EnumDescription("invalid field type")]
        StatusCodeInvalidFieldType,
        [EnumDescription("invalid field")]
        StatusCodeInvalidField,
        [EnumDescription("invalid record")]
        StatusCodeInvalidRecord,
        [EnumDescription("invalid table")]
        StatusCodeInvalidTable,
        [EnumDescription("invalid protocol")]
        StatusCodeInvalidProtocol,
        [EnumDescription("undefined field")]
        StatusCodeUndefinedField,
        [EnumDescription("no primary key")]
        StatusCodeNoPrimaryKey,
        [EnumDescription("mismatch")]
        StatusCodeMismatch,
        /// <summary>
        /// StatusCodeOutOfRange is 36. StatusCodeRequestValueOutOfRange in the alias block shares
        /// this number.
        /// </summary>
        [EnumDescription("out of range")]
        StatusCodeOutOfRange,
        [EnumDescription("stale data")]
        StatusCodeStale,
        [EnumDescription("item deleted")]
        StatusCodeDeleted,
        [EnumDescription("empty")]
        StatusCodeEmpty,
        [EnumDescription("full")]
        StatusCodeFull,
        [EnumDescription("heap empty")]
        StatusCodeHeapEmpty,
        /// <summary>
        /// StatusCodeWrongState is 42 and is also reached through the alias TransitionError.
        /// </summary>
        [EnumDescription("wrong state")]
        StatusCodeWrongState,
        [EnumDescription("not connected")]
        StatusCodeNotConnected,
        [EnumDescription("already connected")]
        StatusCodeAlreadyConnected,
        [EnumDescription("already defined")]
        StatusCodeAlreadyDefined,
        [EnumDescription("not created")]
        StatusCodeNotCreated,
        [EnumDescription("already exists")]
        StatusCodeAlreadyExists,
        [EnumDescription("in use")]
        StatusCodeInUse,
        [EnumDescription("end of data")]
        StatusCodeEndOfData,
        [EnumDescription("already listening")]
        StatusCodeAlreadyListening,
        [EnumDescription("not shareable")]
        StatusCodeNotShareable,
        [EnumDescription("connection refused")]
        StatusCodeConnectionRefused,
        [EnumDescription("interrupted")]
        StatusCodeInterrupted,
        [EnumDescription("ignored")]
        StatusCodeIgnored,
        [EnumDescription("too many requests outstanding")]
        StatusCodeTooManyRequests,
        [EnumDescription("invalid endpoint-port")]
        StatusCodeInvalidEndpointPort,
        [EnumDescription("host not found")]
        StatusCodeHostNotFound,
        [EnumDescription("invalid user")]
        StatusCodeInvalidUser,
        [EnumDescription("invalid password")]
        StatusCodeInvalidPassword,
        [EnumDescription("invalid url")]
        StatusCodeInvalidUrl,
        [EnumDescription("not a directory")]
        StatusCodeNotADirectory,
        [EnumDescription("busy")]
        StatusCodeBusy,
        [EnumDescription("expired")]
        StatusCodeExpired,
        [EnumDescription("host unreachable")]
        StatusCodeHostUnreachable,
        [EnumDescription("network unreachable")]
        StatusCodeNetworkUnreachable,
        [EnumDescription("not licensed")]
        StatusCodeNotLicensed,
        [EnumDescription("address not available")]
        StatusCodeAddressNotAvailable,
        [EnumDescription("no such device")]
        StatusCodeNoSuchDevice,
        [EnumDescription("quota exceeded")]
        StatusCodeQuotaExceeded,
        [EnumDescription("invalid service id")]
        StatusCodeInvalidServiceID,
        [EnumDescription("path not found")]
        StatusCodePathNotFound,
        [EnumDescription("invalid handle")]
        StatusCodeInvalidHandle,
        [EnumDescription("invalid address")]
        StatusCodeInvalidAddress,
        [EnumDescription("insufficient resources")]
        StatusCodeInsufficientResources,
        [EnumDescription("no proxy configured")]
        StatusCodeNoProxyConfigured,
        [EnumDescription("missing fields")]
        StatusCodeMissingFields,
        [EnumDescription("invalid user type")]
        StatusCodeInvalidUserType,
        [EnumDescription("undefined length")]
        StatusCodeUndefinedLength,
        /// <summary>
        /// From here some names drop the StatusCode prefix, but they are ordinary members that keep
        /// counting on from StatusCodeUndefinedLength at 78. ApiNotInConnectedState is 79 and
        /// NotLoggedOn is 80.
        /// </summary>
        [EnumDescription("api not in connected state")]
        ApiNotInConnectedState,
        [EnumDescription("not logged on")]
        NotLoggedOn,
        [EnumDescription("missing user id")]
        MissingUserId,
        [EnumDescription("missing password")]
        MissingPassword,
        [EnumDescription("user name in use")]
        UsernameInUse,
        /// <summary>
        /// The prefixed StatusCodeNotAvailable is 84 and sits among the unprefixed names, so the
        /// prefix says nothing about where a member falls in the numbering.
        /// </summary>
        [EnumDescription("not available")]
        StatusCodeNotAvailable,
        [EnumDescription("failed prerequisite")]
        FailedPrerequisite,
        [EnumDescription("system error")]
        SystemError,
        [EnumDescription("internal software error")]
        InternalSoftware,
        [EnumDescription("unknown service message")]
        UnknownServiceMessage,
        [EnumDescription("message type not same as sent")]
        ErrorMessageTypeNotSameAsSent,
        [EnumDescription("invalid content gateway request")]
        ErrorContentGatewayInvalidRequest,
        [EnumDescription("bad pattern")]
        Gateway_BadPattern,
        [EnumDescription("not a message of the open service")]
        CCAT_OpenServiceNonMsg,
        [EnumDescription("field not defined")]
        FieldNotDefined,
        [EnumDescription("unexpected field status")]
        UnexpectedFieldStatus,
        /// <summary>
        /// The four field-type codes here run from 95 to 98, the last real codes before
        /// StatusCodeNum.
        /// </summary>
        [EnumDescription("unknown field type status")]
        UnknownMelvilixFieldTypeStatus,
        [EnumDescription("field type mismatch")]
        MelvilixFieldTypeMismatch,
        [EnumDescription("field type is valid")]
        MelvilixFieldTypeIsValid,
        [EnumDescription("field type has been overwritten")]
        MelvilixFieldTypeHasBeenOverwritten,
        /// <summary>
        /// With 100 entries starting at zero, StatusCodeNum is 99, the number of distinct codes.
        /// Its empty description marks it as a count rather than a result.
        /// </summary>
        [EnumDescription("")]
        StatusCodeNum, // This item must remain last of the values; the names below are aliases.

        // Names used by the content gateway client for existing codes.
        Success = StatusCodeSuccess,
        /// <summary>
        /// An alias has the same value as its target and no EnumDescription of its own. So 0 cannot
        /// tell Success, Normal and StatusCodeSuccess apart, and turning it into a name may give
        /// any of them.
        /// </summary>
        Normal = StatusCodeSuccess,
        Pending = StatusCodePending,
        PendingAsync = StatusCodePending,
        /// <summary>
        /// TimedOut and TimeLimitExceeded both equal StatusCodeTimeout, 7, so a switch on
        /// StatusCode cannot give them separate case labels.
        /// </summary>
        TimedOut = StatusCodeTimeout,
        TimeLimitExceeded = StatusCodeTimeout,
        InvalidArguments = StatusCodeInvalidParameter,
        StatusCodeRequestValueOutOfRange = StatusCodeOutOfRange,
        StatusCodeUnsupportedVersion = StatusCodeInvalidVersion,
        IncompatibleApiVersions = StatusCodeInvalidVersion,
        /// <summary>
        /// Three aliases collapse onto StatusCodeInvalidFormat, 25, so invalid data, encoding
        /// errors and malformed messages all carry one number.
        /// </summary>
        StatusCodeInvalidData = StatusCodeInvalidFormat,
        EncodingError = StatusCodeInvalidFormat,
        CCAT_MalformedMessage = StatusCodeInvalidFormat,
        TransitionError = StatusCodeWrongState,
        /// <summary>
        /// This alias targets an unprefixed member: StatusCodeNotLoggedOn equals NotLoggedOn, 80.
        /// </summary>
        StatusCodeNotLoggedOn = NotLoggedOn
    }
}
