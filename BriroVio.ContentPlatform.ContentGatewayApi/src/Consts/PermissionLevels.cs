 /*
  * Permission level codes: realtime 0 and delayed 1 are covered by PermissionLevelCount (2), while
  * default 0xff lies outside that range. PermissionLevelToString names these three and returns
  * null for anything else, including 2.
  */
 namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    public class PermissionLevels {
        public const byte PermissionLevelDefault = 0xff;
        public const byte PermissionLevelRealtime = 0x0;
        public const byte PermissionLevelDelayed = 0x1;
        public const byte PermissionLevelCount = 0x2;

        public static string PermissionLevelToString(byte permissionLevel) {
            switch (permissionLevel) {
                case PermissionLevelDefault:
                    return "PERMISSION_LEVEL_DEFAULT";
                case PermissionLevelRealtime:
                    return "PERMISSION_LEVEL_REALTIME";
                case PermissionLevelDelayed:
                    return "PERMISSION_LEVEL_DELAYED";
                default:
                    return null;
            }
        }
     }
}
