using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using Talverio.Api.Utils;
using Talverio.Http;

namespace Talverio.Api
{
    /// <summary>
    /// Variant that uses WebClient instead of HttpWebRequest. Its routes mostly omit the ".json"
    /// suffix, and it skips SetupTimeouts, so its operations get no connection timeout here.
    /// </summary>
    public class WebClientTalverioService : DefaultTalverioService
    {
        /// <summary>
        /// The endpoint has no default in this constructor, unlike the base class.
        /// </summary>
        public WebClientTalverioService(string userAgent, AppCredentials credentials, string endpoint) : base(userAgent, credentials, endpoint)
        {
        }

        /// <summary>
        /// Retrieves user account information
        /// </summary>
        /// <returns>
        /// Operation returns Account object.
        /// </returns>
        public override AccountDetailsOperation AccountDetails(UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            string requestUri = "/account";
            
            // The request path is only used by BuildUri; CreateAndSetupWebClient ignores it.
            WebClient webClient = CreateAndSetupWebClient(requestUri);
            Uri targetUri = BuildUri(requestUri);
            
            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("accountDetails");
            var op = new AccountDetailsOperation(id);
            op.Executor = WebClientExecutor.CreateDefaultExecutor(webClient, op, method, targetUri);
            return op;
        }

        /// <summary>
        /// Shortens url
        /// </summary>
        /// <param name="url">
        /// The URL to be shortened
        /// </param>
        /// <returns>
        /// Operation returns CreateDropResult object.
        /// </returns>
        public override CreateDropOperation ShortenLink(string url, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/links";

            string contentType = "text/plain";
            
            WebClient webClient = CreateAndSetupWebClient(requestUri, contentType);
            Uri targetUri = BuildUri(requestUri);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("shortenLink");
            var op = new CreateDropOperation(id, url);
            op.Executor = WebClientExecutor.CreateDataUploader(webClient, op, method, targetUri, TextUtils.ToBytes(url));
            return op;
        }

        /// <summary>
        /// Creates a Note (plain text or markdown)
        /// </summary>
        /// <param name="text">
        /// The text of the note
        /// </param>
        /// <param name="type">
        /// Type of note to be created: plain or markdown
        /// </param>
        /// <returns>
        /// Operation returns CreateDropResult object.
        /// </returns>
        public override CreateDropOperation CreateNote(string text, DropNoteType type, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/notes";

            string contentType = "text/" + type.ToString().ToLower();

            WebClient webClient = CreateAndSetupWebClient(requestUri, contentType);
            Uri targetUri = BuildUri(requestUri);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("createNote");
            var op = new CreateDropOperation(id, text);
            op.Executor = WebClientExecutor.CreateDataUploader(webClient, op, method, targetUri, TextUtils.ToBytes(text));
            return op;
        }

        /// <summary>
        /// Uploads a file from the user's hard disk
        /// </summary>
        /// <param name="pathToFile">
        /// Full path to the file to be uploaded
        /// </param>
        /// <returns>
        /// Operation returns CreateDropResult object.
        /// </returns>
        public override CreateDropOperation UploadFileFromDisk(string pathToFile, UserCredentials credentials = null)
        {
            // Arguments validation
            if (!FileUtils.FileExists(pathToFile))
            {
                throw new System.IO.FileNotFoundException("File not found: " + pathToFile);
            }
            string filename = FileUtils.Filename(pathToFile);
            string contentType = FileUtils.MimeType(filename);
            long fileCreationDate = FileUtils.CreationTimeInMilliseconds(pathToFile);

            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/files";
            
            WebClient webClient = CreateAndSetupWebClient(requestUri, contentType);
            // These headers are added before signing so that the signature covers them.
            webClient.Headers["x-talverio-filecreatedat"] = fileCreationDate.ToString();
            webClient.Headers["x-talverio-filename"] = TextUtils.Base64Encode(filename);
            Uri targetUri = BuildUri(requestUri);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("uploadFileFromDisk");
            var op = new CreateDropOperation(id, filename);
            op.Executor = WebClientExecutor.CreateFileUploader(webClient, op, method, targetUri, pathToFile);
            return op;
        }

