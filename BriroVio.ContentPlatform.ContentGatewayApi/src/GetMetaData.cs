/*
 * Fetches metadata from the content gateway for a ContentGatewayClient: permission info,
 * relationship lists, table lists and specifications, a field-helper table and exchange time
 * zones. Most request methods build a message with MessageBuilder, send it with SendRequest, wrap
 * the first reply in a MessageValidator using the client's protocol version, and deserialize it
 * into the caller's object. A MiddlewareException becomes its status code. The field-helper table
 * and the exchange map are each loaded once, lazily and under a lock, and stored on the client.
 * The attempt flags live on this instance, and the Reset methods clear a flag together with the
 * client's data so that the next lookup loads again.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using global::System.Collections;
    using global::System.Collections.Generic;

    using BriroVio.Middleware;
    using BriroVio.Middleware.System;
    using BriroVio.Middleware.BrivaTec;
    using BriroVio.Middleware.Database;

    using BriroVio.ContentPlatform.ContentGatewayApi.Common;

    //----------------------------------------------------------------------------

    public class GetMetaData
    {
        /// <summary>
        /// Set to true before the field-helper request is sent, so a failed or empty load is not
        /// repeated until ResetLoadUniversalFieldHelper clears it. It is volatile so that the
        /// unlocked first check in LoadCGUniversalFieldHelperList sees a value another thread wrote
        /// under the lock.
        /// </summary>
        private volatile bool attemptedToLoadUniversalFieldHelperList;
        /// <summary>
        /// Same role as the flag above, but for LoadExchangeInfoMap; only ResetLoadExchangeInfoMap
        /// sets it back to false.
        /// </summary>
        private volatile bool attemptedToLoadExchangeInfoMap;

	    public StatusCode GetPermissionInfo(ContentGatewayClient contentGatewayClient, PermissionInfo permissionInfo)
	    {
		    return GetPermissionInfo(contentGatewayClient, permissionInfo, 30000);
	    }

	    /// <summary>
	    /// Sends the request without first checking the logon state. The caller's permissionInfo is
	    /// filled in place, and the return value carries only the status.
	    /// </summary>
	    public StatusCode GetPermissionInfo(ContentGatewayClient contentGatewayClient, PermissionInfo permissionInfo, int timeoutPeriod)
	    {
		    const int messageType = (int)MessageTypeEnum.GetPermissionInfoRequest;

		    MessageBuilder messageBuilder = new MessageBuilder();

		    try
		    {
			    GetPermissionInfoRequest.Serialize(messageBuilder);
                IList<HeapMessage> messageList = new List<HeapMessage>();
			    // SendRequest adds the replies to messageList; any status other than success is
			    // passed back unchanged and the list is not read.
			    StatusCode requestStatusCode = contentGatewayClient.SendRequest(messageType, messageBuilder, messageList, timeoutPeriod);

			    if (requestStatusCode != StatusCode.StatusCodeSuccess)
			    {
				    return requestStatusCode;
			    }

			    HeapMessage responseMessage = messageList[0];
			    MessageValidator responseMessageValidator = new MessageValidator(responseMessage.Message, responseMessage.Length, contentGatewayClient.ProtocolVersion);

			    PermissionInfoMessage.Deserialize(responseMessageValidator, permissionInfo);
            }
		    catch(MiddlewareException me)
		    {
			    // Only MiddlewareException is turned into a status code; any other exception
			    // reaches the caller.
			    return me.StatusCode;
		    }

		    return StatusCode.StatusCodeSuccess;
	    }

        public StatusCode GetRelationshipInfoList(ContentGatewayClient client, long context, IList<RelationshipInfo> relationshipInfoList)
        {
            return GetRelationshipInfoList(client, context, relationshipInfoList, 30000);
        }

        public StatusCode GetRelationshipInfoList(ContentGatewayClient client, long context, IList<RelationshipInfo> relationshipInfoList, int timeoutPeriod)
        {
            // Returns NotLoggedOn without sending anything unless the client is in StateLoggedOn.
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.StatusCodeNotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();

            try
            {
                GetRelationshipInfoListRequest.Serialize(messageBuilder, context);

                List<HeapMessage> messageList = new List<HeapMessage>();

                StatusCode requestStatusCode = client.SendRequest((int)MessageTypeEnum.GetRelationshipInfoListRequest, messageBuilder, messageList, timeoutPeriod);

                if (requestStatusCode != StatusCode.StatusCodeSuccess)
                {
                    return requestStatusCode;
                }

                HeapMessage responseMessage = messageList[0];
                MessageValidator responseMessageValidator = new MessageValidator(responseMessage.Message, responseMessage.Length, client.ProtocolVersion);

                // The relationships are written into the caller's relationshipInfoList; only the
                // first reply in messageList is read.
                GetRelationshipInfoListResponse.Deserialize(responseMessageValidator, relationshipInfoList, true);
            }
            catch (MiddlewareException me)
            {
                return me.StatusCode;
            }

            return StatusCode.StatusCodeSuccess;
        }

        //----------------------------------------------------------------------------

	    public UniversalFieldHelper[] GetUniversalFieldHelperArray(ContentGatewayClient client)
	    {
            return GetUniversalFieldHelperArray(client, 30000);
	    }

        /// <summary>
        /// Triggers the one-time load and ignores its status. It returns the client's array if a
        /// load has stored one, and the global default list otherwise, so a failed, empty or
        /// not-logged-on load yields the default list rather than an error.
        /// </summary>
        public UniversalFieldHelper[] GetUniversalFieldHelperArray(ContentGatewayClient client, int timeoutPeriod)
        {
            LoadCGUniversalFieldHelperList(client, timeoutPeriod);

            UniversalFieldHelper[] universalFieldHelperList = client.UniversalFieldHelperList;

            if (universalFieldHelperList != null)
            {
                return universalFieldHelperList;
            }
            else
            {
                return UniversalFieldHelper.g_universalFieldHelperList;
            }
        }

        //----------------------------------------------------------------------------

	    public UniversalFieldHelper GetUniversalFieldHelper(ContentGatewayClient client, int fieldId)
        {
            return GetUniversalFieldHelper(client, fieldId, 30000);
        }

        /// <summary>
        /// Looks a helper up by using fieldId as an array index into the client's list, or into the
        /// global list when none is stored. An id at or past the end gives null, as does an id
        /// whose slot the server did not fill. Example: if the server sent ids 0, 3 and 7, ids 1
        /// and 8 both return null.
        /// </summary>
        public UniversalFieldHelper GetUniversalFieldHelper(ContentGatewayClient client, int fieldId, int timeoutPeriod)
        {
            LoadCGUniversalFieldHelperList(client, timeoutPeriod);

            UniversalFieldHelper[] universalFieldHelperList = client.UniversalFieldHelperList;

            if (universalFieldHelperList != null)
            {
                if (universalFieldHelperList.Length <= fieldId)
                {
                    return null;
                }
                else
                {
                    return universalFieldHelperList[fieldId];
                }
            }
            else
            {
                // default global list

                if (UniversalFieldHelper.g_universalFieldHelperList.Length <= fieldId)
                {
                    return null;
                }
                else
                {
                    return UniversalFieldHelper.g_universalFieldHelperList[fieldId];
                }
            }
	    }

        //----------------------------------------------------------------------------

	    public UniversalFieldHelper GetUniversalFieldHelper(ContentGatewayClient client, string codeId)
	    {
            return GetUniversalFieldHelper(client, codeId, 30000);
	    }

        /// <summary>
        /// Looks a helper up by code identifier in the client's map when one is stored, and in the
        /// global map otherwise. An unknown code leaves universalFieldHelper null, and null is
        /// returned.
        /// </summary>
        public UniversalFieldHelper GetUniversalFieldHelper(ContentGatewayClient client, string codeId, int timeoutPeriod)
        {
            LoadCGUniversalFieldHelperList(client, timeoutPeriod);

            IDictionary<string, UniversalFieldHelper> codeIdToUniversalFieldHelperMap = client.CodeIdToUniversalFieldHelperMap;

            UniversalFieldHelper universalFieldHelper = null;

            if (codeIdToUniversalFieldHelperMap != null)
            {
                codeIdToUniversalFieldHelperMap.TryGetValue(codeId, out universalFieldHelper);
            }
            else
            {
                UniversalFieldHelper.g_codeIdToUniversalFieldHelperMap.TryGetValue(codeId, out universalFieldHelper);
            }

            return universalFieldHelper;
        }

        //----------------------------------------------------------------------------

	    public void ResetLoadUniversalFieldHelper(ContentGatewayClient client)
	    {
            // Takes the same lock as the loader, so a reset cannot interleave with a load in
            // progress. Clearing the client's list and map makes lookups use the global defaults
            // until the next load stores new ones.
            lock (this)
		    {
			    attemptedToLoadUniversalFieldHelperList = false;
                client.UniversalFieldHelperList = null;
                client.CodeIdToUniversalFieldHelperMap = null;
		    }
	    }

        //----------------------------------------------------------------------------

	    public void ResetLoadExchangeInfoMap(ContentGatewayClient client)
	    {
            // Takes the loader's lock. With the flag cleared and the map removed, the next
            // GetExchangeTimeZone call sends the exchange request again.
            lock (this)
		    {
			    attemptedToLoadExchangeInfoMap = false;
                client.ExchangeInfoMap = null;
		    }
	    }

        //----------------------------------------------------------------------------

	    private StatusCode LoadCGUniversalFieldHelperList(ContentGatewayClient client, int timeoutPeriod)
	    {
		    // Fast path without the lock once any attempt has been made. The logon check comes
		    // before the flag is set, so a call made while not logged on does not use up the one
		    // attempt.
		    if (attemptedToLoadUniversalFieldHelperList) { return StatusCode.StatusCodeSuccess; }

            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.StatusCodeNotLoggedOn;
            }

		    lock (this)
		    {
			    // Checked again under the lock, because another thread may have finished its
			    // attempt between the first check and taking the lock.
			    if (attemptedToLoadUniversalFieldHelperList) { return StatusCode.StatusCodeSuccess; }

			    // Set before sending, so callers waiting on the lock return at once; a failure in
			    // this attempt is not retried automatically.
			    attemptedToLoadUniversalFieldHelperList = true;

			    MessageBuilder messageBuilder = new MessageBuilder();

			    try
			    {
				    GetUniversalFieldHelperMapRequest.Serialize(messageBuilder);
				    IList<HeapMessage> messageList = new List<HeapMessage>();
                    StatusCode requestStatusCode = client.SendRequest((int)MessageTypeEnum.GetUniversalFieldHelperMapRequest, messageBuilder, messageList, timeoutPeriod);

				    if (requestStatusCode != StatusCode.StatusCodeSuccess)
				    {
					    return requestStatusCode;
				    }

				    HeapMessage responseMessage = messageList[0];
                    MessageValidator responseMessageValidator = new MessageValidator(responseMessage.Message, responseMessage.Length, client.ProtocolVersion);

				    Dictionary<int, UniversalFieldHelper> loadedUniversalFieldHelperMap = new Dictionary<int, UniversalFieldHelper>();

				    UniversalFieldHelperMapSerializer.Deserialize(responseMessageValidator, loadedUniversalFieldHelperMap, true);

				    // An empty reply leaves the client's list and map as they were, so lookups
				    // keep using whatever is there, such as the global defaults after a reset.
				    if (loadedUniversalFieldHelperMap.Count > 0)
				    {
                        Dictionary<string, UniversalFieldHelper> codeIdToUniversalFieldHelperMap = new Dictionary<string, UniversalFieldHelper>();

					    // find max fieldid

					    int maxFieldId = 0;

					    // The array is sized by the largest id so that a field id indexes it
					    // directly. Example: ids 0, 3 and 7 give maxFieldId 7 and an array of 8
					    // slots, with slots 1, 2, 4, 5 and 6 left null.
					    foreach(int fieldId in loadedUniversalFieldHelperMap.Keys)
					    {
						    if (fieldId > maxFieldId) { maxFieldId = fieldId; }
					    }

                        UniversalFieldHelper[] universalFieldHelperList = new UniversalFieldHelper[maxFieldId + 1];

					    foreach(int fieldId in loadedUniversalFieldHelperMap.Keys)
					    {
						    UniversalFieldHelper universalFieldHelper = loadedUniversalFieldHelperMap[fieldId];
						    universalFieldHelperList[fieldId] = universalFieldHelper;
                            // If two helpers share a code identifier, the one enumerated later
                            // replaces the earlier one in the map.
                            codeIdToUniversalFieldHelperMap[universalFieldHelper.CodeIdentifier] = universalFieldHelper;
					    }

                        // The array and the map are each stored on the client only after they are
                        // fully built.
                        client.UniversalFieldHelperList = universalFieldHelperList;
                        client.CodeIdToUniversalFieldHelperMap = codeIdToUniversalFieldHelperMap;
				    }
			    }
			    catch(MiddlewareException me)
			    {
				    return me.StatusCode;
			    }

			    return StatusCode.StatusCodeSuccess;
		    }
	    }

        //----------------------------------------------------------------------------

        public StatusCode GetTableInfoList(ContentGatewayClient client, byte permissionLevel, IList<TableInfo> tableInfoList)
        {
            return GetTableInfoList(client, permissionLevel, tableInfoList, 30000);
        }

        public StatusCode GetTableInfoList(ContentGatewayClient client, byte permissionLevel, IList<TableInfo> tableInfoList, int timeoutPeriod)
        {
            // Returns NotLoggedOn without sending unless the client is logged on; permissionLevel
            // is the only argument serialized into the request.
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.StatusCodeNotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();

            try
            {
                GetTableInfoListRequest.Serialize(messageBuilder, permissionLevel);
                IList<HeapMessage> messageList = new List<HeapMessage>();
                StatusCode requestStatusCode = client.SendRequest((int)MessageTypeEnum.GetTableInfoListRequest, messageBuilder, messageList, timeoutPeriod);

                if (requestStatusCode != StatusCode.StatusCodeSuccess)
                {
                    return requestStatusCode;
                }

                HeapMessage responseMessage = messageList[0];
                MessageValidator responseMessageValidator = new MessageValidator(responseMessage.Message, responseMessage.Length, client.ProtocolVersion);

                GetTableInfoListResponse.Deserialize(responseMessageValidator, tableInfoList);
            }
            catch (MiddlewareException me)
            {
                return me.StatusCode;
            }

            return StatusCode.StatusCodeSuccess;
        }

        //----------------------------------------------------------------------------

        public StatusCode GetTableSpecification(ContentGatewayClient client, byte permissionLevel, int tableNumber, TableSpecification tableSpecification)
        {
            return GetTableSpecification(client, permissionLevel, tableNumber, tableSpecification, 30000);
        }

        public StatusCode GetTableSpecification(ContentGatewayClient client, byte permissionLevel, int tableNumber, TableSpecification tableSpecification, int timeoutPeriod)
        {
            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.StatusCodeNotLoggedOn;
            }

            MessageBuilder messageBuilder = new MessageBuilder();

            try
            {
                // Asks for the Output schema type of the given table at the given permission
                // level, and fills the caller's tableSpecification in place.
                GetTableSpecificationRequest.Serialize(messageBuilder, permissionLevel, tableNumber, (int)SchemaTypeEnum.Output);
                List<HeapMessage> messageList = new List<HeapMessage>();
                StatusCode requestStatusCode = client.SendRequest((int)MessageTypeEnum.GetTableSpecificationRequest, messageBuilder, messageList, timeoutPeriod);

                if (requestStatusCode != StatusCode.StatusCodeSuccess)
                {
                    return requestStatusCode;
                }

                HeapMessage responseMessage = messageList[0];
                MessageValidator responseMessageValidator = new MessageValidator(responseMessage.Message, responseMessage.Length, client.ProtocolVersion);

                GetTableSpecificationResponse.Deserialize(responseMessageValidator, tableSpecification);
            }
            catch (MiddlewareException me)
            {
                return me.StatusCode;
            }

            return StatusCode.StatusCodeSuccess;
        }

        //----------------------------------------------------------------------------

        public string GetExchangeTimeZone(ContentGatewayClient client, string symbol)
        {
            return GetExchangeTimeZone(client, symbol, 30000);
        }

        /// <summary>
        /// Unlike the other methods here, this one reports failure by throwing MiddlewareException.
        /// It throws the load status if loading fails, NotAvailable if the exchange has no time
        /// zone, and InvalidField if no map is stored or the venue is not in it.
        /// </summary>
        public string GetExchangeTimeZone(ContentGatewayClient client, string symbol, int timeoutPeriod)
        {
            StatusCode status = LoadExchangeInfoMap(client, timeoutPeriod);

            if (status != StatusCode.StatusCodeSuccess)
            {
                throw new MiddlewareException(status);
            }

            string venue;

            // A null or empty symbol is treated as venue US.
            if ((symbol == null) || (symbol.Length == 0))
            {
                venue = "US";
            }
            else
            {
                // The venue is the text after the first exchange separator, up to the next level-2
                // separator or to the end. Example: with an exchange separator at index 3 and a
                // level-2 separator at index 6, Substring(4, 2) gives the two characters between
                // them. A symbol with no exchange separator is taken as the venue itself.
                int indexExch = symbol.IndexOfAny(Consts.Exchange.g_exchangeSeparatorList);

                if (-1 == indexExch)
                {
                    venue = symbol;
                }
                else
                {
                    int indexExch2 = symbol.IndexOfAny(Consts.Exchange.g_level2SeparatorList, indexExch + 1);

                    if (-1 == indexExch2)
                    {
                        venue = symbol.Substring(indexExch + 1);
                    }
                    else
                    {
                        venue = symbol.Substring(indexExch + 1, indexExch2 - indexExch - 1);
                    }

                    // A separator at the end of the symbol, or one directly followed by a level-2
                    // separator, gives an empty venue, which also falls back to US.
                    if (venue.Length == 0)
                    {
                        venue = "US";
                    }
                }
            }

            // The map is keyed by the Symbol of each response block read in LoadExchangeInfoMap.
            IDictionary<string, ExchangeInfo> exchangeInfoMap = client.ExchangeInfoMap;

            if (exchangeInfoMap != null)
            {
                ExchangeInfo exchangeInfo;

                exchangeInfoMap.TryGetValue(((venue == "") ? symbol : venue), out exchangeInfo);

                if ((exchangeInfo != null))
                {
                    // A null time zone and an empty one are both reported as NotAvailable. A time
                    // zone stays null when its field was absent or not FieldStatusOk in the reply.
                    if (exchangeInfo.TimeZone == null || exchangeInfo.TimeZone == "")
                    {
                        throw new MiddlewareException(StatusCode.StatusCodeNotAvailable);
                    }
                    else
                    {
                        return exchangeInfo.TimeZone;
                    }
                }
                else
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidField);
                }
            }
            else
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidField);
            }
        }

        //----------------------------------------------------------------------------

	    private StatusCode LoadExchangeInfoMap(ContentGatewayClient client, int timeoutPeriod)
	    {
		    // Uses the same once-only pattern as LoadCGUniversalFieldHelperList: an unlocked
		    // check, a logon check that does not consume the attempt, then a second check under
		    // the lock.
		    if (attemptedToLoadExchangeInfoMap) { return StatusCode.StatusCodeSuccess; }

            if (client.State != StateEnum.StateLoggedOn)
            {
                return StatusCode.StatusCodeNotLoggedOn;
            }

            lock (this)
		    {
			    if (attemptedToLoadExchangeInfoMap) { return StatusCode.StatusCodeSuccess; }

			    attemptedToLoadExchangeInfoMap = true;

			    // Requests table 37 with the pattern "*" for fields 311 and 1293 under
			    // relationship 0. The loop below copies field 311 into Name and field 1293 into
			    // TimeZone.
			    GetMultiplePatternMatch.RequestParameters requestParameters = new GetMultiplePatternMatch.RequestParameters();

			    requestParameters.TableNumber = 37;
			    requestParameters.SymbolPattern = "*";

			    RequestBlock requestBlock = new RequestBlock();

			    requestBlock.RelationshipId = 0;
			    requestBlock.FieldIdList.Add(311);
                requestBlock.FieldIdList.Add(1293);

			    requestParameters.RequestBlockList.Add(requestBlock);

			    GetMultiplePatternMatch.ResponseParameters responseParameters = new GetMultiplePatternMatch.ResponseParameters();

			    StatusCode sendRequestStatus = ContentGatewayClient.MultiplePatternMatch.SendRequest(client, requestParameters, responseParameters, timeoutPeriod);

			    // On failure this call's GetExchangeTimeZone throws with the returned status. The
			    // flag stays set and no map is stored, so later calls throw InvalidField until
			    // ResetLoadExchangeInfoMap is called.
			    if (sendRequestStatus != StatusCode.StatusCodeSuccess)
			    {
				    return sendRequestStatus;
			    }

			    // One validator is reused for every block and is re-initialized with each block's
			    // field data.
			    FieldListValidator fieldListValidator = new FieldListValidator();

			    Dictionary<string, ExchangeInfo> loadedExchangeInfoMap = new Dictionary<string, ExchangeInfo>();

			    for(int i = 0, count = responseParameters.ResponseBlockList.Count; i < count; ++i)
			    {
                        ResponseBlock responseBlock = responseParameters.ResponseBlockList[i];

				    try
				    {
					    fieldListValidator.Initialize(responseBlock.FieldData);
				    }
				    catch(MiddlewareException me)
				    {
					    // A block that fails to parse abandons the whole load. The blocks already
					    // read are discarded, and because the flag is already set, later calls
					    // find no map.
					    return me.StatusCode;
				    }

				    ExchangeInfo exchangeInfo = new ExchangeInfo();

				    exchangeInfo.Symbol = responseBlock.ResponseKey.Symbol;

				    foreach(FieldListValidator.Field field in fieldListValidator)
				    {
					    byte fieldStatus = field.FieldStatus;

					    // Fields whose status is not FieldStatusOk are skipped, as are ids other
					    // than 311 and 1293, leaving Name or TimeZone null.
					    if(fieldStatus == (byte)FieldStatusEnum.FieldStatusOk)
					    {
						    switch (field.FieldId)
						    {
                                case 311:
                                    exchangeInfo.Name = field.FieldType.ToString();
							    break;
                                case 1293:
							    exchangeInfo.TimeZone = field.FieldType.ToString();
							    break;
						    }
					    }
				    }
                    // A later block with the same symbol replaces an earlier one.
                    loadedExchangeInfoMap[responseBlock.responseKey.Symbol] = exchangeInfo;
			    }

                // Stored only after every block has been read, so GetExchangeTimeZone sees either
                // no map or a complete one.
                client.ExchangeInfoMap = loadedExchangeInfoMap;

			    return StatusCode.StatusCodeSuccess;
		    }
	    }
    }
}
