/*
 * Answers requests that extensions send over a named pipe. Start builds a NamedPipeServer for the
 * pipe id and routes its RequestReceived events to OnRequest. OnRequest decodes the message,
 * refuses every request while no account is configured, and dispatches drop-files and list-drops
 * requests. Uploads report back through DropFilesResponse messages raised by
 * DropCreationController events, and the list request replies when its ListDropsOperation
 * finishes. Replies are sent only while the client pipe is still connected, and failures are
 * logged and, where possible, returned as Unexpected ErrorResponse messages.
 */
using Talverio.Api;
using Talverio.Api.Utils;
using Talverio.App.I18n;
using Talverio.App.Ui;
using Talverio.Internal.Protocol;
using Talverio.IO;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Talverio.App.Internal {
    public class ExtensionsServer {
        /// <summary>
        /// Progress value sent with every finish message, whatever the last progress event
        /// reported.
        /// </summary>
        private static uint MaxProgress = 100;
        private static log4net.ILog Logger = log4net.LogManager.GetLogger("ExtensionsServer");
        /// <summary>
        /// Null until Start creates it, and set back to null by Stop, so a later Start builds a new
        /// server.
        /// </summary>
        private NamedPipeServer Server { get; set; }
        private string PipeId { get; set; }

        /// <summary>
        /// Only stores the pipe id; no pipe is opened until Start.
        /// </summary>
        public ExtensionsServer(string pipeId) {
            PipeId = pipeId;
        }

        /// <summary>
        /// Locking on this instance keeps Start and Stop from running at once. A server that
        /// already exists is reused and is only started if not running, so repeated calls do
        /// nothing extra. Errors are logged and not rethrown. If creation succeeds but Server.Start
        /// throws, the subscribed server is kept, and the next call retries Start without
        /// subscribing again.
        /// </summary>
        public void Start() {
            lock (this) {
                try {
                    if (Server == null) {
                        Server = new NamedPipeServer(PipeId);
                        Server.RequestReceived += OnRequest;
                    }
                    if (Server != null && !Server.IsRunning) {
                        Server.Start();
                    }
                } catch (Exception ex) {
                    Logger.Error("Error starting.", ex);
                }
            }
        }

        /// <summary>
        /// The handler is removed only from a running server, but the reference is cleared in every
        /// case.
        /// </summary>
        public void Stop() {
            lock (this) {
                if (Server != null && Server.IsRunning) {
                    Server.RequestReceived -= OnRequest;
                    Server.Stop();
                }
                Server = null;
            }
        }

        /// <summary>
        /// Runs once per request raised by the pipe server. Without a connected endpoint there is
        /// nowhere to send a reply, so the request is logged and dropped.
        /// </summary>
        private void OnRequest(object sender, RequestReceivedEventArgs args) {
            if (args.Endpoint == null || ! args.Endpoint.IsPipeConnected) {
                Logger.Error("Error processing request. Pipe endpoint is null or is not connected.");
                return;
            }
            // Stays empty when the data can't be converted, and is used only to label the error
            // log below.
            string requestId = string.Empty;
            MessageType type;
            // Convert returns the decoded message and reports its kind through the out parameter,
            // which drives the switch below.
            Message message = ProtocolUtils.Convert(args.Data, out type);
            if (message != null)
                requestId = message.Id;
            Logger.DebugFormat("New request data:[{0}].", args.Data);
            
            // Checked before dispatch, so no request type runs without an account. The user also
            // gets a tray error, and the caller gets a SignInRequired error response.
            if (!Windroplr.AreUserCredentialsSet) {
                NotificationController.Default.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                var response = new ErrorResponse(message.Id, "Login required.", ErrorResponse.ErrorCode.SignInRequired);
                args.Endpoint.Send(ProtocolUtils.CreateMessage<ErrorResponse>(MessageType.ErrorResponse, response));
                return;
            }

            // The process methods catch their own errors and reply to the caller. This catch only
            // logs what escapes them, with the request id, and sends no reply.
            try {
                // Message types other than DropFilesRequest and ListDropsRequest get no reply.
                switch (type) {
                    case MessageType.DropFilesRequest:
                        ProcessDropRequest(message as DropFilesRequest, args.Endpoint); break;
                    case MessageType.ListDropsRequest:
                        ProcessListDrops(message as ListDropsRequest, args.Endpoint); break;
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("Error processing the request [{0}].", requestId), ex);
            }
            
        }

        /// <summary>
        /// Uploads the request's files and reports each step on the same endpoint, using req.Id as
        /// the response id. Compress sends all files in one UploadMultipleFiles call. Otherwise the
        /// files are uploaded one at a time, each waiting for its finish event before the next
        /// starts. A list with no files fails through the catch.
        /// </summary>
        private void ProcessDropRequest(DropFilesRequest req, NamedPipeClient endpoint) {
            try {
                if (req.Files.Count > 0)
                {
                    // A fresh controller per request keeps the handlers below tied to this
                    // request's endpoint and id.
                    DropCreationController dropController = new DropCreationController();
                    // The sender is the running CreateDropOperation. Its title names the file or
                    // archive in each progress message, and RequestUtils.Progress turns the event
                    // into the percentage sent.
                    dropController.UploadProgress += delegate(object senderObj, ProgressEventArgs uploadArgs)
                    {
                        if (endpoint.IsPipeConnected) {
                            CreateDropOperation operation = (CreateDropOperation)senderObj;
                            var response = new DropFilesResponse(req.Id, operation.Title);
                            response.Progress = (uint)RequestUtils.Progress(uploadArgs);
                            endpoint.Send(ProtocolUtils.CreateMessage<DropFilesResponse>(MessageType.DropFilesResponse, response));
                        }
                    };
                    // Sends the final message for one operation. Progress is forced to MaxProgress
                    // and Finished is set on success and on failure alike. A success carries the
                    // drop's short link, and a failure carries the operation's error details.
                    dropController.OperationFinish += delegate(object senderObj, EventArgs uploadArgs)
                    {
                        if (endpoint.IsPipeConnected) {
                            CreateDropOperation operation = (CreateDropOperation)senderObj;
                            var response = new DropFilesResponse(req.Id, operation.Title);
                            response.Progress = MaxProgress;
                            response.Finished = true;
                            if (operation.IsSuccessful) {
                                response.Success = true;
                                response.DropUrl = operation.Result.ShortLink;
                            } else {
                                response.Error = operation.ErrorDetails;
                                Logger.InfoFormat("Error uploading the file:[{0}].", operation.Title);
                            }
                            endpoint.Send(ProtocolUtils.CreateMessage<DropFilesResponse>(MessageType.DropFilesResponse, response));
                            Logger.Debug(string.Format("ReqId:[{0}] was uploaded with success.", response.Id));
                        }
                    };

                    if (req.Compress) {
                        // A refusal raises no OperationFinish, so it gets one error reply here. A
                        // single refused file raises its event and also makes the call return false.
                        bool refused = false;
                        // The flag is set even when the pipe is closed, so no error can be sent
                        // after that point.
                        Action refuse = delegate {
                            if (!refused && endpoint.IsPipeConnected) {
                                var error = new ErrorResponse(req.Id, "The files were not uploaded.", ErrorResponse.ErrorCode.Unexpected);
                                endpoint.Send(ProtocolUtils.CreateMessage<ErrorResponse>(MessageType.ErrorResponse, error));
                            }
                            refused = true;
                        };
                        dropController.ZipFailed += delegate { refuse(); };
                        dropController.UploadTooLarge += delegate { refuse(); };
                        // The whole list goes to one call, so the caller sees a single operation's
                        // progress and finish messages.
                        if (!dropController.UploadMultipleFiles(req.Files.ToArray())) {
                            refuse();
                        }
                    } else {
                        // Each handler call releases the wait for the current file.
                        OperationFinishHandler operationHandler = null;
                        ManualResetEvent waitEvent = new ManualResetEvent(false);
                        foreach (string filePath in req.Files) {
                            // The event is reset before each upload, so WaitOne blocks until that
                            // file's OperationFinish fires. A file that UploadFile refuses raises
                            // no finish event, so it is answered here and not waited for.
                            waitEvent.Reset();
                            // The wait handler is added only once, and removed with the event
                            // released after the last file.
                            if (operationHandler == null) {
                                operationHandler = delegate(object senderObj, EventArgs uploadArgs)
                                {
                                    waitEvent.Set();
                                };
                                dropController.OperationFinish += operationHandler;
                            }
                            // A refused file gets its own finished message, named by its file name
                            // and carrying no progress value. It then moves straight to the next
                            // file.
                            if (!dropController.UploadFile(filePath)) {
                                if (endpoint.IsPipeConnected) {
                                    var refusal = new DropFilesResponse(req.Id, FileUtils.Filename(filePath));
                                    refusal.Finished = true;
                                    refusal.Error = Strings.Error_Title_UploadFailed;
                                    endpoint.Send(ProtocolUtils.CreateMessage<DropFilesResponse>(MessageType.DropFilesResponse, refusal));
                                }
                                continue;
                            }
                            // Blocks this handler's thread until the current upload finishes, so
                            // the uploads of one request never overlap.
                            waitEvent.WaitOne();
                        }
                        // Runs after the loop, so the handler and the wait handle serve every file
                        // of the request. Close releases the handle's resources.
                        dropController.OperationFinish -= operationHandler;
                        waitEvent.Close();
                    }
                } else {
                    // An empty file list is reported to the caller through the catch below as an
                    // Unexpected error.
                    throw new Exception("DropRequest without files to upload.");
                }
            } catch (Exception ex) {
                // The exception itself goes into the error response. It is logged whether or not a
                // reply could be sent.
                if (endpoint.IsPipeConnected) {
                    var error = new ErrorResponse(req.Id, ex, ErrorResponse.ErrorCode.Unexpected);
                    endpoint.Send(ProtocolUtils.CreateMessage<ErrorResponse>(MessageType.ErrorResponse, error));
                }
                Logger.Error("Error processing DropRequest.", ex);
            }

        }

        /// <summary>
        /// Asks the service for the drop list with a default ListFilter and replies once, when the
        /// operation finishes. The handler is attached before Execute runs, so the reply is sent
        /// however quickly the operation completes.
        /// </summary>
        private void ProcessListDrops(ListDropsRequest req, NamedPipeClient endpoint) {
            try {
                DropCreationController controller = new DropCreationController();
                ListDropsOperation operation = controller.TalverioService.ListDrops(new ListFilter(), null);
                operation.OperationFinish += delegate(object senderObj, EventArgs uploadArgs)
                {
                    if (endpoint.IsPipeConnected) {
                        ListDropsOperation op = (ListDropsOperation)senderObj;
                        var response = new ListDropsResponse(req.Id);
                        response.Finished = true;
                        if (op.IsSuccessful) {
                            response.Success = true;
                            // On success, the reply carries every drop the operation returned.
                            response.Drops.AddRange(op.Result);
                        } else {
                            response.Error = op.ErrorDetails;
                            Logger.Info("Error getting drop list.");
                        }
                        endpoint.Send(ProtocolUtils.CreateMessage<ListDropsResponse>(MessageType.ListDropsResponse, response));
                        Logger.DebugFormat("ReqId:[{0}] proccessed with success.", response.Id);
                    }
                };
                operation.Execute();
            } catch (Exception ex) {
                if (endpoint.IsPipeConnected) {
                    var error = new ErrorResponse(req.Id, ex, ErrorResponse.ErrorCode.Unexpected);
                    endpoint.Send(ProtocolUtils.CreateMessage<ErrorResponse>(MessageType.ErrorResponse, error));
                }
                Logger.Error("Error getting drop list.", ex);
            }

        }
    }
}