        /// <summary>
        /// Uploads data from byte array as a file
        /// </summary>
        /// <param name="filename">
        /// Filename of the data
        /// </param>
        /// <param name="data">
        /// Data to be uploaded 
        /// </param>
        /// <param name="mimeType">
        /// Mimetype of the data
        /// </param>
        /// <param name="creationDate">
        /// Creation date of the data in miliseconds
        /// </param>
        /// <returns>
        /// Operation returns CreateDropResult object.
        /// </returns>
        public override CreateDropOperation UploadFileFromMemory(string filename, byte[] data, string mimeType, long creationDate, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/files";
            
            WebClient webClient = CreateAndSetupWebClient(requestUri, mimeType);
            webClient.Headers["x-talverio-filecreatedat"] = creationDate.ToString();
            webClient.Headers["x-talverio-filename"] = TextUtils.Base64Encode(filename);
            Uri targetUri = BuildUri(requestUri);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("uploadFileFromMemory");
            var op = new CreateDropOperation(id, filename);
            op.Executor = WebClientExecutor.CreateDataUploader(webClient, op, method, targetUri, data);
            return op;
        }

        /// <summary>
        /// Retrieve a drop 
        /// </summary>
        /// <param name="dropCode">
        /// Code of a drop to be retrieved.
        /// </param>
        /// <returns>
        /// Operation returns Drop object
        /// </returns>
        public override ReadDropOperation ReadDrop(string dropCode, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            // The drop code is appended without escaping or a ".json" suffix.
            string requestUri = "/drops/" + dropCode;


            var webClient = CreateAndSetupWebClient(requestUri);
            Uri targetUri = BuildUri(requestUri);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("readDrop");
            var op = new ReadDropOperation(id);
            op.Executor = WebClientExecutor.CreateDefaultExecutor(webClient, op, method, targetUri);
            return op;

        }

        /// <summary>
        /// Retrieve all drops since given timestamp 
        /// </summary>
        /// <param name="date">
        /// Timestamp
        /// </param>
        /// <returns>
        /// Operation returns List of Drops
        /// </returns>
        public override ListDropsOperation ListDropsSince(DateTime date, UserCredentials credentials = null)
        {

            return ListDropsSince(DateTimeUtils.DateTimeToMilliseconds(date), credentials);
        }

        /// <summary>
        /// Retrieve all drops since given timestamp 
        /// </summary>
        /// <param name="date">
        /// Timestamp in miliseconds
        /// </param>
        /// <returns>
        /// Operation returns List of Drops
        /// </returns>
        public override ListDropsOperation ListDropsSince(long date, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            // Unlike the other routes in this class, this one keeps ".json".
            string requestUri = "/drops.json";

            var requestQueryParams = new NameValueCollection();
            // Formatted with the current culture, unlike the invariant formatting in the base
            // class.
            requestQueryParams.Add("since", date.ToString());

            var webClient = CreateAndSetupWebClient(requestUri);
            Uri targetUri = BuildUri(requestUri, requestQueryParams);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("listDropsSince");
            var op = new ListDropsOperation(id);
            op.Executor = WebClientExecutor.CreateDefaultExecutor(webClient, op, method, targetUri);
            return op;
        }

        /// <summary>
        /// Perform drops filter operation
        /// </summary>
        /// <param name="filter">
        /// Filter
        /// </param>
        /// <returns>
        /// Operation returns List of Drops
        /// </returns>
        public override ListDropsOperation ListDrops(ListFilter filter = null, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            string requestUri = "/drops.json";

            NameValueCollection requestQueryParams = null;
            if (filter != null)
            {
                requestQueryParams = QueryParamsSerializer.SerializeListFilter(filter);
            }


            var webClient = CreateAndSetupWebClient(requestUri);
            Uri targetUri = BuildUri(requestUri, requestQueryParams);

            // Request signing
            RequestUtils.SignWebClientRequest(AppCredentials, usedCredentials, webClient, method, targetUri);

            // Request execution
            string id = CreateOperationId("listDrops");
            var op = new ListDropsOperation(id);
            op.Executor = WebClientExecutor.CreateDefaultExecutor(webClient, op, method, targetUri);
            return op;

        }

        private Uri BuildUri(string requestUri = null, NameValueCollection query = null)
        {
            return new Uri(BuildFullUrl(requestUri, query));
        }

        /// <summary>
        /// Builds a fresh WebClient per request. Only the date header and the optional Content-Type
        /// are set here; proxy and user agent are not applied.
        /// </summary>
        private WebClient CreateAndSetupWebClient(string requestUri, string contentType = null)
        {
            WebClient webClient = new WebClient();
            // Timestamp in milliseconds, which signing needs, so it must be set before the request
            // is signed.
            webClient.Headers["x-talverio-date"] = DateTimeUtils.CurrentTimeInMilliseconds().ToString();
            if (contentType != null)
            {
                webClient.Headers["Content-Type"] = contentType;
            }
            return webClient;
        }
    }
}
