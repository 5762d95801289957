/*
 * Static helpers shared by the operations and the request code, with no state of their own. Some
 * drive an AbstractServerOperation, running it and waiting or attaching a finish handler, and read
 * its watches to build display text. Others work on HttpWebRequest and WebClient directly,
 * building the request line that gets signed and handling the body streams.
 */
using System;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;

namespace Talverio.Api
{
	public class RequestUtils
    {
	    /// <summary>
	    /// A timeout of 0 waits until the operation finishes; any other value waits at most that
	    /// many milliseconds, so callers should check IsFinished afterwards.
	    /// </summary>
	    public static void ExecuteSynchronously<R>(AbstractServerOperation<R> operation, uint timeout = 0) {
		    bool started = operation.Execute();
		    if (!started)
			    return;

		    if (timeout == 0)
		    	operation.Await();
		    else
		    	operation.Await(timeout);
	    }

	    /// <summary>
	    /// The handler is attached before Execute so a fast finish on the pool thread cannot be
	    /// missed.
	    /// </summary>
	    public static void ExecuteAsynchronously<R>(AbstractServerOperation<R> operation, OperationFinishHandler handler) {
		    operation.OperationFinish += handler;
		    operation.Execute();
	    }
	
	    public static string UploadTransferRateAsString<R>(AbstractServerOperation<R> op, ProgressEventArgs e)
	    {
		    return TransferRateAsString(op.UploadWatch, e);
	    }

	    public static string DownloadTransferRateAsString<R>(AbstractServerOperation<R> op, ProgressEventArgs e)
	    {
		    return TransferRateAsString(op.DownloadWatch, e);
	    }
	
	    /// <summary>
	    /// The watch is null until the transfer starts, and no rate shows before a millisecond has
	    /// passed. Example: 51200 bytes in 500 ms gives 102400 B/s, which prints as "100.0KB/s".
	    /// </summary>
	    public static string TransferRateAsString(Stopwatch watch, ProgressEventArgs e)
	    {
		    if (watch == null || watch.ElapsedMilliseconds == 0)
			    return "n/a";

		    double rate = (((float)e.Transferred * 1000.0f) / watch.ElapsedMilliseconds);
		    // Below 1024 B/s the rate prints in bytes, below 1048576 B/s in KB/s, and in MB/s
		    // above that, so 3145728 B/s prints as "3.0MB/s".
		    if (rate < 1024.0)
			    return rate.ToString("f1") + "B/s";
		
		    if (rate < (1024.0 * 1024.0)) {
			    double kbPerSec = rate / 1024.0;
				return kbPerSec.ToString ("f1") + "KB/s";
            }
		
            return (rate / (1024.0 * 1024.0)).ToString("f1") + "MB/s";
        }

        public static string ProgressAsString(ProgressEventArgs e)
        {
            return ProgressAsString(e.Transferred, e.Total);
        }

        /// <summary>
        /// Rounds to a whole percent, so 2 of 3 prints "67%".
        /// </summary>
        public static string ProgressAsString(uint transferred, uint total)
        {
            return Progress(transferred, total).ToString ("f0") + "%";
        }

        public static double Progress(ProgressEventArgs e)
        {
            return Progress(e.Transferred, e.Total);
        }

        /// <summary>
        /// Percentage of total: 256 of 1024 gives 25. A total of 0 yields NaN or infinity, because
        /// double division does not throw.
        /// </summary>
        public static double Progress(uint transferred, uint total)
        {
            return ((double)transferred / (double)total) * 100.0;
        }

	    /// <summary>
	    /// Builds "&lt;prefix&gt; on &lt;date&gt; at &lt;time&gt;" from the current culture's short
	    /// date and long time, with every ':' and '/' turned into '.'. A null extension leaves off
	    /// the dot, and a null prefix becomes "Drop".
	    /// </summary>
	    public static string NameForDropWithDate(string extension, DateTime date, string defaultPrefix = null)
	    {
		    string prefix = (defaultPrefix == null) ? "Drop" : defaultPrefix;

		    var b = new StringBuilder();
		    b.Append(prefix)
		     .Append(" on ").Append(date.ToShortDateString ().Replace(':', '.').Replace('/', '.'))
		     .Append(" at ").Append(date.ToLongTimeString ().Replace(':', '.').Replace('/', '.'));
		    if (extension != null)
		    	b.Append('.').Append(extension);
		    return b.ToString();
	    }

