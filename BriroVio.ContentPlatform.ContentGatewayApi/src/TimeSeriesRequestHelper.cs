/*
 * Drives paged time series downloads over two message types. The opening request is built from
 * TimeSeriesRequestParameters, and each follow-up request is built from a TimeSeriesCookie. The
 * blocking Send methods serialize at the client's time series protocol version and send the
 * request. On Success or Pending, they decode the first returned message into the response
 * parameters, passing the cookie along. The Post methods only serialize and post, so the reply
 * must later go through Deserialize. Each Send and Post method first requires the client to be
 * logged on.
 */
using System.Collections.Generic;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;

using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class TimeSeriesRequestHelper<T>
    {
        /// <summary>
        /// The first type is used for the opening request and the next type for every continuation;
        /// GetHistory, for example, passes 8460 and 8461.
        /// </summary>
        public TimeSeriesRequestHelper(int firstMessageType, int nextMessageType)
        {
            this.firstMessageType = firstMessageType;
            this.nextMessageType = nextMessageType;

        }

        public int FirstMessageType
        {
            get
            {
                return firstMessageType;
            }
        }

        public int NextMessageType
        {
            get
            {
                return nextMessageType;
            }
        }

        public StatusCode SendGetFirstRequest<TYPE_ITEM>(ContentGatewayClient client, TimeSeriesRequestParameters requestParameters, TimeSeriesCookie cookie, TimeSeriesResponseParameters<TYPE_ITEM> responseParameters) where TYPE_ITEM : FieldsSet
        {
            // Uses a default timeout of 30000, which the overload passes through to
            // client.SendRequest.
            return this.SendGetFirstRequest<TYPE_ITEM>(client, requestParameters, cookie, responseParameters, 30000);
        }

        public StatusCode SendGetFirstRequest<TYPE_ITEM>(ContentGatewayClient client, TimeSeriesRequestParameters requestParameters, TimeSeriesCookie cookie, TimeSeriesResponseParameters<TYPE_ITEM> responseParameters, int timeoutPeriod) where TYPE_ITEM : FieldsSet
        {
            // Checked before any message is built, so a client that is not logged on gets
            // NotLoggedOn and nothing is sent.
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.NotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();
            // The same protocol version is given to the builder and to Serialize, keeping the
            // header and the body in step.
            messageBuilder.SetMessageVersion(client.TimeSeriesProtocolVersion);
            try
            {
                GetNextHistoryRequest.Serialize(messageBuilder, client.TimeSeriesProtocolVersion, requestParameters);

                IList<HeapMessage> messageList = new List<HeapMessage>();
                // The client fills messageList with the replies. Only Success and Pending lead to
                // decoding; any other status is returned unchanged without reading the list.
                StatusCode statusCode = client.SendRequest(this.FirstMessageType, messageBuilder, messageList, timeoutPeriod, true);
                switch (statusCode)
                {
                    case StatusCode.Success:
                    case StatusCode.Pending:
                        {
                            // Assumes the client added at least one message for these two
                            // statuses; only the first message in the list is decoded.
                            HeapMessage firstResponse = messageList[0];

                            MessageValidator responseValidator = new MessageValidator(firstResponse.Message, firstResponse.Length, client.TimeSeriesProtocolVersion);

                            StatusCode deserializeStatusCode = client.DeserializeTimeSeriesResponse<TYPE_ITEM>(firstResponse, cookie, responseParameters);
                            // A decode failure replaces the send status. After a good decode the
                            // send status is returned, so Pending stays Pending.
                            if (deserializeStatusCode != StatusCode.Success)
                            {
                                return deserializeStatusCode;
                            }
                            
                            break;
                        }

                }

                return statusCode;
            }
            catch (MiddlewareException mEx)
            {
                // Any MiddlewareException raised while serializing, sending or decoding becomes
                // its status code; other exception types propagate.
                return mEx.StatusCode;
            }

        }

        public StatusCode SendGetNextRequest<TYPE_ITEM>(ContentGatewayClient client, TimeSeriesCookie cookie, TimeSeriesResponseParameters<TYPE_ITEM> responseParameters) where TYPE_ITEM : FieldsSet
        {
            return this.SendGetNextRequest<TYPE_ITEM>(client, cookie, responseParameters, 30000);
        }

        /// <summary>
        /// Mirrors SendGetFirstRequest, but serializes only the cookie, sends under
        /// NextMessageType, and decodes the reply with the same cookie.
        /// </summary>
        public StatusCode SendGetNextRequest<TYPE_ITEM>(ContentGatewayClient client, TimeSeriesCookie cookie, TimeSeriesResponseParameters<TYPE_ITEM> responseParameters, int timeoutPeriod) where TYPE_ITEM : FieldsSet
        {
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.NotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();
            messageBuilder.SetMessageVersion(client.TimeSeriesProtocolVersion);
            try
            {
                GetNextHistoryRequest.Serialize(messageBuilder, client.TimeSeriesProtocolVersion, cookie);

                List<HeapMessage> messageList = new List<HeapMessage>();
                StatusCode statusCode = client.SendRequest(this.NextMessageType, messageBuilder, messageList, timeoutPeriod, true);
                switch (statusCode)
                {
                    case StatusCode.Success:
                    case StatusCode.Pending:
                        {
                            HeapMessage firstResponse = messageList[0];

                            MessageValidator responseValidator = new MessageValidator(firstResponse.Message, firstResponse.Length, client.TimeSeriesProtocolVersion);

                            StatusCode deserializeStatusCode = client.DeserializeTimeSeriesResponse<TYPE_ITEM>(firstResponse, cookie, responseParameters);
                            if (deserializeStatusCode != StatusCode.Success)
                            {
                                return deserializeStatusCode;
                            }

                            break;
                        }

                }

                return statusCode;
            }
            catch (MiddlewareException mEx)
            {
                return mEx.StatusCode;
            }
        }

        /// <summary>
        /// Non-blocking: a serialization error returns its status early, and otherwise the message
        /// is posted under FirstMessageType with requestId. The reply is decoded later through
        /// Deserialize.
        /// </summary>
        public StatusCode PostGetFirstRequest(ContentGatewayClient client, RequestId requestId, TimeSeriesRequestParameters requestParameters)
        {
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.NotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();
            messageBuilder.SetMessageVersion(client.TimeSeriesProtocolVersion);
            try
            {
                GetNextHistoryRequest.Serialize(messageBuilder, client.TimeSeriesProtocolVersion, requestParameters);
            }
            catch (MiddlewareException mEx)
            {
                return mEx.StatusCode;
            }

            // The post call sits outside the try, so an exception from PostGetRequest is not
            // turned into a status here.
            return client.PostGetRequest(this.FirstMessageType, requestId, messageBuilder);

        }

        /// <summary>
        /// Same flow as PostGetFirstRequest, but serializes the cookie and posts under
        /// NextMessageType.
        /// </summary>
        public StatusCode PostGetNextRequest(ContentGatewayClient client, RequestId requestId, TimeSeriesCookie cookie)
        {
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.NotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();
            messageBuilder.SetMessageVersion(client.TimeSeriesProtocolVersion);
            try
            {
                GetNextHistoryRequest.Serialize(messageBuilder, client.TimeSeriesProtocolVersion, cookie);
            }
            catch (MiddlewareException mEx)
            {
                return mEx.StatusCode;
            }

            return client.PostGetRequest(this.NextMessageType, requestId, messageBuilder);

        }

        /// <summary>
        /// Decodes a reply to a posted request. An invalid reply returns its own status; otherwise
        /// the reply, the cookie and the response parameters all go to the client's time series
        /// decoder.
        /// </summary>
        public StatusCode Deserialize<TYPE_ITEM>(ContentGatewayClient client, HeapMessage response, TimeSeriesCookie cookie, TimeSeriesResponseParameters<TYPE_ITEM> responseParameters) where TYPE_ITEM : FieldsSet
        {
            if (!ContentGatewayClient.IsValidResponse(response))
            {
                return response.StatusCode;
            }

            return client.DeserializeTimeSeriesResponse<TYPE_ITEM>(response, cookie, responseParameters);

        }

        /// <summary>
        /// Both fields are assigned only in the constructor and exposed read-only through the
        /// properties.
        /// </summary>
        private int firstMessageType;
        private int nextMessageType;

    }
}
