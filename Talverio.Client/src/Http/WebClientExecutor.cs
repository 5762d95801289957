/*
 * Runs one HTTP request on a WebClient asynchronously and reports progress and the outcome to an
 * IDeferredExecutorDelegate. A factory method fixes the mode (plain request, byte upload or file
 * upload) and the fields that mode needs. ExecuteInBackground then attaches progress and
 * completion handlers and starts the matching async WebClient call. Each completion handler
 * reports success with the response headers and body, or reports an error as a WebException, and
 * then disposes the WebClient. Cleanup and Cancel stop a running call and dispose the client from
 * outside.
 */
using System;
using System.Net;

namespace Talverio.Http
{
    public class WebClientExecutor : IDeferredExecutor
    {
        private WebClient client;
        private IDeferredExecutorDelegate del;

        /// <summary>
        /// Selects which async WebClient call ExecuteInBackground starts and which completion event
        /// it listens to.
        /// </summary>
        protected enum Type
        {
            Default,
            DataUploader,
            FileUploader
        };

        private Type type;

        private Uri   uri;
        private string method;
        private byte[] data;
        private string file;

        /// <summary>
        /// Private so that instances come only from the three factory methods, each of which sets
        /// the type together with the fields that mode reads.
        /// </summary>
        private WebClientExecutor() { }

        public static WebClientExecutor CreateDefaultExecutor(WebClient client, IDeferredExecutorDelegate del, string method, Uri uri)
        {
            return new WebClientExecutor
            {
                type = Type.Default, client = client, del = del, method = method, uri = uri
            };
        }

        public static WebClientExecutor CreateFileUploader(WebClient client, IDeferredExecutorDelegate del, string method, Uri uri, string file)
        {
            return new WebClientExecutor
            {                
                type = Type.FileUploader, client = client, del = del, method = method, uri = uri, file = file
            };
        }

        public static WebClientExecutor CreateDataUploader(WebClient client, IDeferredExecutorDelegate del, string method, Uri uri, byte[] data)
        {
            return new WebClientExecutor
            {
                type = Type.DataUploader, client = client, del = del, method = method, uri = uri, data = data
            };
        }

        public void  ExecuteInBackground()
        {
            // A captured flag makes the first progress event also report DownloadStarted with the
            // expected total; every event then reports DownloadProgressed.
            bool downloadStarted = false;
            client.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
                                                  {
                                                      if (!downloadStarted)
                                                      {
                                                          downloadStarted = true;
                                                          del.DownloadStarted((uint) e.TotalBytesToReceive);
                                        }
                                                      del.DownloadProgressed((uint) e.BytesReceived, (uint) e.TotalBytesToReceive);
                    };

            // Upload progress is hooked only for the two upload modes. A non-GET default request
            // becomes a data upload after this check, so it reports no upload progress.
            if (type == Type.DataUploader || type == Type.FileUploader)
            {
                bool uploadStarted = false;
                client.UploadProgressChanged += (object sender, UploadProgressChangedEventArgs e) =>
                                                  {
                                                      if (!uploadStarted)
                                                      {
                                                          uploadStarted = true;
                                                          del.UploadStarted((uint) e.TotalBytesToSend);
                                        }

                                                      del.UploadProgressed((uint) e.BytesSent, (uint) e.TotalBytesToSend);
                                                      // There is no flag here, so each progress event at
                                                      // 100 percent or more reports UploadFinished.
                                                      if (e.ProgressPercentage >= 100) del.UploadFinished((uint) e.TotalBytesToSend);
                    };
            }

            switch (type)
                    {
                        case Type.DataUploader:
                                    client.UploadDataCompleted += (object sender, UploadDataCompletedEventArgs e) =>
                                                                      {
                                                                          // The using disposes the WebClient passed as sender
                                                                          // once the delegate has been told the outcome.
                                                                          // e.Result is read only when there is no error.
                                                                          using (WebClient webClient = (WebClient) sender)
                                                                              if (e.Error != null) FinishWithError(e.Error);
                                                                              else del.FinishSuccessfully(webClient.ResponseHeaders, e.Result);
                                        };
                                    client.UploadDataAsync(uri, method, data);
                                    break;

                        case Type.FileUploader:
                                    client.UploadFileCompleted += (object sender, UploadFileCompletedEventArgs e) =>
                                                                      {
                                                                          using (WebClient webClient = (WebClient) sender)
                                        {
                                                                              if (e.Error != null) FinishWithError(e.Error);
                                                                              else del.FinishSuccessfully(webClient.ResponseHeaders, e.Result);
                                        }
                    };
                                    client.UploadFileAsync(uri, method, file);
                                    break;

                        case Type.Default:
                        default:
                            // DownloadDataAsync always sends GET, so another method goes out as an
                            // upload with an empty body.
                            if (method != "GET")
                            {
                                // The comparison is ordinal and case-sensitive, so "get" also
                                // takes this path. The empty array gives a zero-length body.
                                data = new byte[0];
                                goto case Type.DataUploader;
                            }
                            client.DownloadDataCompleted += (object sender, DownloadDataCompletedEventArgs e) =>
                                                                {
                                        WebClient webClient = (WebClient) sender;
                                                                    if (e.Error != null) FinishWithError(e.Error);
                                        else del.FinishSuccessfully(webClient.ResponseHeaders, e.Result);
                                                                    // Disposed after the delegate call, as the upload
                                                                    // handlers do with using.
                                                                    webClient.Dispose();
                    };
                            client.DownloadDataAsync(uri);
                            break;
                    }
        }

        /// <summary>
        /// Cancels only while a call is running, then disposes the client. Cancel below cancels
        /// without that check.
        /// </summary>
        public void  Cleanup()
        {
            if (client.IsBusy) client.CancelAsync();

            client.Dispose();
        }

        public void Cancel() {
            client.CancelAsync();
            client.Dispose();
        }

        /// <summary>
        /// The delegate gets a WebException in every case. Any other exception is wrapped, with its
        /// message as the message, itself as the inner exception, status UnknownError and no
        /// response.
        /// </summary>
        private void FinishWithError(Exception e)
        {
            if (e is WebException)
                del.FinishWithError((WebException)e);
            else
                del.FinishWithError(new WebException(e.Message, e, WebExceptionStatus.UnknownError, null));
        }
    }
}
