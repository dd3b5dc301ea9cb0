/*
 * Holds a symbol directory search. It is written as a version byte, the filter type, an entity
 * type list for include or exclude filters only, the match type, the field id and the search
 * string.
 */
using System;
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolDirectoryRequestParameters : IRequestParameters
    {
        /// <summary>
        /// Values for FilterType. Only 1 and 2 carry an entity type list.
        /// </summary>
        public const byte FilterTypeFull = 0;
        public const byte FilterTypeEntityTypeIncludeList = 1;
        public const byte FilterTypeEntityTypeExcludeList = 2;

        /// <summary>
        /// Values for MatchType.
        /// </summary>
        public const byte MatchTypeAny = 0;
        public const byte MatchTypeExact = 1;

        #region Variables
        public int FieldId;
        /// <summary>
        /// Has no default and stays null unless set.
        /// </summary>
        public string SearchString;

        public byte FilterType;
        public byte MatchType;

        private IList<EntityTypeEnum> entityTypeList;
        #endregion

        public SymbolDirectoryRequestParameters()
        {
            FilterType = FilterTypeFull;
            MatchType = MatchTypeAny;
        }

        public IList<EntityTypeEnum> EntityTypeList
        {
            get
            {
                if (entityTypeList == null)
                {
                    entityTypeList = new List<EntityTypeEnum>();
                }
                return entityTypeList;
            }
        }

        #region ISerializable Members

        public void Serialize(MessageBuilder messageBuilder)
        {
            messageBuilder.AppendByte(SystemInfo.CurrentVersion1);
            messageBuilder.AppendByte(FilterType);

            // For the full filter or any other value no list is written, so entries in
            // EntityTypeList are left out. The reader must check the filter type to know whether a
            // list follows.
            if (FilterTypeEntityTypeIncludeList == FilterType || FilterTypeEntityTypeExcludeList == FilterType)
            {
                EntityTypeListSerializer.Serialize(messageBuilder, EntityTypeList);
            }

            messageBuilder.AppendByte(MatchType);
            // The field id is sent as 16 bits, and larger values are cut to their low bits.
            messageBuilder.AppendUShort((ushort)FieldId);
            messageBuilder.AppendString(SearchString);
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            throw new global::System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
