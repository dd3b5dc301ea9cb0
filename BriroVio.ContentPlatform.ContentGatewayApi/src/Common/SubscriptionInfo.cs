/*
 * Holds per-kind subscription counts keyed by table number, news string and symbol id, plus a feed
 * subscription total. Each map is a SortedDictionary built on first access, so callers can always
 * add to it.
 */
using System.Collections.Generic;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SubscriptionInfo {
        IDictionary<int, int> tableSubscriptionMap;
        IDictionary<string, int> newsSubscriptionMap;
        /// <summary>
        /// SortedDictionary orders SymbolId keys through SymbolId.CompareTo, which compares only
        /// Symbol, so two ids with the same symbol in different tables share one entry.
        /// </summary>
        IDictionary<SymbolId, int> symbolSubscriptionMap;
        public long FeedSubscriptionCount;

        public IDictionary<int, int> TableSubscriptionMap {
            get {
                if (tableSubscriptionMap == null) {
                    tableSubscriptionMap = new SortedDictionary<int, int>();
                }
                return tableSubscriptionMap;
            }
        }
        public IDictionary<string, int> NewsSubscriptionMap {
            get {
                if (newsSubscriptionMap == null) {
                    newsSubscriptionMap = new SortedDictionary<string, int>();
                }
                return newsSubscriptionMap;
            }
        }
        public IDictionary<SymbolId, int> SymbolSubscriptionMap {
            get {
                if (symbolSubscriptionMap == null) {
                    symbolSubscriptionMap = new SortedDictionary<SymbolId, int>();
                }
                return symbolSubscriptionMap;
            }
        }
    }
}
