// Connects to a content gateway, prints the fields of the symbols given, then the updates that
// arrive for them for a few seconds.
// Usage: ContentGatewayExample <url> <user> <password> <symbol>...
using System;
using System.Threading;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace ContentGatewayExample
{
    /// <summary>
    /// Command-line example. Arguments 0 to 2 are url, user and password; every argument after them
    /// is a symbol.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Prints each record update. It needs the client for ProtocolVersion, so Main sets Client
        /// before registering the handler.
        /// </summary>
        private class Updates : RealtimeResponsesCallbackAdapter
        {
            public ContentGatewayClient Client;

            public override void OnRecordUpdate(HeapMessage update)
            {
                RecordUpdate recordUpdate = new RecordUpdate();
                // An update that does not deserialize to Normal is dropped without any output.
                if (ContentGatewayClient.DeserializeRecordUpdate(Client.ProtocolVersion, new MessageValidator(), update, recordUpdate) == StatusCode.Normal)
                {
                    Print("update " + recordUpdate.SymbolId.Symbol, recordUpdate.FieldData);
                }
            }
        }

        /// <summary>
        /// Prints one line: the label, then name=type for each field in the data. The name is found
        /// by field id in the global UniversalFieldHelper list.
        /// </summary>
        private static void Print(string what, FieldData fieldData)
        {
            Console.Write(what);
            foreach (FieldListValidator.Field field in new FieldListValidator(fieldData))
            {
                Console.Write(" " + UniversalFieldHelper.g_universalFieldHelperList[field.FieldId].Name + "=" + field.FieldType);
            }
            Console.WriteLine();
        }

        public static void Main(string[] args)
        {
            TalraLin application = new TalraLin(new Settings());
            application.StartThread();
            ContentGatewayClient client = new ContentGatewayClient(application);
            Updates updates = new Updates { Client = client };
            // Registered before Connect and before the subscription, so a handler is already in
            // place when the first update arrives.
            client.RealtimeResponsesCallback = updates;

            // With fewer than three arguments, indexing args throws IndexOutOfRangeException here.
            ConnectParameters connectParameters = new ConnectParameters { Url = args[0], ServiceId = "ContentGateway", UserId = args[1], Password = args[2] };
            // 10000 is the timeout passed to Connect; only a Normal status leads on to the
            // request.
            StatusCode status = client.Connect(connectParameters, 10000);
            Console.WriteLine("connect: " + status);
            if (status == StatusCode.Normal)
            {
                GetMultipleEqual.RequestParameters request = new GetMultipleEqual.RequestParameters();
                for (int i = 3; i < args.Length; i++)
                {
                    // Every symbol is added with the same first SymbolId value, 1.
                    request.SymbolIdList.Add(new SymbolId(1, args[i]));
                }
                // TypeFull subscribes as well as fetching, which is why OnRecordUpdate keeps
                // receiving updates after the reply.
                request.SubscribeParameters.Type = SubscribeParameters.TypeEnum.TypeFull;
                GetMultipleEqual.ResponseParameters response = new GetMultipleEqual.ResponseParameters();
                // The loop below reads response right after SendRequest returns. The status is
                // only printed, so after a failure the list is walked as it is.
                Console.WriteLine("request: " + ContentGatewayClient.MultipleEqual.SendRequest(client, request, response));
                foreach (ResponseBlock block in response.ResponseBlockList)
                {
                    // A block that is not valid prints its status in place of fields.
                    if (block.IsValidResponse())
                    {
                        Print(block.ResolvedKey.Symbol, block.FieldData);
                    }
                    else
                    {
                        Console.WriteLine(block.ResolvedKey.Symbol + " " + block.Status);
                    }
                }
                // Keeps the subscription open for 10000 ms while updates arrive at OnRecordUpdate.
                Thread.Sleep(10000);
                client.Disconnect();
            }
            // Runs whether or not the connect succeeded: the application's threads are told to
            // stop and are then waited for.
            application.PostDiesToThreads();
            application.WaitForThreadsToExit();
        }
    }
}
