using System;
using System.IO;
using System.Net;

namespace Talverio.Http
{
	/// <summary>
	/// This class provides a generic methods to execute HTTP requests with optional
	/// file or data upload. In contrast to standard .NET approach, it will automatically
	/// assign default Content-Length value if not provided in headers.
	/// 
	/// Current version has some limitations, therefore it SHOULD NOT BE USED
	/// for any other purposes but Talverio connection!
	/// </summary>
	public class HttpRequestExecutor : IDeferredExecutor
	{
		/// <summary>
		/// These sizes are shared by every executor, and the buffers are allocated with them when
		/// each transfer starts.
		/// </summary>
		public static int ReadBufferSize  = 32 * 1024;
		public static int WriteBufferSize = 32 * 1024;
		public static readonly byte[] EmptyByteArray = new byte[0];

		protected enum Type
		{
			Default,
			DataUploader,
			FileUploader
		}

		protected HttpWebRequest request;
		protected IDeferredExecutorDelegate execDelegate;

		protected byte[]     uploadData;
		protected FileStream fileStream;

		protected Type type;
		protected bool aborted;

		HttpRequestExecutor ()
		{
		}

		#region Factory methods

		/// <summary>
		/// Creates the default executor. Default executor doesn't perform
		/// any requests other than standard GET- and HEAD-based request-reply exchange.
		/// </summary>
		/// <param name="request">HTTP request.</param>
		/// <param name="execDelegate">Execution delegate.</param>
		public static HttpRequestExecutor CreateDefaultExecutor (HttpWebRequest request, IDeferredExecutorDelegate execDelegate)
		{
			return new HttpRequestExecutor () {
				request      = request,
				execDelegate = execDelegate,
				type         = Type.Default
			};
		}

		public static HttpRequestExecutor CreateDataUploader (HttpWebRequest request, IDeferredExecutorDelegate execDelegate, byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				throw new ArgumentException ("Data cannot be null or empty");
			}

			return new HttpRequestExecutor () {
				request      = request,
				execDelegate = execDelegate,
				uploadData   = data,
				type         = Type.DataUploader
			};
		}

		public static HttpRequestExecutor CreateFileUploader (HttpWebRequest request, IDeferredExecutorDelegate execDelegate, String pathToFile)
		{
			var executor = new HttpRequestExecutor () {
				request      = request,
				execDelegate = execDelegate,
				fileStream   = new FileStream (pathToFile, FileMode.Open, FileAccess.Read)
			};

			// The check comes after the stream is opened, so the stream is closed before it throws.
			if (executor.fileStream.Length > int.MaxValue) {
				executor.fileStream.Close ();
				throw new WebException ("File too large", WebExceptionStatus.SendFailure);
			}

			executor.type = Type.FileUploader;
			return executor;
		}

		#endregion

		#region IDeferredExecutor implementation

		/// <summary>
		/// Upload and download failures are handled apart. Once the upload has failed, Download is
		/// skipped and the delegate gets exactly one FinishWithError.
		/// </summary>
		public virtual void ExecuteInBackground ()
		{
			try {
				Upload ();
			} catch (Exception e) {
				HandleUploadException (e);
				return;
			}

			try {
				Download ();
			} catch (Exception e) {
				HandleDownloadException (e);
			}			
		}

		public virtual void Cleanup ()
		{
			uploadData = null;
			if (this.fileStream != null) {
				this.fileStream.Close ();
				this.fileStream.Dispose ();
			}
		}

		public virtual void Cancel ()
		{
			aborted = true;
			request.Abort ();
		}

		#endregion

		protected virtual void Upload ()
		{
			// With write buffering off, ContentLength must be set before GetRequestStream is
			// called. Every branch below sets it, and the default executor sends zero.
			request.AllowWriteStreamBuffering = false; // IMPORTANT!

			switch (type) {
			case Type.DataUploader:
				request.ContentLength = uploadData.Length;
				UploadFromMemory ();
				break;
			case Type.FileUploader:
				request.ContentLength = fileStream.Length;
				UploadFromFile ();
				break;
			default:
				request.ContentLength = 0;
				break;
			}
		}

