/*
 * Holds the delay period for a permission level and decodes it from a level-type byte that is
 * restricted to 0 or 1.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class PermissionLevelData
    {
        public byte DelayPeriod;

        public PermissionLevelData()
        {
        }

        public PermissionLevelData(PermissionLevelData pld)
        {
            DelayPeriod = pld.DelayPeriod;
        }

        /// <summary>
        /// Type 0 reads nothing and leaves DelayPeriod as it was; type 1 reads the delay byte. The
        /// type is returned so the caller knows which case applied.
        /// </summary>
        public static byte DeserializePermissionLevel(MessageValidator messageValidator, PermissionLevelData permissionLevelData)
        {
            byte permissionLevelType = messageValidator.ValidateUnsignedBinaryIntegralByte(0, 1);
            switch (permissionLevelType)
            {
                case 0:
                    break;
                case 1:
                    // delay time
                    permissionLevelData.DelayPeriod = messageValidator.ValidateUnsignedBinaryIntegralByte();
                    break;
            }
            return permissionLevelType;
        }

        internal void Reset()
        {
            DelayPeriod = 0;
        }
    }
}
