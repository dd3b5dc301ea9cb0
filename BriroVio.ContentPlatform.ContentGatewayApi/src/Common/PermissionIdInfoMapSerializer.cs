/*
 * Decodes permission-id entries: the map overload reads an 8-bit count, then for each entry a
 * 16-bit id and an info record, and the record overload reads a type byte, a name and, for include
 * or exclude types, a field id list. The map can be cleared first, while the field id list is
 * cleared on every record.
 */
using BriroVio.Middleware.BrivaTec;
using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    class PermissionIdInfoMapSerializer
    {
        internal static void Deserialize(MessageValidator messageValidator, IDictionary<int, PermissionInfo.PermissionIdInfo> map, bool clearResponseBlockList)
        {
            // permission id info map
            int permissionIdInfoCount = messageValidator.ValidateUnsignedBinaryIntegralByte();
            if (clearResponseBlockList)
            {
                map.Clear();
            }
            for (int i = 0; i < permissionIdInfoCount; i++)
            {
                int permissionId = messageValidator.ValidateUnsignedBinaryIntegralShort();
                PermissionInfo.PermissionIdInfo permissionInfo = new PermissionInfo.PermissionIdInfo();
                Deserialize(messageValidator, permissionInfo);
                // With the dictionaries these maps use, Add throws if the id is already present,
                // including an id left from an earlier call when clearing is off.
                map.Add(permissionId, permissionInfo);
            }
        }

        internal static void Deserialize(MessageValidator messageValidator, PermissionInfo.PermissionIdInfo permissionInfo)
        {
            byte permissionType = messageValidator.ValidateUnsignedBinaryIntegralByte();
            permissionInfo.Type = (PermissionInfo.PermissionIdInfo.TypeEnum)permissionType;
            permissionInfo.Name = messageValidator.ValidateString();
            // Only include and exclude types carry a field list; the all-fields type and any
            // unrecognized type byte read nothing more, so an unrecognized value is kept as the
            // cast enum without error.
            switch (permissionInfo.Type)
            {
                case PermissionInfo.PermissionIdInfo.TypeEnum.TypeIncludeFields:
                    FieldIdListSerializer.Deserialize(messageValidator, permissionInfo.FieldIdList, true);
                    break;
                case PermissionInfo.PermissionIdInfo.TypeEnum.TypeAllFields:
                    break;
                case PermissionInfo.PermissionIdInfo.TypeEnum.TypeExcludeFields:
                    FieldIdListSerializer.Deserialize(messageValidator, permissionInfo.FieldIdList, true);
                    break;
                default:
                    break;
            }
        }
    }
}
