/*
 * Holds decoded permissions: two levels of id-to-info maps plus a symbol subscription quota, all
 * allocated in the constructor so a decoder can fill them in place. Each info has a type, a name
 * and a field id list created on first access.
 */
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class PermissionInfo
    {
        public class PermissionIdInfo
        {
            /// <summary>
            /// The type byte read from the wire is cast straight to these values; include and
            /// exclude types come with a field id list, all-fields does not.
            /// </summary>
            public enum TypeEnum
            {
                TypeIncludeFields = 0,
                TypeAllFields = 1,
                TypeExcludeFields = 2,
            }

            public TypeEnum Type;
            public string Name;
            global::System.Collections.Generic.IList<int> fieldIdList = null;

            public global::System.Collections.Generic.IList<int> FieldIdList
            {
                get
                {
                    if (fieldIdList == null)
                    {
                        fieldIdList = new global::System.Collections.Generic.List<int>();
                    }
                    return fieldIdList;
                }
            }
        }

        public global::System.Collections.Generic.IDictionary<int, PermissionIdInfo>[] PermissionLevelInfo;

        public UInt SymbolSubscriptionQuota;

        public PermissionInfo()
        {
            SymbolSubscriptionQuota = new UInt();

            // Exactly two levels, matching the two-level loop in PermissionInfoMessage;
            // SortedDictionary keeps each level ordered by permission id.
            PermissionLevelInfo = new global::System.Collections.Generic.IDictionary<int, PermissionIdInfo>[2];

            for (int index = 0; index < PermissionLevelInfo.Length; ++index)
            {
                PermissionLevelInfo[index] = new global::System.Collections.Generic.SortedDictionary<int, PermissionIdInfo>();
            }
        }
    }
}
