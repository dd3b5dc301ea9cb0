/*
 * Sends news requests through the client and reads their replies. NewsRequestHelper holds the one
 * message type it was built for, and GetNewsStories fixes that type to GetNewsStoriesRequest. A
 * request can be sent and waited on in one call, sent with a SyncRequestId and collected later
 * with GetResponse, or posted with a RequestId. Before the client deserializes a reply into
 * NewsResponseParameters, it is checked with IsValidResponse and against the stored message type.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;
    using BriroVio.Middleware.BrivaTec;
    using BriroVio.Middleware.System;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
    //----------------------------------------------------------------------------
    public class NewsRequestHelper
    {
        /// <summary>
        /// Fixed at construction. It tags outgoing requests, and Deserialize uses it to reject
        /// replies of any other type.
        /// </summary>
        private int messageType;

        public NewsRequestHelper(int messageType)
        {
            this.messageType = messageType;
        }

        //----------------------------------------------------------------------------

        public StatusCode SendRequest(ContentGatewayClient client, NewsRequestParameters requestParameters, NewsResponseParameters responseParameters, int timeoutPeriod)
        {
            return client.SendGetRequest<NewsRequestParameters>(messageType, requestParameters, responseParameters, timeoutPeriod);
        }

        public StatusCode SendRequest(ContentGatewayClient client, NewsRequestParameters requestParameters, NewsResponseParameters responseParameters)
        {
            // Same as the overload above, but with the default timeout of 30000.
            return client.SendGetRequest<NewsRequestParameters>(messageType, requestParameters, responseParameters, 30000);
        }

        /// <summary>
        /// Sends without waiting; the reply is collected later by passing the same syncRequestId to
        /// GetResponse.
        /// </summary>
        public StatusCode SendRequest(ContentGatewayClient client, SyncRequestId syncRequestId, NewsRequestParameters requestParameters)
        {
            return client.SendGetRequest<NewsRequestParameters>(messageType, syncRequestId, requestParameters);
        }

        /// <summary>
        /// Posts the request under a RequestId rather than a SyncRequestId, so GetResponse does not
        /// apply to its reply.
        /// </summary>
        public StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, NewsRequestParameters requestParameters)
        {
            return client.PostGetRequest<NewsRequestParameters>(messageType, requestId, requestParameters);
        }

        //----------------------------------------------------------------------------

        public StatusCode GetResponse(ContentGatewayClient client, SyncRequestId syncRequestId, NewsResponseParameters responseParameters, int timeoutPeriod)
        {
            HeapMessage responseMessage = null;

            try
            {
                // A MiddlewareException while waiting becomes its status code; a null reply is
                // reported as a timeout.
                responseMessage = syncRequestId.GetResponse(timeoutPeriod);
            }
            catch (MiddlewareException me)
            {
                return me.StatusCode;
            }

            if (responseMessage == null)
            {
                return StatusCode.StatusCodeTimeout;
            }

            // An invalid reply is not deserialized, and its own status code is returned. If
            // deserializing a valid reply fails, that failure is returned instead. Otherwise the
            // reply's status code is returned, so success depends on what the server set.
            if (ContentGatewayClient.IsValidResponse(responseMessage))
            {
                StatusCode status = Deserialize(client, responseMessage, responseParameters);
                if (status != StatusCode.StatusCodeSuccess)
                {
                    return status;
                }
            }

            return responseMessage.StatusCode;
        }

        public StatusCode Deserialize(ContentGatewayClient client, HeapMessage response, NewsResponseParameters responseParameters)
        {
            if (!ContentGatewayClient.IsValidResponse(response))
            {
                return response.StatusCode;
            }
            else if (response.MessageType != messageType)
            {
                return StatusCode.StatusCodeInvalidData;
            }
            else
            {
                return client.DeserializeNewsResponse(response, responseParameters, true);
            }
        }

        //----------------------------------------------------------------------------

        public int MessageType
        {
            get
            {
                return messageType;
            }
        }
    }

    //----------------------------------------------------------------------------

    /// <summary>
    /// GetNewsStories request.
    /// </summary>
    public class GetNewsStories : NewsRequestHelper
    {
        internal GetNewsStories() : base((int)MessageTypeEnum.GetNewsStoriesRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : NewsRequestParameters
        {
            public RequestParameters()
                : base()
            {
            }
        }

        //----------------------------------------------------------------------------

        public class ResponseParameters : NewsResponseParameters
        {
            public ResponseParameters()
                : base()
            {
            }
        }
    }
}
