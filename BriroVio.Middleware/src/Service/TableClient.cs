namespace BriroVio.Middleware.Service
{
	using global::System;
	using global::System.Collections.Generic;
	using BriroVio.Middleware;
	using BriroVio.Middleware.BrivaTec;

	using BriroVio.Middleware.Application;
	using BriroVio.Middleware.Communication;

	using BriroVio.Middleware.Database;
	using BriroVio.Middleware.Misc;
	using BriroVio.Middleware.System;

	/// <summary>
	/// This class opens a table through the router and implements ITable
	/// on top of the remote table.
	/// </summary>
	public class TableClient : BriroVio.Middleware.Database.ITable, IComponent
	{
		/// <summary>
		/// Message type codes exchanged with the router; they must match the values the router side
		/// uses.
		/// </summary>
		private const int TypeDatabaseRouterBreak = 1030;
		private const int TypeDatabaseRouterOpenTableSyn = 1031;
		private const int TypeProxyDeleteClientSyn = 1042;
		/// <summary>
		/// Timeout in milliseconds for each step or get request sent through the router.
		/// </summary>
		private const int MsDefaultRequestTimeout = 30000;

		private BriroVio.Middleware.Database.ITable databaseTable;
		public readonly BriroVio.Middleware.System.Address tableClientAddress;

		private ServiceHandle serviceHandle;
		private BriroVio.Middleware.Application.TalraLin application;
		private global::System.Threading.Timer reconnectionTimer;

		/// <summary>
		/// State moves Initialized -&gt; W4Connect in OpenService, then to Open on a synchronous
		/// open or a successful asynchronous login response; a break or failure returns it to
		/// Initialized.
		/// </summary>
		private StateEnum state = StateEnum.StateInitialized;

		/// <summary>
		/// The port is generated per client, so several table clients can share one application
		/// endpoint and each receives only its own messages.
		/// </summary>
		public TableClient(BriroVio.Middleware.Application.TalraLin application)
		{
			this.application = application;
			int clientEndPoint = application.ManagedEndPoint.EndPoint.Id;

			tableClientAddress = new BriroVio.Middleware.System.Address(clientEndPoint, BriroVio.Middleware.System.PortGenerator.GenerateNewPort(clientEndPoint));

			// The receiving callback or component will be called when a message is recieved
			this.application.ManagedEndPoint.SetComponent(this, tableClientAddress.PortId);
		}

		/// <summary>
		/// This form builds and starts its own application thread, and registers this object as the
		/// endpoint's only component with port 0.
		/// </summary>
		public TableClient()
		{
			this.application = new BriroVio.Middleware.Application.TalraLin(new BriroVio.Middleware.Application.Settings());
			int clientEndPoint = application.ManagedEndPoint.EndPoint.Id;

			tableClientAddress = new BriroVio.Middleware.System.Address(clientEndPoint, 0);

			// The receiving callback or component will be called when a message is recieved
			this.application.ManagedEndPoint.Component = this;
			this.application.StartThread();
		}

		/// <summary>
		/// Invoked when an existing session is broken due to a server
		/// failure or network problem. The client can open a new session by calling
		/// the OpenService method.
		/// </summary>
		public virtual void OnBreak()
		{
			// Reopens with a timeout of 0, so the open is asynchronous and the result arrives
			// later through OnResponse.
			LoggerHelper.TraceInformation("invoked TableClient onBreak for " + serviceHandle.ServiceId);

			try
			{
				OpenService(serviceHandle, 0);
			}
			catch (BriroVio.Middleware.BrivaTec.MiddlewareException mex)
			{
				LoggerHelper.TraceError(mex.ToString());
			}
		}

		/// <summary>
		/// Invoked when an unsuccessful connection has been established following a
		/// a OpenService method call.
		/// </summary>
		public virtual void OnConnectFailed(BriroVio.Middleware.StatusCode statusCode)
		{
			LoggerHelper.TraceInformation("invoked TableClient onConnectFailed for " + serviceHandle.ServiceId);

			if (reconnectionTimer != null)
			{
				reconnectionTimer.Dispose();
			}

			// Retries one time after 5000 ms (period Infinite); a further failure comes back here
			// and schedules the next retry, so retries continue every 5 seconds until OnConnect
			// disposes the timer.
			reconnectionTimer = new global::System.Threading.Timer((x) =>
			{
				try
				{
					OpenService(serviceHandle, 0);
				}
				catch (BriroVio.Middleware.BrivaTec.MiddlewareException mex)
				{
					LoggerHelper.TraceError(mex.ToString());
				}

			}, "", 5000, global::System.Threading.Timeout.Infinite);
		}

		/// <summary>
		/// Invoked when a connection has been established following a
		/// asynchronous OpenService method call. Signals that a connection has been
		/// established and the user may proceed with data requests.
		/// </summary>
		public virtual void OnConnect()
		{
			LoggerHelper.TraceInformation("invoked TableClient onConnect for " + serviceHandle.ServiceId);

			//Cancel the retry timer on successful connect.
			if (reconnectionTimer != null)
			{
				reconnectionTimer.Dispose();
				reconnectionTimer = null;
			}
		}

		/// <summary>
		/// Invoked when this component receives messages posted to the endpoint by the router
		/// 
		/// </summary>
		public BriroVio.Middleware.StatusCode OnMessage(BriroVio.Middleware.System.HeapMessage message)
		{
			switch (message.MessageType)
			{
				case TypeDatabaseRouterBreak:
					SocketBreakReceived();
					break;
			}

			return StatusCode.StatusCodeSuccess;
		}

		private void SocketBreakReceived()
		{
			// A break while still waiting for the connect counts as a failed connect, not a broken
			// session, so the retry timer path is used instead of OnBreak.
			if (state == StateEnum.StateW4Connect)
			{
				state = StateEnum.StateInitialized;
				OnConnectFailed(StatusCode.StatusCodeFailure);
			}
			else
			{
				// State must be reset before OnBreak, because OpenService throws unless the state
				// is Initialized.
				state = StateEnum.StateInitialized;

				// Wakes threads blocked in synchronous requests for this application so they
				// return NotConnected instead of waiting for their timeout.
				BriroVio.Middleware.System.RalmeLio.Instance.InterruptWaitingThreads(StatusCode.StatusCodeNotConnected,
				 application.ApplicationId);

				OnBreak();
			}
		}

		/// <summary>
		/// Invoked when this component receives requests posted to the endpoint by the router
		/// 
		/// </summary>
		public BriroVio.Middleware.StatusCode OnRequest(BriroVio.Middleware.System.HeapMessage response)
		{
			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// An asynchronous response to a service login.
		/// </summary>
		private void ProcessAsyncLoginResponse(BriroVio.Middleware.System.HeapMessage response)
		{
			//Only remove our client status from memory if login fails.
			if (response.StatusCode == StatusCode.StatusCodeSuccess)
			{
				OpenTableResponse openTableResponse = new OpenTableResponse();

				RouterResponseSyn routerResponse = new RouterResponseSyn();
				try
				{

					MessageValidator messageValidator = new MessageValidator(response.Message, response.Length);

					openTableResponse.Deserialize(messageValidator);
					routerResponse.Deserialize(messageValidator);
				}
				catch (BriroVio.Middleware.BrivaTec.MiddlewareException mex)
				{
					// A deserialization failure is reported as a connect failure, but the code
					// below still marks the service open.
					OnConnectFailed(mex.StatusCode);
				}

				// Later requests are sent to the address that answered the login, not to the
				// original destination.
				serviceHandle.CircuitAddress = new BriroVio.Middleware.System.Address(response.SourceEndPointId, response.SourcePortId);
				ProcessConnect(openTableResponse);
				OnConnect();
			}
			else
			{
				// Tell the router to delete this client.
				HeapMessage heapMessage = new HeapMessage();

				heapMessage.SetSourceAddress(serviceHandle.ClientAddress.EndPointId,
						serviceHandle.ClientAddress.PortId);
				heapMessage.MessageType = TypeProxyDeleteClientSyn;

				application.RouterService.EndPoint.PostMessage(heapMessage);
				state = StateEnum.StateInitialized;
				OnConnectFailed(response.StatusCode);
			}
		}

		/// <summary>
		/// Invoked when this component receives responses posted to the endpoint by the router
		/// 
		/// </summary>
		public BriroVio.Middleware.StatusCode OnResponse(BriroVio.Middleware.System.HeapMessage response)
		{
			switch (response.MessageType)
			{
				case TypeDatabaseRouterOpenTableSyn:
					ProcessAsyncLoginResponse(response);
					break;
			}

			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Opens a service given the next hop and destination endpoints.
		/// 
		/// </summary>
		public void OpenService(ServiceHandle serviceHandle, int timeoutPeriod)
		{
			// Set before the state check so the handle always carries this client's address, even
			// when the call throws.
			serviceHandle.ClientAddress = this.tableClientAddress;

			if (StateEnum.StateInitialized != state)
			{
				throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeWrongState);
			}
			state = StateEnum.StateW4Connect;

			OpenTableRequest openTableRequest = new OpenTableRequest();
			OpenTableResponse response = new OpenTableResponse();

			// Stored before the request is posted, so that a fast reply to an open without waiting
			// finds it; the break and retry handlers reuse this handle.
			this.serviceHandle = serviceHandle;

			//Errors indicated here get returned as an exception.
			BriroVio.Middleware.StatusCode statusCode = BriroVio.Middleware.Service.ServiceApi.OpenService(application, this, serviceHandle, timeoutPeriod, openTableRequest, response);

			// The state is rolled back so a later OpenService call is accepted.
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				state = StateEnum.StateInitialized;
				throw new BriroVio.Middleware.BrivaTec.MiddlewareException(statusCode);
			}

			//If synchronous, then we need a connect here for synchronous opens
			if (timeoutPeriod > 0)
			{
				ProcessConnect(response);
			}
		}

		private void ProcessConnect(OpenTableResponse openTableResponse)
		{
			state = StateEnum.StateOpen;
			databaseTable = openTableResponse.Table;
		}

		/// <summary>
		/// Steps through the table from the first record, returning up to maxResponseRecords
		/// records in recordList. The identifier of the last record returned is written back to
		/// recordId; a value of -1 indicates that no records were returned.
		/// </summary>
		/// <param name="recordId">The record identifier to start from; receives the last record identifier returned.</param>
		public StatusCode StepFirst(ref int recordId, IList<Record> recordList, int maxResponseRecords)
		{
			return StepMultiple(TableMessages.ReqmtDatabaseStepMultipleFirst, ref recordId, recordList, maxResponseRecords);
		}

		/// <summary>
		/// Steps through the table from the given record, returning up to maxResponseRecords
		/// records in recordList. The identifier of the last record returned is written back to
		/// recordId; a value of -1 indicates that no records were returned.
		/// </summary>
		/// <param name="recordId">The record identifier to continue from; receives the last record identifier returned.</param>
		public StatusCode StepNext(ref int recordId, IList<Record> recordList, int maxResponseRecords)
		{
			return StepMultiple(TableMessages.ReqmtDatabaseStepMultipleNext, ref recordId, recordList, maxResponseRecords);
		}

		/// <summary>
		/// This function provides the client the means by which he may retrieve database records
		/// that match his key exactly.  The StatusCodeSuccess is returned provided the database record matching
		/// the key parameter exactly was found.
		/// </summary>
		/// <param name="key">The key</param>
		public StatusCode GetEqual(Key key, Record record)
		{
			return Get(TableMessages.ReqmtDatabaseGetEqual, key, record);
		}

		private StatusCode StepMultiple(ushort type, ref int recordId, IList<Record> recordList, int maxResponseRecords)
		{
			if (!IsOpen())
			{
				throw new BriroVio.Middleware.BrivaTec.MiddlewareException(BriroVio.Middleware.StatusCode.StatusCodeNotConnected);
			}

			BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder = new BriroVio.Middleware.BrivaTec.MessageBuilder();
			// Request body is two little-endian 32-bit values: start record id, then the maximum
			// record count; a recordId of -1 is sent as 0xFFFFFFFF.
			messageBuilder.AppendUInt((uint) recordId, BriroVio.Middleware.BrivaTec.Endian.EndianLittle);
			messageBuilder.AppendUInt((uint) maxResponseRecords, BriroVio.Middleware.BrivaTec.Endian.EndianLittle);

			IList<HeapMessage> responseMessages = new List<HeapMessage>();

			StatusCode statusCode = ServiceApi.SendRequest(application, serviceHandle, type, messageBuilder, responseMessages, MsDefaultRequestTimeout, false);
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				return statusCode;
			}

			// Only the first response message is read; SendRequest is assumed to add at least one
			// on success.
			HeapMessage heapMessage = responseMessages[0];

			return DeserializeStepMultipleResponse(heapMessage, ref recordId, recordList);
		}

		private StatusCode DeserializeStepMultipleResponse(HeapMessage heapMessage, ref int recordId, IList<Record> recordList)
		{
			MessageValidator messageValidator = new MessageValidator(heapMessage.Message, heapMessage.Length);
			try
			{
				databaseTable.Deserialize(messageValidator, recordList);
			}
			catch (BriroVio.Middleware.BrivaTec.MiddlewareException mex)
			{
				return mex.StatusCode;
			}

			// Example: records with ids 4, 7 and 9 returned gives recordId 9, to pass to the next
			// StepNext; an empty batch gives -1.
			recordId = ((recordList.Count == 0) ? -1 : recordList[recordList.Count - 1].Id);
			return StatusCode.StatusCodeSuccess;
		}

		private StatusCode Get(UInt16 type, Key key, Record record)
		{
			if (!IsOpen())
			{
				throw new BriroVio.Middleware.BrivaTec.MiddlewareException(BriroVio.Middleware.StatusCode.StatusCodeNotConnected);
			}

			BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder = new BriroVio.Middleware.BrivaTec.MessageBuilder();

			// The request id passed here is 0.
			TableRequestMessage tableRequestMessage = new TableRequestMessage(0, type);
			tableRequestMessage.Serialize(messageBuilder, key);

			IList<HeapMessage> responseMessages = new List<HeapMessage>();

			StatusCode statusCode = ServiceApi.SendRequest(application, serviceHandle, type, messageBuilder, responseMessages, MsDefaultRequestTimeout, false);
			if (statusCode != StatusCode.StatusCodeSuccess)
			{
				return statusCode;
			}

			HeapMessage heapMessage = responseMessages[0];

			return this.DeserializeGetResponse(heapMessage, key, record);
		}


		private StatusCode DeserializeGetResponse(HeapMessage heapMessage, Key key, Record record)
		{
			MessageValidator messageValidator = new MessageValidator(heapMessage.Message, heapMessage.Length);
			TableResponseMessage tableResponseMessage = new TableResponseMessage();

			try
			{
				tableResponseMessage.Deserialize(messageValidator, databaseTable, key, record);
			}
			catch (MiddlewareException mex)
			{
				return mex.StatusCode;
			}

			return StatusCode.StatusCodeSuccess;
		}

		/// <summary>
		/// Stops the application threads; the remote table is not told to close and the state is
		/// left unchanged.
		/// </summary>
		public void CloseService()
		{
			// Try to close if somebody forgot.
			application.PostDiesToThreads();
		}

		/// <summary>
		/// PrimaryIndexNumber
		/// </summary>
		public int PrimaryIndexNumber
		{
			get
			{
				if (!IsOpen())
				{
					// Returns UInt16.MaxValue (65535) as a "not open" marker instead of throwing
					// as the other members do.
					return UInt16.MaxValue;
				}

				return databaseTable.PrimaryIndexNumber;
			}
		}


		/// <summary>
		/// Deserialize
		/// </summary>
		public void Deserialize(MessageValidator messageValidator, IList<Record> recordList)
		{
			if (!IsOpen())
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
			}

			databaseTable.Deserialize(messageValidator, recordList);
		}


		/// <summary>
		/// Field list information
		/// </summary>
		public FieldList FieldList
		{
			get
			{
				if (!IsOpen())
				{
					throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
				}

				return databaseTable.FieldList;
			}
		}


		public IIndex GetIndex(int indexNo)
		{
			if (!IsOpen())
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
			}

			return databaseTable.GetIndex(indexNo);
		}

		/// <summary>
		/// Returns the number of bytes required by each record.
		/// </summary>
		public int RecordLength
		{
			get
			{
				if (!IsOpen())
				{
					throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
				}

				return databaseTable.RecordLength;
			}
		}

		/// <summary>
		/// ResetRecord
		/// </summary>
		public void ResetRecord(Record record)
		{
			if (!IsOpen())
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
			}

			databaseTable.ResetRecord(record);
		}

		/// <summary>
		/// Returns the number of indexes in the table.
		/// </summary>
		public int NumberOfIndexes
		{
			get
			{
				if (!IsOpen())
				{
					throw new MiddlewareException(StatusCode.StatusCodeNotOpen);
				}

				return databaseTable.NumberOfIndexes;
			}
		}

		private bool IsOpen()
		{
			return (StateEnum.StateOpen == state);
		}

		private enum StateEnum
		{
			StateInitialized, StateW4Connect, StateOpen
		}
	}
}