		protected virtual void UploadFromMemory () 
		{
			using (var stream = request.GetRequestStream ()) 
			{
				execDelegate.UploadStarted ((uint)uploadData.Length);

				int bufferSize = WriteBufferSize;
				int offset     = 0;

				int remain;
				int toWrite;

				// The loop runs at least once. It stops after the first write shorter than the
				// buffer. When the data length is an exact multiple of the buffer size, the last
				// pass writes zero bytes and reports progress one more time. For example, 64 KiB
				// with a 32 KiB buffer writes 32K, 32K, then 0.
				do {

					remain  = uploadData.Length - offset;
					toWrite = Math.Min (bufferSize, remain);

					stream.Write (uploadData, offset, toWrite);
					offset += toWrite;

					execDelegate.UploadProgressed ((uint)offset, (uint)uploadData.Length);

				} while (toWrite >= bufferSize);

				execDelegate.UploadFinished ((uint)uploadData.Length);
			}
		}

		protected virtual void UploadFromFile ()
		{
			// The factory rejects files longer than int.MaxValue, so this cast to uint never
			// truncates.
			var totalLength = (uint) (fileStream.Length);

			using (var stream = request.GetRequestStream ()) {
				execDelegate.UploadStarted (totalLength);

				var buf = new byte[WriteBufferSize];
				var offset = 0;

				int read;
				while ((read = fileStream.Read (buf, 0, WriteBufferSize)) > 0) {
					stream.Write (buf, 0, read);
					offset += read;
					execDelegate.UploadProgressed ((uint)offset, totalLength);
				}

				execDelegate.UploadFinished (totalLength);
			}
		}

		protected virtual void Download ()
		{
			using (var response = (HttpWebResponse)request.GetResponse ()) {
				byte[] bytes;

				// A response with no Content-Length header (chunked) reports -1, and its body is
				// read to its end.
				if (response.ContentLength != 0) {
					bytes = ReadResponseContent (response);
				} else {
					bytes = EmptyByteArray;
				}

				execDelegate.FinishSuccessfully (response.Headers, bytes);
			}
		}

		protected virtual byte[] ReadResponseContent (HttpWebResponse response)
		{
			using (var stream = response.GetResponseStream ())
			{
				var totalLength = response.ContentLength;
				// The destination array is sized from Content-Length. A body longer than the
				// header makes BlockCopy throw, and that surfaces through HandleDownloadException.
				if (totalLength > int.MaxValue) {
					throw new WebException ($"Response content length exceeds limit: {int.MaxValue}", WebExceptionStatus.ReceiveFailure);
				}

				// An unknown length is reported as 0 and the body is gathered until the stream ends.
				execDelegate.DownloadStarted ((uint)Math.Max (totalLength, 0));
				if (totalLength < 0) {
					var body = new MemoryStream ();
					stream.CopyTo (body, ReadBufferSize);
					return body.ToArray ();
				}

				var bytes = new Byte [totalLength];

				var offset = 0;

				var buf = new byte[ReadBufferSize];
				int read;
				while ((read = stream.Read (buf, 0, ReadBufferSize)) > 0) {
					System.Buffer.BlockCopy (buf, 0, bytes, offset, read);
					offset += read;
					execDelegate.DownloadProgressed ((uint)offset, (uint)totalLength);
				}

				return bytes;
			}
		}

		protected virtual void HandleUploadException (Exception e)
		{
			// Resources are released here only after Cancel. In any other case the caller owns the
			// call to Cleanup.
			if (aborted)
				this.Cleanup ();

			// Any exception that is not a WebException is wrapped as SendFailure, with the
			// original kept as the inner exception.
			var webException = e as WebException;
			if (webException == null) {
				webException = new WebException ("Failed to send data: " + e.Message, e, WebExceptionStatus.SendFailure, null);
			}

			this.execDelegate.FinishWithError (webException);
		}

		protected virtual void HandleDownloadException (Exception e)
		{
			if (aborted)
				this.Cleanup ();

			var webException = e as WebException;
			if (webException == null) {
				webException = new WebException ("Failed to receive data: " + e.Message, e, WebExceptionStatus.ReceiveFailure, null);
			}

			this.execDelegate.FinishWithError (webException);
		}
	}
}
