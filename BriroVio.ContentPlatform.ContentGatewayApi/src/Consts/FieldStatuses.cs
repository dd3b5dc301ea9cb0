namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    /// <summary>
    /// Status codes fit in a byte, and FieldStatusToString maps each one to a lowercase text name.
    /// </summary>
    public class FieldStatuses {
        // Field was defined for the specified record and the specified permission set.
        public const byte FieldStatusDefined = 0;
        // Field was undefined for the specified record and the specified permission set.
        public const byte FieldStatusUndefined = 1;
        // Field was not found on the specified record and/or its associated metadata.
        public const byte FieldStatusNotFound = 2;
        // Field was not permissioned for the specified permission set.
        public const byte FieldStatusNotPermissioned = 3;

        // Statuses of a field rule in a field list; Overwritten is the highest.
        public const byte Defined = FieldStatusDefined;
        public const byte Initialized = 1;
        public const byte WritesApplied = 2;
        public const byte Overwritten = 3;

        /// <summary>
        /// Returns null for any value outside 0 to 3, so callers must check for null before using
        /// the result.
        /// </summary>
        public static string FieldStatusToString(byte fieldStatus) {
            switch (fieldStatus) {
                case 0:
                    return "defined";
                case 1:
                    return "undefined";
                case 2:
                    return "not found";
                case 3:
                    return "not permissioned";
                default:
                    return null;
            }
        }
    }
}
