/*
 * Provides static helpers for finding services and talking to them through the application's
 * router service. FindServices scans an XML location file for service elements that match a
 * service id, and adds one ServiceInstance per match to the caller's list. OpenService posts an
 * open request through the router. When a timeout is given, it waits for the router's
 * acknowledgment and then the service's reply, and stores the replying address in the handle's
 * CircuitAddress. SendRequest posts to that CircuitAddress, so it relies on a successful
 * synchronous OpenService first, and gathers responses until a final status or a timeout.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.System;

namespace BriroVio.Middleware.Service
{
    // Class contains a static assortment of methods used to add servicing capabilities to TalraLins
    public class ServiceApi
    {
        /// <summary>
        /// Selector values for FindServices. Only ConfigurationTypeFile is handled; any other value
        /// returns StatusCodeFailure.
        /// </summary>
        public const int ConfigurationTypeFile = 0x00000000;
        public const int ConfigurationTypeBonjour = 0x00000001;

        /// <summary>
        /// Matches are added to serviceInstanceList, which the caller supplies and owns.
        /// </summary>
        public static StatusCode FindServices(int configurationType, string serviceId, IDictionary<string, object> attributes, IList<ServiceInstance> serviceInstanceList)
        {
            switch (configurationType)
            {
                case ConfigurationTypeFile:
                    return ProcessFileConfiguration(serviceId, attributes, serviceInstanceList);
                default:
                    break;
            }
            return StatusCode.StatusCodeFailure;
        }

        // Find all services in configuration
        private static StatusCode ProcessFileConfiguration(string serviceId, IDictionary<string, object> attributes, IList<ServiceInstance> serviceInstanceList)
        {
            object fileName;
            // attributes must be non-null. A missing or null "file_location" entry falls back to
            // ServiceLocation.xml.
            attributes.TryGetValue("file_location", out fileName);
            if (fileName == null)
            {
                fileName = "ServiceLocation.xml";
            }

            try
            {
                // With XmlResolver null, the reader does not fetch external references such as
                // DTDs. The whole document is walked node by node.
                using (XmlReader reader = new XmlTextReader(fileName.ToString()) { XmlResolver = null })
                {
                    while (reader.Read())
                    {
                        // Only element nodes are examined, which includes self-closing ones, and
                        // their attributes are read while the reader sits on them.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            ProcessStartElement(serviceId, serviceInstanceList, reader);
                        }
                    }
                    reader.Close();
                }
            }
            catch (XmlException e)
            {
                LoggerHelper.TraceError(e.Message);
                return StatusCode.StatusCodeFailure;
            }
            catch (FileNotFoundException e)
            {
                LoggerHelper.TraceError(e.Message);
                // A missing file maps to StatusCodeNotFound rather than failure. Other IO errors,
                // such as a missing directory, are not caught here and reach the caller.
                return StatusCode.StatusCodeNotFound;
            }
            // The count includes entries already in the caller's list, so a list passed in
            // non-empty yields success even when the file had no match.
            if (serviceInstanceList.Count == 0)
            {
                return StatusCode.StatusCodeNotFound;
            }
            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Adds one instance when the element is named service and its serviceId attribute equals
        /// the requested id exactly (ordinal, case-sensitive). Example: &lt;service serviceId="A"
        /// url="u" id="1"/&gt; searched with "A" adds ServiceInstance("A", "u", "1"). Absent url or
        /// id attributes pass null.
        /// </summary>
        private static void ProcessStartElement(string serviceId, IList<ServiceInstance> serviceInstanceList, XmlReader reader)
        {
            if (reader.Name == "service")
            {
                string id = reader.GetAttribute("serviceId");
                string url = reader.GetAttribute("url");
                string instanceId = reader.GetAttribute("id");
                // Elements without a serviceId attribute never match, even when the requested
                // serviceId is itself null.
                if (id != null && id == serviceId)
                {
                    ServiceInstance serviceInstance = new ServiceInstance(id, url, instanceId);
                    serviceInstanceList.Add(serviceInstance);
                }
            }
        }

        // Send Open message
        public static StatusCode OpenService(TalraLin application, IComponent component, ServiceHandle serviceHandle, int timeoutPeriod, OpenServiceRequest openServiceRequest, OpenServiceResponse openServiceResponse)
        {
            // The request is stamped with the handle's service id and the application's endpoint
            // as its source, overwriting anything the caller set.
            openServiceRequest.ServiceId = serviceHandle.ServiceId;

            SyncRequestId syncOpenServiceRequestId = null;
            openServiceRequest.SourceEndPointAddress = application.ManagedEndPoint.EndPoint.Id;
            // A nonzero timeoutPeriod makes the call synchronous. A dedicated SyncRequestId
            // endpoint becomes the return address, so the service reply can be awaited below. With
            // zero, replies go to the application's managed endpoint and are not awaited here.
            bool syncRequest = timeoutPeriod!= 0;
            if (syncRequest)
            {
                syncOpenServiceRequestId = new SyncRequestId(true, false);
                syncOpenServiceRequestId.Application = application;
                openServiceRequest.ReturnEndPointAddress = syncOpenServiceRequestId.EndPoint.Id;
            }
            else
            {
                openServiceRequest.ReturnEndPointAddress = application.ManagedEndPoint.EndPoint.Id;
            }

            // PreInitialize takes the URL, request, response, client address and timeout, and
            // returns a buffer length, which is the only payload sent to the router below.
            int openServiceRequestBufferLength = ((RouterService)application.RouterService).PreInitialize(serviceHandle.Url, openServiceRequest, openServiceResponse, serviceHandle.ClientAddress, timeoutPeriod);

            SyncRequestId openSessionRequestId = null;
            syncRequest = timeoutPeriod != 0;
            if (syncRequest)
            {
                // A second SyncRequestId waits for the router's own acknowledgment of the posted
                // message, separate from the service reply awaited on the first.
                openSessionRequestId = new SyncRequestId(true, false);
                openSessionRequestId.Application = application;
            }
            MessageBuilder messageBuilder = new MessageBuilder();
            // The payload is the length as a 4-byte little-endian unsigned int. In the
            // asynchronous case an empty request id is used, since no answer is awaited.
            messageBuilder.AppendUInt((uint)openServiceRequestBufferLength, Endian.EndianLittle);
            RequestId requestId;
            if (openSessionRequestId != null)
            {
                requestId = openSessionRequestId.RequestId;
            }
            else
            {
                requestId = RequestId.GenerateEmptyRequestId();
            }
            HeapMessage routerRequestMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, 1033);
            routerRequestMessage.RequestId.Attributes = 0;
            application.RouterService.EndPoint.PostMessage(routerRequestMessage);
            StatusCode statusCode = StatusCode.StatusCodeSuccess;
            // Asynchronous calls return StatusCodeSuccess right after posting.
            if (timeoutPeriod != 0)
            {
                HeapMessage firstResponse;
                try
                {
                    // The router acknowledgment is awaited with int.MaxValue as the timeout, so
                    // only the service reply is bounded by timeoutPeriod. A MiddlewareException is
                    // turned into its status code.
                    firstResponse = openSessionRequestId.GetResponse(int.MaxValue);
                }
                catch (MiddlewareException e)
                {
                    return e.StatusCode;
                }
                statusCode = firstResponse.StatusCode;
                // A non-success acknowledgment is returned without waiting for the service.
                if (statusCode != StatusCode.StatusCodeSuccess)
                {
                    return statusCode;
                }
                HeapMessage response = null;
                try
                {
                    response = syncOpenServiceRequestId.GetResponse(timeoutPeriod);
                }
                catch (MiddlewareException e)
                {
                    return e.StatusCode;
                }
                // A null reply means the wait ran out, reported as StatusCodeTimeout.
                if (response != null)
                {
                    if (response.StatusCode == StatusCode.StatusCodeSuccess)
                    {
                        // A successful reply of message type 1030 is reported as
                        // StatusCodeFailure. Any other type is parsed as the open reply.
                        if (response.MessageType == 1030)
                        {
                            return StatusCode.StatusCodeFailure;
                        }
                        RouterResponseSyn routerResponse = new RouterResponseSyn();
                        try
                        {
                            // One validator reads the buffer for both objects, the open-service
                            // response first and then the router response, so the payload is
                            // expected in that order.
                            MessageValidator validator = new MessageValidator(response.Message, response.Length);
                            openServiceResponse.Deserialize(validator);
                            routerResponse.Deserialize(validator);
                        }
                        catch (MiddlewareException e)
                        {
                            return e.StatusCode;
                        }
                        // The replying endpoint and port become the circuit address that
                        // SendRequest later targets.
                        serviceHandle.CircuitAddress = new Address(response.SourceEndPointId, response.SourcePortId);
                    }
                    else
                    {
                        // On a failed reply a terminate request from the client address is posted
                        // to the router before the status is returned.
                        HeapMessage clientMessage = new HeapMessage();
                        clientMessage.SetSourceAddress(serviceHandle.ClientAddress.EndPointId, serviceHandle.ClientAddress.PortId);
                        clientMessage.MessageType = MiddlewareMessageTypes.RouterRequestTerminate;
                        application.RouterService.EndPoint.PostMessage(clientMessage);
                        return response.StatusCode;
                    }
                }
                else // Timeout
                {
                    return StatusCode.StatusCodeTimeout;
                }
            }
            // Reached after an asynchronous post or on the synchronous success path, both with
            // StatusCodeSuccess.
            return statusCode;
        }

        // Send Request
        public static StatusCode SendRequest(TalraLin application, ServiceHandle serviceHandle, int messageType, MessageBuilder messageBuilder, IList<HeapMessage> responses, int timeoutPeriod, bool doneOnPending)
        {
            try
            {
                // Each call makes a fresh SyncRequestId whose request id tags the message, so the
                // responses to it can be gathered below.
                SyncRequestId clientRequestId = new SyncRequestId();
                clientRequestId.Application = application;
                RequestId requestId = clientRequestId.RequestId;
                HeapMessage requestMessage = new HeapMessage(messageBuilder.Message, messageBuilder.Length, requestId, messageType, true);
                // Requires CircuitAddress to be set, as OpenService does on a successful
                // synchronous open.
                requestMessage.SetDestinationAddress(serviceHandle.CircuitAddress.EndPointId, serviceHandle.CircuitAddress.PortId);
                BriroVio.Middleware.System.EndPoint endpoint = RalmeLio.Instance.GetEndPoint(application.RouterService.EndPoint.Id);
                // If the router endpoint is not registered, nothing is posted and the wait below
                // receives no reply to this request.
                if (endpoint != null)
                {
                    endpoint.PostMessage(requestMessage);
                }

                // wait for completion of request OR we timeout
                // several responses may be returned for a request
                bool requestDone = false;
                StatusCode statusCode = StatusCode.StatusCodeSuccess;
                while (!requestDone)
                {
                    // Fills responses with what arrives within timeoutPeriod. An empty list after
                    // the wait ends the loop with StatusCodeTimeout.
                    clientRequestId.GetResponses(timeoutPeriod, responses);
                    if (responses.Count == 0)
                    {
                        statusCode = StatusCode.StatusCodeTimeout;
                        break;
                    }
                    foreach (HeapMessage message in responses)
                    {
                        // Every message overwrites statusCode. The breaks inside the switch leave
                        // only the switch, so after a Success the rest of the same batch is still
                        // examined and the last message decides the result. Only the breaks in the
                        // if and else branches stop the batch.
                        statusCode = message.StatusCode;
                        if (IsValidResponse(message))
                        {
                            // check if expected type
                            if (message.MessageType != messageType)
                            {
                                // A Pending or Success reply of another message type ends the
                                // request as unrecognized.
                                statusCode = StatusCode.StatusCodeUnrecognized;
                                requestDone = true;
                                break;
                            }
                            switch (statusCode)
                            {
                                case StatusCode.StatusCodeSuccess:
                                    requestDone = true;
                                    break;
                                // Pending ends the wait only when doneOnPending is set. Otherwise
                                // the loop waits again with the full timeoutPeriod; for example,
                                // Pending and then Success in a later batch returns Success.
                                case StatusCode.StatusCodePending:
                                    if (doneOnPending)
                                    {
                                        requestDone = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Any status other than Pending or Success ends the request with that
                            // status.
                            requestDone = true;
                            break;
                        }
                    }
                }
                return statusCode;
            }
            catch (MiddlewareException e)
            {
                // Any MiddlewareException raised while posting or waiting is returned as its
                // status code.
                return e.StatusCode;
            }
        }

        /// <summary>
        /// True only for Pending and Success, the two statuses SendRequest treats as progress
        /// rather than final errors.
        /// </summary>
        public static bool IsValidResponse(HeapMessage message)
        {
            StatusCode statusCode = message.StatusCode;
            return statusCode == StatusCode.StatusCodePending ||
                   statusCode == StatusCode.StatusCodeSuccess;
        }
    }
}
