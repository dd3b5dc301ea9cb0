/*
 * One entry of a symbol directory response: symbol id, entity type, flags and match data, all
 * filled by SymbolDirectoryResponseParameters.Deserialize.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolResponse
    {
        public const int FlagNone = 0x0000;
        /// <summary>
        /// Set in Flags when the entry reuses the previous entry's match data instead of carrying
        /// its own.
        /// </summary>
        public const int FlagSameAsLast = 0x0001;

        private SymbolId symbolId;
        public int Flags;
        public string MatchData;
        public int EntityType;

        public SymbolResponse()
        {
        }

        public SymbolId SymbolId
        {
            get
            {
                if (symbolId == null)
                {
                    symbolId = new SymbolId();
                }

                return symbolId;
            }
            set { symbolId = value; }
        }
    }
}
