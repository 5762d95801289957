/*
 * Declares a cancellable background request executor and the delegate that receives its upload and
 * download progress and its final outcome.
 */
using System.Net;
using Talverio.Internal.Protocol;

namespace Talverio.Http {
  public interface IDeferredExecutor {
    void ExecuteInBackground();
    void Cleanup();
    void Cancel();
  }

  public interface IDeferredExecutorDelegate {
    void UploadStarted(uint total);
    void UploadProgressed(uint transferred, uint total);
    void UploadFinished(uint total);

    void DownloadStarted(uint total);
    void DownloadProgressed(uint transferred, uint total);

    /// <summary>
    /// Both finish callbacks return bool, and every transfer size above is a uint count.
    /// </summary>
    bool FinishWithError(WebException e);
    bool FinishSuccessfully(WebHeaderCollection responseHeaders, byte[] downloadData);
  }
}
