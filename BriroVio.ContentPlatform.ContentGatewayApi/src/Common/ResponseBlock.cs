/*
 * Holds the outcome of one request block as read from a response: a status, flags, three symbol
 * keys, relationship and permission ids, permission level data and field data. Keys, permission
 * level data and field data are created lazily, so readers and the deserializer can fill them
 * without null checks. Helper methods turn the status and flags into text and tell callers whether
 * the block carries data and whether the response key means anything.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class ResponseBlock {
        /// <summary>
        /// No value 1 is defined; older messages used status 1 for stale data, and the deserializer
        /// rewrites it to StatusSuccess plus FlagStale.
        /// </summary>
        public enum StatusEnum : byte {
            StatusSuccess = 0,
            StatusSourceNotFound = 2,
            StatusSourceNotPermissioned = 3,
            StatusRelationshipNotFound = 4,
            StatusRelationshipNotPermissioned = 5,
            StatusNavigationNotFound = 6,
            StatusNavigationNotPermissioned = 7,
            StatusTargetNotFound = 8,
            StatusTargetNotPermissioned = 9,
            StatusInternalError = 10,
            StatusInvalidSourceTable = 11,
            StatusPermissionLevelNotAvailable = 12
        }

        public StatusEnum Status;
        public const int FlagNone = 0x0;
        public const int FlagStale = 0x1;
        public byte Flags;
        /// <summary>
        /// These three keys are internal so the deserializer can reach them, but outside code
        /// should go through the properties below, which create them on first use.
        /// </summary>
        internal SymbolId resolvedKey;
        internal SymbolId requestedKey;
        internal SymbolId responseKey;
        public int RelationshipId;
        public int PermissionId;
        /// <summary>
        /// Only set when Status is StatusSuccess; for other statuses it keeps its previous value.
        /// </summary>
        public byte permissionLevel;
        private PermissionLevelData permissionLevelData;
        private FieldData fieldData;

        public SymbolId ResolvedKey {
            get {
                if (resolvedKey == null) {
                    resolvedKey = new SymbolId();
                }
                return resolvedKey;
            }
        }

        public SymbolId RequestedKey {
            get {
                if (requestedKey == null) {
                    requestedKey = new SymbolId();
                }
                return requestedKey;
            }
        }

        public SymbolId ResponseKey {
            get {
                if (responseKey == null) {
                    responseKey = new SymbolId();
                }
                return responseKey;
            }
        }

        public PermissionLevelData PermissionLevelData {
            get {
                if (permissionLevelData == null) {
                    permissionLevelData = new PermissionLevelData();
                }
                return permissionLevelData;
            }
        }

        public FieldData FieldData {
            get {
                if (fieldData == null) {
                    fieldData = new FieldData();
                }
                return fieldData;
            }
        }

        /// <summary>
        /// Only StatusSuccess counts as valid; the deserializer reads permission level and field
        /// data just in that case.
        /// </summary>
        public bool IsValidResponse() {
            if (Status == StatusEnum.StatusSuccess) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The response key is meaningful for success, target not found, target not permissioned
        /// and permission level not available. Every other status, including source, relationship
        /// and navigation failures, returns false through the default branch.
        /// </summary>
        public bool IsResponseKeyDefined() {
            switch (Status) {
                case StatusEnum.StatusSuccess:
                case StatusEnum.StatusTargetNotFound:
                case StatusEnum.StatusTargetNotPermissioned:
                case StatusEnum.StatusPermissionLevelNotAvailable:
                    return true;
                case StatusEnum.StatusInternalError:
                case StatusEnum.StatusInvalidSourceTable:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes a raw byte so values read off the wire can be printed; a byte with no matching
        /// status, such as 1 or 13, returns null rather than text.
        /// </summary>
        public static string StatusToString(byte status) {
            switch (status) {
                case (byte) StatusEnum.StatusSuccess:
                    return "success";
                case (byte) StatusEnum.StatusSourceNotFound:
                    return "source not found";
                case (byte) StatusEnum.StatusSourceNotPermissioned:
                    return "source not permissioned";
                case (byte) StatusEnum.StatusRelationshipNotFound:
                    return "relationship not found";
                case (byte) StatusEnum.StatusRelationshipNotPermissioned:
                    return "relationship not permissioned";
                case (byte) StatusEnum.StatusNavigationNotFound:
                    return "navigation not found";
                case (byte) StatusEnum.StatusNavigationNotPermissioned:
                    return "navigation not permissioned";
                case (byte) StatusEnum.StatusTargetNotFound:
                    return "target not found";
                case (byte) StatusEnum.StatusTargetNotPermissioned:
                    return "target not permissioned";
                case (byte) StatusEnum.StatusInternalError:
                    return "internal error";
                case (byte) StatusEnum.StatusInvalidSourceTable:
                    return "invalid source table";
                case (byte) StatusEnum.StatusPermissionLevelNotAvailable:
                    return "permission level not available";
            }
            return null;
        }

        /// <summary>
        /// Returns "none" for 0 and "stale" when bit 0x1 is set; any other bits alone give an empty
        /// string, so 0x2 yields "" and 0x3 yields "stale".
        /// </summary>
        public string FlagsToString(int flags) {
            string retVal = "";
            if (flags == FlagNone) {
                return "none";
            }
            if ((flags & FlagStale) != 0) {
                retVal = "stale";
            }
            return retVal;
        }
    }
}