	    /// <summary>
	    /// Encodes each key and its value with TextUtils.UrlEncode and joins the pairs with
	    /// '&amp;': q="a b" and n="1" give "q=a%20b&amp;n=1". An empty collection gives an empty
	    /// string. The indexer joins a key's several values with commas, which are then encoded
	    /// too.
	    /// </summary>
	    public static string ToQueryString (NameValueCollection nvc)
	    {
		    Converter<string, string> formatPair = delegate(string key) {
				return String.Format("{0}={1}", TextUtils.UrlEncode(key), TextUtils.UrlEncode(nvc[key]));
			};
		    return String.Join("&", Array.ConvertAll(nvc.AllKeys, formatPair));
	    }
	
	    /// <summary>
	    /// Throws unless the operation has finished. Returns true only when Error is a
	    /// WebException, whether from FinishWithError or thrown by ParseResponse; a cancel leaves
	    /// Error null.
	    /// </summary>
	    public static bool IsWebRequestError<R>(AbstractServerOperation<R> op)
	    {
		    if (!op.IsFinished)
			    throw new InvalidOperationException("Server operation must be in a finished state");
		    return op.Error != null && op.Error is WebException;
	    }
	
	    /// <summary>
	    /// Writes the whole array and disposes the stream, which HttpWebRequest needs before
	    /// GetResponse; ContentLength is not set here.
	    /// </summary>
	    public static void WriteToRequestBody(HttpWebRequest request, byte[] rawData)
	    {
		    using (Stream dataStream = request.GetRequestStream())
			    dataStream.Write(rawData, 0, rawData.Length);
	    }
	
	    /// <summary>
	    /// Passes the request line "METHOD path HTTP/version" (for example "POST /x HTTP/1.1"), the
	    /// x-talverio-date header and the content type, which may be null, to
	    /// AuthUtils.CreateAuthorizationHeader, and stores the result as Authorization. The date
	    /// header must be set first, and AbsolutePath leaves the query string out of the request
	    /// line.
	    /// </summary>
	    public static void SignRequest(AppCredentials appCredentials, UserCredentials userCredentials, HttpWebRequest request)
	    {
		    string requestLine = new StringBuilder ()
				.Append (request.Method).Append (' ')
				.Append (request.RequestUri.AbsolutePath).Append (' ')
				.Append ("HTTP/").Append (request.ProtocolVersion).ToString ();
		    string date = request.Headers ["x-talverio-date"];
		    if (String.IsNullOrEmpty (date)) {
			    throw new ArgumentException ("Date header cannot be null; must be milliseconds since Unix epoch");
            }
		    string type = request.ContentType;

		    string signature = AuthUtils.CreateAuthorizationHeader(appCredentials, userCredentials, requestLine, date, type);
		    request.Headers ["Authorization"] = signature;
	    }

	    /// <summary>
	    /// Same as SignRequest for a WebClient, except that the method and URI are passed in and
	    /// the protocol is always written as HTTP/1.1.
	    /// </summary>
	    public static void SignWebClientRequest(AppCredentials appCredentials, UserCredentials userCredentials, WebClient client, string method, Uri requestUri)
	    {
		    string requestLine = new StringBuilder ()
				.Append (method).Append (' ')
				.Append (requestUri.AbsolutePath).Append (' ')
				.Append ("HTTP/1.1").ToString ();
		    string date = client.Headers ["x-talverio-date"];
		    if (String.IsNullOrEmpty (date))
			    throw new ArgumentException ("Date header cannot be null; must be milliseconds since Unix epoch");
		    string type = client.Headers [HttpRequestHeader.ContentType];

		    string signature = AuthUtils.CreateAuthorizationHeader(appCredentials, userCredentials, requestLine, date, type);
		    client.Headers ["Authorization"] = signature;
	    }

	    /// <summary>
	    /// GetResponse throws WebException for error status codes and failed connections instead of
	    /// returning a response.
	    /// </summary>
	    public static HttpWebResponse Execute(HttpWebRequest request)
	    {
		    return (HttpWebResponse)request.GetResponse ();
	    }

	    public static string ReadBodyAsUtf8String(HttpWebResponse response)
	    {
		    // Decoded as UTF-8 whatever charset the response declares.
		    // Closing the body also closes the WebResponse.
		    using (Stream body = response.GetResponseStream())
		    using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
			    return reader.ReadToEnd();
	    }
	}
}
