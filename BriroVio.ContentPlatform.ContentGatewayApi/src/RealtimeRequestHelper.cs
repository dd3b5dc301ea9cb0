/*
 * Sends single-message realtime requests for one fixed message type through a ContentGatewayClient
 * and decodes the replies. A caller either blocks in SendRequest, or starts a request with a
 * SyncRequestId or a posted RequestId and collects the reply later. GetResponse waits on the
 * SyncRequestId and then calls Deserialize. Deserialize checks the reply's validity and message
 * type before passing it to the client's realtime decoder.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class RealtimeRequestHelper<RequestParameters>
    where RequestParameters : IRequestParameters
    {
        public int MessageType
        {
            get
            {
                return messageType;
            }
        }

        public RealtimeRequestHelper(int messageType)
        {
            this.messageType = messageType;
        }

        public StatusCode SendRequest(ContentGatewayClient client, RequestParameters requestParameters, RealtimeResponseParameters responseParameters)
        {
            // Uses a default timeout of 30000, which the overload passes straight to the client.
            return this.SendRequest(client, requestParameters, responseParameters, 30000);
        }

        public StatusCode SendRequest(ContentGatewayClient client, RequestParameters requestParameters, RealtimeResponseParameters responseParameters, int timeoutPeriod)
        {
            return client.SendGetRequest<RequestParameters>(this.messageType, requestParameters, responseParameters, timeoutPeriod);
        }

        public StatusCode SendRequest(ContentGatewayClient client, SyncRequestId syncRequestId, RequestParameters requestParameters)
        {
            return client.SendGetRequest<RequestParameters>(messageType, syncRequestId, requestParameters);
        }

        public StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, RequestParameters requestParameters)
        {
            return client.PostGetRequest<RequestParameters>(messageType, requestId, requestParameters);
        }

        /// <summary>
        /// Waits on syncRequestId and maps the outcome to a status. A MiddlewareException returns
        /// its code, and a null reply counts as TimedOut. A valid reply that fails to decode
        /// returns the decode status. Otherwise the reply's own status is returned, including for
        /// replies that are not valid.
        /// </summary>
        public StatusCode GetResponse(ContentGatewayClient client, SyncRequestId syncRequestId, RealtimeResponseParameters responseParameters, int timeoutPeriod)
        {
            HeapMessage response = null;
            try
            {
                response = syncRequestId.GetResponse(timeoutPeriod);
            }
            catch (MiddlewareException mEx)
            {
                return mEx.StatusCode;
            }

            if (response == null)
            {
                return StatusCode.TimedOut;
            }

            // Only valid replies are decoded; an invalid one skips decoding and falls through to
            // its own StatusCode.
            if (ContentGatewayClient.IsValidResponse(response))
            {
                StatusCode statusCode = Deserialize(client, response, responseParameters);
                if (statusCode != StatusCode.Success)
                {
                    return statusCode;
                }
            }

            return response.StatusCode;
        }

        public StatusCode Deserialize(ContentGatewayClient client, HeapMessage response, RealtimeResponseParameters responseParameters)
        {
            if (!ContentGatewayClient.IsValidResponse(response))
            {
                return response.StatusCode;
            }

            // A reply of another message type is rejected as an EncodingError before any decoding;
            // for example, a GetLast helper (8451) that receives an 8450 reply.
            if (response.MessageType != this.messageType)
            {
                return StatusCode.EncodingError;
            }

            return client.DeserializeRealtimeResponse(response, responseParameters, true);


        }

        /// <summary>
        /// Set once in the constructor and used for every request this helper sends or checks.
        /// </summary>
        private readonly int messageType;

    }

}
