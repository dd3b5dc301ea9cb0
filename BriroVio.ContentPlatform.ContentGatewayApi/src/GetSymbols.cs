/*
 * Runs a symbol directory search through a ContentGatewayClient in one of two ways. SendRequest
 * gives the request and the response parameters to the client's SendGetRequest together with a
 * timeout. PostRequest sends only the request under a caller's RequestId; the reply comes back to
 * OnGetSymbolsResponse, and Deserialize then checks it and decodes it into the response
 * parameters.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;
    using BriroVio.Middleware.System;

    using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetSymbols request: searches the symbol directory.
    /// </summary>
    public class GetSymbols
    {
        /// <summary>
        /// A reply carries its request's type, so this single value is used both to send and to
        /// check replies (equal to GetSymbolsResponse.MessageType).
        /// </summary>
        private readonly int messageType = MessageTypes.GatewayRequestGetSymbols;

        /// <summary>
        /// Internal: code outside the assembly cannot create one.
        /// </summary>
        internal GetSymbols()
        {
        }

        public StatusCode SendRequest(ContentGatewayClient client, SymbolDirectoryRequestParameters requestParameters, SymbolDirectoryResponseParameters responseParameters, int timeoutPeriod)
        {
            return client.SendGetRequest<SymbolDirectoryRequestParameters>(messageType, requestParameters, responseParameters, timeoutPeriod);
        }

        public StatusCode SendRequest(ContentGatewayClient client, SymbolDirectoryRequestParameters requestParameters, SymbolDirectoryResponseParameters responseParameters)
        {
            // Defaults timeoutPeriod to 30000.
            return SendRequest(client, requestParameters, responseParameters, 30000);
        }

        /// <summary>
        /// Posts the request; the reply arrives at OnGetSymbolsResponse.
        /// </summary>
        public StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, SymbolDirectoryRequestParameters requestParameters)
        {
            return client.PostGetRequest<SymbolDirectoryRequestParameters>(messageType, requestId, requestParameters);
        }

        public StatusCode Deserialize(ContentGatewayClient client, HeapMessage response, SymbolDirectoryResponseParameters responseParameters)
        {
            // A response that is not valid returns its own status unchanged, so the gateway's
            // error reaches the caller. A valid reply of any other type is refused with
            // StatusCodeInvalidData before anything is decoded.
            if (!ContentGatewayClient.IsValidResponse(response))
            {
                return response.StatusCode;
            }
            else if (response.MessageType != messageType)
            {
                return StatusCode.StatusCodeInvalidData;
            }
            return client.DeserializeSymbolDirectoryResponse(response, responseParameters, true);
        }

        public int MessageType
        {
            get
            {
                return messageType;
            }
        }

        /// <summary>
        /// Adds nothing to its base class; it lets callers write GetSymbols.RequestParameters, the
        /// same way the example writes GetMultipleEqual.RequestParameters.
        /// </summary>
        public class RequestParameters : SymbolDirectoryRequestParameters
        {
        }

        public class ResponseParameters : SymbolDirectoryResponseParameters
        {
        }
    }
}
