/*
 * Tracks one server request from start to finish and turns its response into a typed result.
 * Execute queues a thread-pool callback that starts the optional connection timer and the overall
 * watch, then hands control to Executor.ExecuteInBackground. Progress arrives through the public
 * Upload and Download callbacks, and the request ends through FinishSuccessfully, FinishWithError
 * or a cancel, whether explicit or from the timer. Each finishing path takes lock(this), returns
 * false if IsFinished is already set, raises OperationFinish and wakes threads blocked in Await.
 * Subclasses supply ParseResponse to turn the body bytes into R.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net;
using Talverio.Http;

namespace Talverio.Api
{
	public delegate void DownloadProgressHandler (object sender, ProgressEventArgs e);
	public delegate void DownloadStartHandler (object sender, ProgressEventArgs e);

	public abstract class AbstractServerOperation<R> : IDeferredExecutorDelegate
	{
		public string Id { get; protected set; }
		public IDeferredExecutor Executor { get; set; }
		public bool IsStarted { get; protected set; }
		public bool IsConnected { get; protected set; }
		public bool IsCancelled { get; protected set; }
		public HttpStatusCode StatusCode { get; protected set; }
		public R Result { get; protected set; }
		public Exception Error { get; protected set; }
		public string ErrorCode { get; protected set; }
		public string ErrorDetails { get; protected set; }
		public WebExceptionStatus ErrorStatus {
            get {
			    if (Error != null && Error is WebException) {
				    return ((WebException)Error).Status;
			    }
			    return WebExceptionStatus.UnknownError;
            }
        }
		public Stopwatch Watch { get; protected set; }
		public Stopwatch UploadWatch { get; protected set; }
		public Stopwatch DownloadWatch { get; protected set; }
		public bool IsFinished { get; protected set; }
		public bool IsSuccessful { get; protected set; }
		/// <summary>
		/// StatusCode stays 0 when no HTTP response arrived or parsing failed, so those count as
		/// not executed, but an HTTP error reply still counts: a 404 gives true, a refused
		/// connection gives false.
		/// </summary>
		public bool WasExecuted {
            get { return IsStarted && IsFinished && !IsCancelled && StatusCode > 0; }
        }
		
		public event UploadStartHandler UploadStart;

		public event UploadProgressHandler UploadProgress;

		public event UploadFinishHandler UploadFinish;

		public event DownloadStartHandler DownloadStart;

		public event DownloadProgressHandler DownloadProgress;
		
		protected event OperationFinishHandler InternalOperationFinish;
        
        /// <summary>
        /// The check and the add share the lock with every finishing path, so each handler either
        /// runs at once on the subscribing thread, when the operation has already finished, or
        /// later from OnOperationFinished, and is never missed.
        /// </summary>
        public event OperationFinishHandler OperationFinish {
            add {
                lock (this) {
                    if (IsFinished) {
                        value(this, EventArgs.Empty);
                    } else {
                        InternalOperationFinish += value;
                    }
                }
            }
            remove { InternalOperationFinish -= value; }            
        }
        
        /// <summary>
        /// Single-shot timer built by AddConnectionTimeout, started by the Execute callback, and
        /// stopped and closed by each finishing path; null means no connect timeout.
        /// </summary>
        protected System.Timers.Timer connectionTimer;
		/// <summary>
		/// Number of threads blocked in Await, changed only under lock(this); finishing paths pulse
		/// the monitor only when it is above zero.
		/// </summary>
		protected ushort waiters;
		
		public AbstractServerOperation (String id)
		{
			this.Id = id;
			this.waiters = 0;
			this.IsStarted = false;
			this.IsCancelled = false;
			this.IsSuccessful = false;
			this.IsConnected = false;
			this.IsFinished = false;
		}
		
		/// <summary>
		/// Being connected stops a pending connection timeout from cancelling the request;
		/// UploadWatch feeds the upload transfer-rate helper.
		/// </summary>
		public void UploadStarted (uint total)
		{
			this.IsConnected = true;
			this.UploadWatch = new Stopwatch ();
			this.UploadWatch.Start ();
			this.OnUploadStarted (total);
		}

		public void UploadProgressed (uint transferred, uint total)
		{
			this.OnUploadProgress (transferred, total);
		}

		/// <summary>
		/// UploadWatch is created in UploadStarted, so that call must come first.
		/// </summary>
		public void UploadFinished (uint total)
		{
			this.UploadWatch.Stop ();
			this.OnUploadFinished (total);
		}

		public void DownloadStarted (uint total)
		{
			this.IsConnected = true;
			this.DownloadWatch = new Stopwatch ();
			this.DownloadWatch.Start ();
			this.OnDownloadStarted (total);
		}

		public void DownloadProgressed (uint transferred, uint total)
		{
			this.OnDownloadProgress (transferred, total);
		}

        /// <summary>
        /// Throws if Execute never ran and returns false if the operation already ended, for
        /// instance through a cancel; otherwise it records the failure and returns true.
        /// Executor.Cleanup runs before any state changes.
        /// </summary>
        public virtual bool FinishWithError (WebException e)
		{
            lock (this) {
				if (!IsStarted) {
					throw new InvalidOperationException ("Execute() was not called");
				}
			
				if (IsFinished) {
					return false;
				}
			
				Executor.Cleanup ();
				if (UploadWatch != null) {
					UploadWatch.Stop ();
				}
				if (DownloadWatch != null) {
					DownloadWatch.Stop ();
				}
				if (connectionTimer != null) {
					connectionTimer.Stop ();
					connectionTimer.Close ();
				}

				IsFinished = true;
				IsConnected = false;
				IsSuccessful = false;
				IsCancelled = false;

				Error = e;
				// With an HTTP response, the server's status and both error headers are kept, so a
				// 401 reply leaves StatusCode 401; without one, as on a refused connection,
				// StatusCode is 0 and ErrorDetails holds the exception message.
				if (e.Response != null) {
					HttpWebResponse response = (HttpWebResponse)e.Response;
					StatusCode = response.StatusCode;
					ErrorCode = response.Headers ["x-talverio-errorcode"];
					ErrorDetails = response.Headers ["x-talverio-errordetails"];
				} else {
					StatusCode = 0;
					ErrorCode = null;
					ErrorDetails = e.Message;
				}

				if (Watch != null) {
					Watch.Stop ();
				}

				// Handlers run inside the lock and before waiting threads wake, so they have
				// finished by the time a woken Await returns.
				OnOperationFinished ();
			
				if (waiters > 0) {
					Monitor.PulseAll (this);
				}
				return true;
			}
		}

        /// <summary>
        /// A parse failure still finishes the operation, but as unsuccessful: Error holds the parse
        /// exception, StatusCode is 0 and Result keeps its previous value. StatusCode becomes OK
        /// only after ParseResponse returns.
        /// </summary>
        public virtual bool FinishSuccessfully (WebHeaderCollection headers, byte[] data)
		{
			lock (this) {
				if (!IsStarted) {
					throw new InvalidOperationException ("Execute() was not called");
				}

				if (IsFinished) {
					return false;
				}
			
				Executor.Cleanup ();

				IsFinished = true;
				IsConnected = false;
				IsCancelled = false;
			
				if (DownloadWatch != null) {
					DownloadWatch.Stop ();
				}

				if (connectionTimer != null) {
					connectionTimer.Stop ();
					connectionTimer.Close ();
				}

				try {
					Result = ParseResponse (headers, data);					
					IsSuccessful = true;
					StatusCode = HttpStatusCode.OK;
				} catch (Exception e) {
					IsSuccessful = false;
					Error = e;
					StatusCode = 0;
					ErrorCode = null;
					ErrorDetails = "Exception caught parsing response content: " + e.Message;
				}
			
				if (Watch != null) {
					Watch.Stop ();
				}

				OnOperationFinished ();
			
				if (waiters > 0) {
					Monitor.PulseAll (this);
				}
				return true;
			}
		}

		/// <summary>
		/// Returns true or throws. The request runs later on a thread-pool thread, so this returns
		/// before anything is sent, and Executor and any connection timeout must be set beforehand.
		/// </summary>
		public bool Execute ()
		{
			if (Executor == null) {
				throw new InvalidOperationException ("Executor not set");
			}
			if (IsStarted) {
				throw new InvalidOperationException ("Execute() can only be called once");
			}

			IsStarted = true;

			Watch = new Stopwatch ();

			WaitCallback callback = delegate(object state) {
				// A cancel that lands between queuing and running has already finished the
				// operation, so the request is never sent. The check and the timer start share the
				// lock with CancelWithCause, so a later cancel aborts the request instead.
				lock (this) {
					if (IsFinished) {
						return;
					}
					if (connectionTimer != null) {
						connectionTimer.Start ();
					}
					Watch.Start ();
				}
				Executor.ExecuteInBackground ();
			};
			ThreadPool.QueueUserWorkItem (callback);
			return true;
		}

		public bool Cancel ()
		{
			return this.CancelWithCause ("Operation cancelled.");
		}
		
		/// <summary>
		/// Must be called before Execute. Zero removes the timer; any other value fires once after
		/// that many milliseconds and cancels only if the operation is neither connected nor
		/// finished. For example, 5000 cancels a request that has not started a transfer within 5 s
		/// of the callback running.
		/// </summary>
		public void AddConnectionTimeout(uint milliseconds) {
            if (IsStarted) {
                throw new InvalidOperationException("Timeout must be set prior to executing the request");
            }
            if(milliseconds == 0) {
                this.connectionTimer = null;
                return;
            }
            connectionTimer = new System.Timers.Timer();
            connectionTimer.AutoReset = false;
            connectionTimer.Interval = milliseconds;
            connectionTimer.Elapsed += delegate(object source, System.Timers.ElapsedEventArgs e) {
                if (!IsConnected && !IsFinished) {
                    this.CancelWithCause("Request timed out while attempting to connect to server.");
                }
            };
        }

		/// <summary>
		/// The loop rechecks IsFinished after every wake, so this returns only once a finishing
		/// path has run, or at once if one already has.
		/// </summary>
		public void Await ()
		{
			lock (this) {
				while (!IsFinished) {
					waiters++;
					try {
						Monitor.Wait (this);
					} finally {
						waiters--;
					}
				}
			}
		}

		/// <summary>
		/// Waits at most once for the given milliseconds and can return while the operation is
		/// still running, so callers must check IsFinished afterwards.
		/// </summary>
		public void Await (uint milliseconds)
		{
			lock (this) {
				if (IsFinished) {
					return;
				}
				waiters++;
				try {
					Monitor.Wait (this, (int)milliseconds);
				} finally {
					waiters--;
				}
			}
		}

		protected abstract R ParseResponse (WebHeaderCollection headers, byte[] data);

		/// <summary>
		/// Returns false if the operation already finished. Otherwise it tells Executor to cancel,
		/// clears Result, sets IsCancelled and puts the cause in ErrorDetails, leaving Error and
		/// StatusCode as they were.
		/// </summary>
		protected bool CancelWithCause (string cause = "Operation cancelled.")
		{
			lock (this) {
				if (IsFinished) {
					return false;
				}

				if (connectionTimer != null) {
					connectionTimer.Stop ();
					connectionTimer.Close ();
				}

				Executor.Cancel ();

				Result = default(R);
				
				IsFinished = true;
				IsSuccessful = false;
				IsConnected = false;
				IsCancelled = true;
				ErrorCode = null;
				ErrorDetails = cause;
				
				if (Watch != null) {
					Watch.Stop ();
				}

				OnOperationFinished();
				
				if (waiters > 0) {
					Monitor.PulseAll (this);
				}
				return true;
			}
		}

		protected void OnOperationFinished ()
		{
			if (this.InternalOperationFinish != null) {
				this.InternalOperationFinish (this, EventArgs.Empty);
			}
		}

		protected void OnUploadProgress (uint transferred, uint total)
		{
			if (this.UploadProgress != null) {
				this.UploadProgress (this, new ProgressEventArgs (transferred, total));
			}
		}

		protected void OnUploadFinished (uint total)
		{
			if (this.UploadFinish != null) {
				this.UploadFinish (this, new ProgressEventArgs (total, total));
			}
		}

		protected void OnDownloadProgress (uint transferred, uint total)
		{
			if (this.DownloadProgress != null) {
				this.DownloadProgress (this, new ProgressEventArgs (transferred, total));
			}
		}

		protected void OnUploadStarted (uint total)
		{
			if (this.UploadStart != null) {
				this.UploadStart (this, new ProgressEventArgs (0, total));
			}
		}

		protected void OnDownloadStarted (uint total)
		{
			if (this.DownloadStart != null) {
				this.DownloadStart (this, new ProgressEventArgs (0, total));
			}
		}
	}
}
