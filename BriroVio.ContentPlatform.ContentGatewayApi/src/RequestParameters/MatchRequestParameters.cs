/*
 * Adds a match type to the realtime request parameters. It defaults to composite, and the
 * subclasses write it as an int after their symbol data.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class MatchRequestParameters : RealtimeRequestParameters
    {
        public enum MatchTypeEnum
        {
            MatchTypeComposite,
            MatchTypePrimary,
            /// <summary>
            /// Has the value 2, the count of the entries above it, rather than naming a match type.
            /// </summary>
            NumberOfMatchTypes
        }

        public MatchTypeEnum MatchType;

        public MatchRequestParameters()
        {
            MatchType = MatchTypeEnum.MatchTypeComposite;
        }

    }
}
