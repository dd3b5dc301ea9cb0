/*
 * Decodes one page of a symbol directory response into a list of SymbolResponse entries that can
 * grow across calls. Each call either appends to the existing list or clears it first. If a
 * MiddlewareException is raised while entries are being read, the entries added by that call are
 * removed before it is rethrown.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class SymbolDirectoryResponseParameters
    {
        public int FieldId;

        private IList<SymbolResponse> symbolResponseList;

        public IList<SymbolResponse> SymbolResponseList
        {
            get
            {
                if (symbolResponseList == null)
                {
                    symbolResponseList = new List<SymbolResponse>();
                }

                return symbolResponseList;
            }
        }

        public static void Deserialize(MessageValidator messageValidator, SymbolDirectoryResponseParameters responseParameters, bool clearResponseBlockList)
        {
            IList<SymbolResponse> tempSymbolResponseList = responseParameters.SymbolResponseList;

            // false appends to earlier results, and true starts over.
            if (clearResponseBlockList)
            {
                tempSymbolResponseList.Clear();
            }

            // Entries below this count come from earlier calls and are not written by this one.
            int originalCount = tempSymbolResponseList.Count;

            // Each page overwrites FieldId, so the last page's value stays.
            responseParameters.FieldId = messageValidator.ValidateUnsignedBinaryIntegralShort();

            int resultCount = messageValidator.ValidateUnsignedBinaryIntegralShort();

            // Example: 10 existing entries and a count of 5 grow the list to 15, and entries 10 to
            // 14 are then filled.
            while (tempSymbolResponseList.Count < originalCount + resultCount)
            {
                tempSymbolResponseList.Add(new SymbolResponse());
            }

            try
            {
                for (int i = originalCount; i < originalCount + resultCount; i++)
                {
                    // The last argument is true only for message version 1 or lower.
                    SymbolIdSerializer.Deserialize(messageValidator, tempSymbolResponseList[i].SymbolId, 1 >= messageValidator.MessageVersion);
                    tempSymbolResponseList[i].EntityType = messageValidator.ValidateUnsignedBinaryIntegralByte();
                    tempSymbolResponseList[i].Flags = messageValidator.ValidateUnsignedBinaryIntegralShort();
                    // With the same-as-last flag set, no match string is sent and the previous
                    // entry's string is reused. At the first index of a later page, that previous
                    // entry comes from an earlier page.
                    if (SymbolResponse.FlagSameAsLast == (tempSymbolResponseList[i].Flags & SymbolResponse.FlagSameAsLast))
                    {
                        // The first entry of the whole list has nothing to copy from, so the
                        // message is rejected.
                        if (0 == i)
                        {
                            throw new MiddlewareException(StatusCode.InternalSoftware);
                        }
                        tempSymbolResponseList[i].MatchData = tempSymbolResponseList[i-1].MatchData;
                    }
                    else
                    {
                        tempSymbolResponseList[i].MatchData = messageValidator.ValidateString();
                    }
                }
            }
            catch (MiddlewareException mwe)
            {
                // Roll back to the original count so that a failed page leaves no half-filled
                // entries.
                while (tempSymbolResponseList.Count > originalCount)
                {
                    tempSymbolResponseList.RemoveAt(tempSymbolResponseList.Count-1);
                }
                throw mwe;
            }
        }
    }
}
