  /*
   * Defines the public contract of the Talverio client. A service interface holds connection
   * settings and credentials, and each of its request methods returns an operation object for
   * account details, creating, reading, listing or deleting drops. Delegate types for progress and
   * completion events are declared alongside.
   */
  using System;
using System.Net;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using Talverio.Http;
  using Talverio.Internal.Protocol;

namespace Talverio.Api {
  public enum ServerEnvironment {
    Development,
    Production
  }

  /// <summary>
  /// Interface for all talverio service methods
  /// </summary>
  public interface ITalverioService {
    uint ConnectionTimeout { get; set; }
    uint DataTransferTimeout { get; set; }
    string Endpoint { get; set; }
    IWebProxy Proxy { get; set; }
    UserCredentials DefaultUserCredentials { get; set; }
    AppCredentials AppCredentials { get; set; }

    /// <summary>
    /// Every request method takes an optional credentials argument that defaults to null, so
    /// callers may leave it out.
    /// </summary>
    AccountDetailsOperation AccountDetails(UserCredentials credentials = null);
    CreateDropOperation ShortenLink(string url, UserCredentials credentials = null);
    CreateDropOperation CreateNote(string text, DropNoteType type, UserCredentials credentials = null);
    CreateDropOperation UploadFileFromDisk(string pathToFile, UserCredentials credentials = null);
    CreateDropOperation UploadFileFromMemory(string filename, byte[] data, string mimeType, long creationDate, UserCredentials credentials = null);
    ReadDropOperation ReadDrop(string dropCode, UserCredentials credentials = null);
    ListDropsOperation ListDrops(ListFilter filter = null, UserCredentials credentials = null);
    /// <summary>
    /// Two overloads accept the cut-off point either as a DateTime or as a long value.
    /// </summary>
    ListDropsOperation ListDropsSince(DateTime date, UserCredentials credentials = null);
    ListDropsOperation ListDropsSince(long date, UserCredentials credentials = null);
    DeleteDropOperation DeleteDrop(string dropCode, UserCredentials credentials = null);

    void Cleanup();
  }

  #region Events
  /// <summary>
  /// The three upload delegates share one signature and receive ProgressEventArgs, while the finish
  /// handler below takes plain EventArgs.
  /// </summary>
  public delegate void UploadStartHandler(object sender, ProgressEventArgs e);
  public delegate void UploadProgressHandler(object sender, ProgressEventArgs e);
  public delegate void UploadFinishHandler(object sender, ProgressEventArgs e);

  public delegate void OperationFinishHandler(object sender, EventArgs e);
  #endregion
}
