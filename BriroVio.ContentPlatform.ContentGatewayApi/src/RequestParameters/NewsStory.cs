/*
 * One news story: its symbol, field data created at construction, and a permission id list created
 * on first read, so callers can add to it without checking for null.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class NewsStory
    {
        public string Symbol;
        public FieldData FieldData;

        private IList<int> permissionIdList;

        public NewsStory()
        {
            FieldData = new FieldData();
        }

        public IList<int> PermissionIdList
        {
            get
            {
                if (permissionIdList == null)
                {
                    permissionIdList = new List<int>();
                }

                return permissionIdList;
            }
        }
    }
}
