using System;
using System.Globalization;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Talverio.Api.Utils;
using Talverio.Http;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talverio.Api
{
    /// <summary>
    /// Builds signed HttpWebRequest operations. Each public method resolves credentials, builds the
    /// URL, adds headers, signs the request, then wraps it in an operation with an executor.
    /// Headers must be set before signing so that the signature sees them.
    /// </summary>
    public class DefaultTalverioService : ITalverioService
    {
        private static readonly string UserAgentTemplate = "TalverioService.csharp/1.0 {0}";

        private const string ProductionEndpoint = "https://api.dropservice.example/";
        private const string SandboxEndpoint = "http://sandbox.dropservice.example:8069/";

        /// <summary>
        /// Timeouts are in milliseconds, so 15000 is 15 seconds and 300000 is 5 minutes.
        /// </summary>
        private static readonly uint DefaultConnectionTimeout = 15000;  // 15sec
        private static readonly uint DefaultDataTransferTimeout = 300000;   // 5min

        /// <summary>
        /// Shared by all instances and incremented atomically, so ids from concurrent calls never
        /// repeat.
        /// </summary>
        public static long OpCounter = 0;

        public uint ConnectionTimeout { get; set; }

        public uint DataTransferTimeout { get; set; }

        public IWebProxy Proxy { get; set; }

        public UserCredentials DefaultUserCredentials { get; set; }

        public AppCredentials AppCredentials { get; set; }

        public string UserAgent { get; protected set; }

        public string Endpoint { get; set; }

        /// <summary>
        /// Defaults to the sandbox endpoint when none is given. The user agent must be 1 to 64
        /// characters; at exactly 64 it is rejected despite the message.
        /// </summary>
        public DefaultTalverioService(string userAgent, AppCredentials credentials, string endpoint = SandboxEndpoint)
        {
            // Preconditions
            if (credentials == null)
            {
                // The text passed here becomes the parameter name of the exception, not its
                // message.
                throw new ArgumentNullException("ApiCredentials cannot be null");
            }
            if (!credentials.isValid())
            {
                throw new ArgumentException("Public/Private key cannot be null or empty");
            }
            if (string.IsNullOrEmpty(userAgent))
            {
                throw new ArgumentException("Version cannot be null or empty");
            }
            if (userAgent.Length > 64)
            {
                throw new ArgumentException("UserAgent string must be shorter than 64 characters");
            }
            if (string.IsNullOrEmpty(endpoint))
            {
                throw new ArgumentException("Endpoint cannot be null or empty");
            }

            Endpoint = endpoint;

            AppCredentials = credentials;
            
            /**
             * Takes user agent string as parameter and appends it to 'TalverioService' string eg.
             * TalverioService.csharp/1.0 {OS platform - appname - version}
             */
            UserAgent = userAgent;

            // Connection timeout applies per operation through SetupTimeouts. DataTransferTimeout
            // becomes each request's read and write timeout.
            ConnectionTimeout = DefaultConnectionTimeout;
            DataTransferTimeout = DefaultDataTransferTimeout;
        }

        /// <summary>
        /// Retrieves user account information
        /// </summary>
        /// <returns>
        /// Operation returns Account object.
        /// </returns>
        public virtual AccountDetailsOperation AccountDetails(UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            string requestUri = "/account.json";

            var webRequest = CreateAndSetupWebRequest(method, requestUri);

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("accountDetails");
            var op = new AccountDetailsOperation(id);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDefaultExecutor(webRequest, op);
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
        public virtual CreateDropOperation ShortenLink(string url, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/links.json";

            string contentType = "text/plain";

            var webRequest = CreateAndSetupWebRequest(method, requestUri);
            // The content type is set before SignRequest, so it is in place when the request is
            // signed.
            webRequest.ContentType = contentType;

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("shortenLink");
            var op = new CreateDropOperation(id, url);
            SetupTimeouts(op);
            // The URL itself is the request body, sent as text/plain bytes.
            op.Executor = HttpRequestExecutor.CreateDataUploader(webRequest, op, TextUtils.ToBytes(url));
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
        public virtual CreateDropOperation CreateNote(string text, DropNoteType type, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/notes.json";

            // The content type follows the enum name in lower case; for example, a member named
            // Markdown gives "text/markdown".
            string contentType = "text/" + type.ToString().ToLower();

            var webRequest = CreateAndSetupWebRequest(method, requestUri);
            webRequest.ContentType = contentType;

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("createNote");
            var op = new CreateDropOperation(id, text);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDataUploader(webRequest, op, TextUtils.ToBytes(text));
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
        public virtual CreateDropOperation UploadFileFromDisk(string pathToFile, UserCredentials credentials = null)
        {
            // Arguments validation
            if (!FileUtils.FileExists(pathToFile))
            {
                throw new FileNotFoundException("File not found: " + pathToFile);
            }
            string filename = FileUtils.Filename(pathToFile);
            string contentType = FileUtils.MimeType(filename);
            long fileCreationDate = FileUtils.CreationTimeInMilliseconds(pathToFile);

            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/files.json";

            var webRequest = CreateAndSetupWebRequest(method, requestUri);
            // Creation time and file name travel as headers. The name is Base64-encoded so that
            // non-ASCII characters survive in an HTTP header.
            webRequest.Headers["x-talverio-filecreatedat"] = fileCreationDate.ToString();
            webRequest.Headers["x-talverio-filename"] = TextUtils.Base64Encode(filename);
            webRequest.ContentType = contentType;

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId( "uploadFileFromDisk");
            var op = new CreateDropOperation(id, filename);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateFileUploader(webRequest, op, pathToFile);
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
        public virtual CreateDropOperation UploadFileFromMemory(string filename, byte[] data, string mimeType, long creationDate, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "POST";
            string requestUri = "/files.json";

            var webRequest = CreateAndSetupWebRequest(method, requestUri);
            // The creation date is formatted with the current culture, unlike the
            // invariant-culture x-talverio-date header.
            webRequest.Headers["x-talverio-filecreatedat"] = creationDate.ToString();
            webRequest.Headers["x-talverio-filename"] = TextUtils.Base64Encode(filename);
            webRequest.ContentType = mimeType;

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("uploadFileFromMemory");
            var op = new CreateDropOperation(id, filename);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDataUploader(webRequest, op, data);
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
        public virtual ReadDropOperation ReadDrop(string dropCode, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            // dropCode is inserted as given, without escaping; for example, code "abc" gives
            // "/drops/abc.json".
            string requestUri = string.Format(CultureInfo.InvariantCulture, "/drops/{0}{1}", dropCode, ".json");

            var webRequest = CreateAndSetupWebRequest(method, requestUri);

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("readDrop");
            var op = new ReadDropOperation(id);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDefaultExecutor(webRequest, op);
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
        public virtual ListDropsOperation ListDropsSince(DateTime date, UserCredentials credentials = null)
        {
            // Converts to milliseconds and delegates to the long overload.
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
        public virtual ListDropsOperation ListDropsSince(long date, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            string requestUri = "/drops.json";

            var requestQueryParams = new NameValueCollection();
            // Formatted with invariant culture so that the number has no culture-specific
            // characters.
            requestQueryParams.Add("since", date.ToString(CultureInfo.InvariantCulture));

            var webRequest = CreateAndSetupWebRequest(method, requestUri, requestQueryParams);

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("listDropsSince");
            var op = new ListDropsOperation(id);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDefaultExecutor(webRequest, op);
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
        public virtual ListDropsOperation ListDrops(ListFilter filter = null, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "GET";
            string requestUri = "/drops.json";

            // A null filter sends no query string at all.
            NameValueCollection requestQueryParams = null;
            if (filter != null)
            {
                requestQueryParams = QueryParamsSerializer.SerializeListFilter(filter);
            }

            var webRequest = CreateAndSetupWebRequest(method, requestUri, requestQueryParams);

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("listDrops");
            var op = new ListDropsOperation(id);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDefaultExecutor(webRequest, op);
            return op;

        }

        /// <summary>
        /// Delete a drop 
        /// </summary>
        /// <param name="dropCode">
        /// Code of a drop to be deleted.
        /// </param>
        /// <returns>
        /// Operation does not return results.
        /// </returns>
        public virtual DeleteDropOperation DeleteDrop(string dropCode, UserCredentials credentials = null)
        {
            // Arguments validation
            var usedCredentials = CredentialsForRequest(credentials);

            // Request building
            string method = "DELETE";
            // This path has no ".json" suffix, unlike the other drop routes.
            string requestUri = "/drops/" + dropCode;

            var webRequest = CreateAndSetupWebRequest(method, requestUri);

            // Request signing
            RequestUtils.SignRequest(AppCredentials, usedCredentials, webRequest);

            // Request execution
            string id = CreateOperationId("deleteDrop");
            var op = new DeleteDropOperation(id);
            SetupTimeouts(op);
            op.Executor = HttpRequestExecutor.CreateDefaultExecutor(webRequest, op);
            return op;
        }

        /// <summary>
        /// Say goodbye.
        /// </summary>
        public void Cleanup()
        {
            // Closes pooled connections in the "talverio" group for the endpoint's service point.
            // Requests must keep using that ConnectionGroupName for this call to reach them.
            ServicePoint sp = ServicePointManager.FindServicePoint(new Uri(BuildFullUrl()));
            if (sp != null)
            {
                sp.CloseConnectionGroup("talverio");
            }
        }

        protected string BuildFullUrl(string requestUri = null, NameValueCollection query = null)
        {
            StringBuilder sb = new StringBuilder(Endpoint);
            if (Endpoint.EndsWith("/"))
            {
                // Do nothing
            }
            else
            {
                sb.Append("/");
            }

            if (!String.IsNullOrEmpty(requestUri))
            {
                if (requestUri.StartsWith("/"))
                {
                    // Chomp first "/" char because base URL already ends with it...
                    requestUri = requestUri.Remove(0, 1);

                }
                sb.Append(requestUri);
            }

            if (query != null && query.Count > 0)
            {
                sb.Append('?').Append(RequestUtils.ToQueryString(query));
            }             

            return sb.ToString();
        }

        protected HttpWebRequest CreateAndSetupWebRequest(string method, string requestUri, NameValueCollection query = null)
        {
            string fullUrl = BuildFullUrl(requestUri, query);
            
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(fullUrl);
            webRequest.ProtocolVersion = HttpVersion.Version11;

            webRequest.Method = method;
            webRequest.UserAgent = String.Format(UserAgentTemplate, UserAgent);
            // Request timestamp in milliseconds, with invariant formatting. It is set before
            // signing, so the signature covers it.
            webRequest.Headers["x-talverio-date"] = DateTimeUtils.CurrentTimeInMilliseconds().ToString(CultureInfo.InvariantCulture);

            webRequest.KeepAlive = true;
            webRequest.ConnectionGroupName = "talverio";
            // Redirects are not followed, so a 3xx response reaches the executor as is.
            webRequest.AllowAutoRedirect = false;

            // Doing it here because Mono does not track connections
            webRequest.ServicePoint.Expect100Continue = true;

            // We're doing timeouts on our own...
            webRequest.Timeout = -1;
            // A stalled read or write of the body fails after DataTransferTimeout; zero waits forever.
            webRequest.ReadWriteTimeout = DataTransferTimeout > 0 ? (int)DataTransferTimeout : -1;

            if (Proxy != null)
            {
                webRequest.Proxy = Proxy;
            }

            return webRequest;
        }

        protected void SetupTimeouts<R>(AbstractServerOperation<R> op)
        {
            // A ConnectionTimeout of zero adds no timeout at all.
            if (ConnectionTimeout > 0)
            {
                op.AddConnectionTimeout(ConnectionTimeout);
            }
        }

        /// <summary>
        /// Credentials passed to the call win over DefaultUserCredentials. When neither is set,
        /// this throws before any request is built.
        /// </summary>
        protected UserCredentials CredentialsForRequest(UserCredentials suppliedCredentials)
        {
            if (suppliedCredentials != null)
            {
                return suppliedCredentials;
            }

            if (DefaultUserCredentials != null)
            {
                return DefaultUserCredentials;
            }

            throw new ArgumentNullException("Request requires UserCredentials");
        }

        protected string CreateOperationId( string operation)
        {
            // Pre-increment means the first id is "name:1".
            return operation + ":" + System.Threading.Interlocked.Increment(ref OpCounter);
        }
        
    }
}
