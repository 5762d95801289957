using System;
using System.Windows.Media.Imaging;
using System.IO;

using Talverio.Api;
using Talverio.App.Util;
using Talverio.App.Properties;

namespace Talverio.App.Ui
{
	/// <summary>
	/// These four events always pass the controller as sender and EventArgs.Empty.
	/// </summary>
	public delegate void UploadGatewayBusyHandler(object sender, EventArgs e);
	public delegate void UploadGatewayClearHandler(object sender, EventArgs e);
	public delegate void UploadTooLargeHandler(object sender, EventArgs e);
	public delegate void UploadEmptyFileHandler(object sender, EventArgs e);
	
	/// <summary>
	/// Allows only one drop operation at a time: IsBusy is checked outside and again inside a lock
	/// on this instance, and is set before any work starts.
	/// </summary>
	public class DropCreationController
	{
		#region delegates
		
		private delegate CreateDropOperation UploadDelegate();
		
		#endregion

		#region variables
		
		// Thread safe singleton pattern using double check locking
		private static readonly object mutex = new object();
		/// <summary>
		/// Volatile so the unlocked first check in Default never sees a partly constructed
		/// instance.
		/// </summary>
		private static volatile DropCreationController instance;
		
		//Upload gateway asks for progress from current upload
		private CreateDropOperation currentUpload = null;
		
		#endregion

		#region constructor
		
		public DropCreationController()
		{
			TalverioService = Windroplr.DefaultService;
		}
		
		#endregion
		
		#region properties
		
		public bool IsBusy { get; private set; }
		
		public ITalverioService TalverioService { get; set; }
		
		#endregion

		#region events
		
		public event UploadStartHandler UploadStart;
		public event UploadProgressHandler UploadProgress;
		public event UploadFinishHandler UploadFinish;
		public event OperationFinishHandler OperationFinish;
		
		public event ZipFailedHandler ZipFailed;
		
		public event UploadGatewayBusyHandler Busy;
		public event UploadGatewayClearHandler Clear;
		public event UploadTooLargeHandler UploadTooLarge;
		public event UploadEmptyFileHandler UploadEmptyFile;
		
		#endregion
		
		#region singleton
		
		public static DropCreationController Default
		{
		    get
		    {
		        // The second null check under the lock stops two threads that both saw null from
		        // each creating an instance.
		        if (instance == null) 
				{
		            lock (mutex) 
					{
		                if (instance == null)
		                    instance = new DropCreationController();
		            }
		        }
		        return instance;
		    }
		}
		
		#endregion

		#region check user file limits
		
		/// <summary>
		/// This methods checks if the file with <code>file</code> path is under the limit for file upload size for 
		/// current user upload account.
		/// </summary>
		/// <param name="file">Path to the file we want to check size for</param>
		/// <returns>Returns true if the file size is under the account limits, otherwise returns false</returns>
		public static bool IsFileSizeUnderCurrentAccountLimit(string file)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(file);
				return IsSizeUnderCurrentAccountLimit(fileInfo.Length);
			}
			catch (Exception ex)
			{
				Logger.Debug("Failed to check file size for file '" + file + "': " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// This methods checks if the file with <code>file</code> path is empty.
		/// </summary>
		/// <param name="file">Path to the file we want to check size for</param>
		/// <returns>Returns true if the file has zero length, otherwise (also when the size cannot be read) returns false</returns>
		public static bool IsFileEmpty(string file)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(file);
				return fileInfo.Length == 0;
			}
			catch (Exception ex)
			{
				Logger.Debug("Failed to check file size for file '" + file + "': " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// This methods checks if limit value is under the limit for file upload size for current user upload account.
		/// </summary>
		/// <param name="limit">Size limit we need to check for</param>
		/// <returns>Returns true if limit value is under the account limits, otherwise returns false</returns>
		public static bool IsSizeUnderCurrentAccountLimit(long limit)
		{
			// FileInfo.Length is never negative, so this cast keeps the value as it is.
			return IsSizeUnderCurrentAccountLimit((ulong)limit);
		}
		
		/// <summary>
		/// This methods checks if limit value is under the limit for file upload size for current user upload account.
		/// </summary>
		/// <param name="limit">Size limit we need to check for</param>
		/// <returns>Returns true if limit value is under the account limits, otherwise returns false</returns>
		public static bool IsSizeUnderCurrentAccountLimit(int limit)
		{
			// A negative int wraps on this cast, for example -1 becomes 18446744073709551615, so
			// it fails the limit check.
			return IsSizeUnderCurrentAccountLimit((ulong)limit);
		}
		
		/// <summary>
		/// This methods checks if limit value is under the limit for file upload size for current user upload account.
		/// </summary>
		/// <param name="limit">Size limit we need to check for</param>
		/// <returns>Returns true if limit value is under the account limits, otherwise returns false</returns>
		public static bool IsSizeUnderCurrentAccountLimit(ulong limit)
		{
			Account currentUser = Settings.Default.Account;
			// With no account signed in every size counts as over the limit, so uploads are
			// reported as too large.
			if (currentUser == null)
			{
				return false;
			}
			
			// The limit is inclusive: a size equal to MaxUploadSize passes.
			return limit <= currentUser.MaxUploadSize;
		}
		
		#endregion
		
		#region interface
		
		public bool CancelCurrentUpload()
		{
			if (!this.IsBusy)
				return false;
			
			lock (this) {
				if (!this.IsBusy)
					return false;
				
				// currentUpload is cleared at once, so progress and finish callbacks still
				// arriving from the cancelled operation are dropped by the checks in the On*
				// handlers. While files are still being zipped there is no operation yet: the
				// finished archive is then not uploaded, and Clear is raised here.
				if (currentUpload != null)
					currentUpload.Cancel();
				else
					OnClear();
				currentUpload = null;
				
				this.IsBusy = false;
				return true;
			}
		}

		public bool ShortenLink(string url)
		{
			return ProtectedUpload(delegate {
				return Windroplr.DefaultService.ShortenLink(url);
			});
		}

		public bool ComposeNote(string text, DropNoteType type)
		{
			return ProtectedUpload(delegate {
				return Windroplr.DefaultService.CreateNote(text, type);
			});
		}
		
		public bool UploadImageFromBitmapSource(BitmapSource image)
		{
			return ProtectedUpload(delegate {
                // No empty or size check on this path; the JPEG bytes go straight to the service.
                byte[] data = ImageUtils.RawDataInJpeg(image);
				// The same timestamp feeds both the file name and the creation date, in
				// milliseconds, so the two always match.
				DateTime now = DateTime.Now;
				
				string filename = RequestUtils.NameForDropWithDate("jpg", now, @"Image");
                return TalverioService.UploadFileFromMemory(filename, data, "image/jpeg", DateTimeUtils.DateTimeToMilliseconds(now));
            });
		}
		
		public bool UploadFileFromMemory(string filename, byte[] data, string mimeType, long creationDate)
		{
			return ProtectedUpload(delegate {
				if (data.Length == 0) {
					this.OnUploadEmptyFile();
					return null;
				} else if (!DropCreationController.IsSizeUnderCurrentAccountLimit(data.Length)) {
					this.OnUploadTooLarge();
					return null;
				} else 
				{
					return Windroplr.DefaultService.UploadFileFromMemory(filename, data, mimeType, creationDate);
				}
            });
		}

		public bool UploadFile(string file)
		{
			return ProtectedUpload(delegate {
				// A size that cannot be read does not count as empty here; it then fails the limit
				// check and is reported as too large.
				if (DropCreationController.IsFileEmpty(file)) {
					this.OnUploadEmptyFile();
					return null;
				} else if (!DropCreationController.IsFileSizeUnderCurrentAccountLimit(file)) {
					this.OnUploadTooLarge();
					return null;
				} else 
				{	
					return Windroplr.DefaultService.UploadFileFromDisk(file);
				}
            });
		}
		
		public bool UploadMultipleFiles(string[] files)
		{
			// Only a single plain file is uploaded as it is. A single folder, several paths or an
			// empty array are zipped first.
			if (files.Length == 1)
			{
				FileAttributes attr = File.GetAttributes(files[0]);
				if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
				{
					return ZipAndUpload(files);
				}
				else 
				{
					return UploadFile(files[0]);
				}
			}
			else 
			{
				return ZipAndUpload(files);
			}
		}
			
		/// <summary>
		/// Zips all files and uploads archive created
		/// </summary>
		/// <param name="files">Array of file names to zip</param>
		/// <returns>true if uploading started successfully, false if we're busy or another error</returns>
		public bool ZipAndUpload(string[] files)
		{
			if (IsBusy)
				return false;

			lock (this) {
				if (IsBusy)
					return false;
				
				Archiver archiver = new Archiver(files);
				// Runs after zipping, outside the lock. IsBusy stays true from the zip start until
				// one of the branches below releases it.
				archiver.ZipComplete += delegate(object s, ZipSuccessfulEventArgs e) {
					try {
						// A cancel during zipping has already released the busy state.
						if (!IsBusy)
						{
							DeleteTemp(e.File);
							return;
						}

						// Check account limit
						if (!DropCreationController.IsFileSizeUnderCurrentAccountLimit(e.File))
						{
							OnUploadTooLarge();
							Unlock();
							DeleteTemp(e.File);
							return;
						}
						
						CreateDropOperation op = Windroplr.DefaultService.UploadFileFromDisk(e.File);
						// Registered before AttachToOperation, so the temporary archive is deleted
						// before the controller's own finish handler clears the busy state.
						op.OperationFinish += delegate(object os, EventArgs oe) {
							DeleteTemp(e.File);
						};
						AttachToOperation(op);
                        // Start upload
                        if (!op.Execute())
                        {
							Unlock();
							DeleteTemp(e.File);
						}
					} catch (Exception ex) {
						Logger.Debug("Internal error:" + (ex != null ? ex.Message : ""));
						Unlock();
						DeleteTemp(e.File);
					}
				};
				archiver.ZipFailed += delegate(object s, EventArgs e) {
					IsBusy = false;
					OnClear();
					OnZipFailed(this, e);
				};
				try {
					// Set before zipping starts so that a second request made during zipping is
					// refused.
					IsBusy = true;
					OnBusy();
					archiver.ZipAsynchronously();
				} catch (Exception ex) {
					Logger.Debug("Internal error:" + (ex != null ? ex.Message : ""));
					Unlock();
					return false;
				}
				
				return true;
			};
		}
		#endregion
		
		#region events
		
		private void OnUploadEmptyFile()
		{
			if (UploadEmptyFile != null)
				this.UploadEmptyFile(this, EventArgs.Empty);
		}
		
		private void OnUploadTooLarge()
		{
			if (UploadTooLarge != null)
				this.UploadTooLarge(this, EventArgs.Empty);
		}
		
		private void OnBusy()
		{
			if (Busy != null)
				this.Busy(this, EventArgs.Empty);
		}
		
		private void OnClear()
		{
			if (Clear != null)
				this.Clear(this, EventArgs.Empty);
		}
		
		private void OnUploadStart(object sender, ProgressEventArgs e)
		{
			if (this.currentUpload == null)
				return;
			
			if (this.UploadStart != null) {
				this.UploadStart(sender, e);
			}
		}
				
		private void OnUploadProgress(object sender, ProgressEventArgs e)
		{
			if (this.currentUpload == null)
				return;

			if (this.UploadProgress != null) {
				this.UploadProgress(sender, e);
			}
		}
				
		private void OnUploadFinish(object sender, ProgressEventArgs e)
		{
			if (this.currentUpload == null)
				return;

			if (this.UploadFinish != null) {
				this.UploadFinish(sender, e);
			}
		}	

		private void OnOperationFinish(object sender, EventArgs e)
		{
			// Only the current operation's finish counts: one cancelled earlier that finishes
			// while a newer upload runs is ignored. Busy is cleared first, so a handler may start
			// the next upload.
			if (sender != this.currentUpload)
				return;
			this.IsBusy = false;
			if (this.currentUpload != null && this.OperationFinish != null) {
				this.currentUpload = null;
				this.OperationFinish(sender, EventArgs.Empty);
			}

			this.OnClear();
		}
		
		private void OnZipFailed(object sender, EventArgs e)
		{
			if (this.ZipFailed != null) {
				this.ZipFailed(sender, EventArgs.Empty);
			}
		}
			
		
		#endregion
		
		# region private helpers
		
		private bool ProtectedUpload(UploadDelegate upDelegate)
		{
			if (this.IsBusy) 
				return false;

			lock (this) {
				if (this.IsBusy) 
					return false;
			
				// Set inside the lock before the delegate runs. The delegate runs synchronously
				// while the lock is held.
				this.IsBusy = true;
				try 
				{
					this.OnBusy();
					
					// Create operation
					CreateDropOperation op = upDelegate();
					
					// Check if NULL returned
					if (op == null) {
						Unlock();
						return false;
					}
					
					// Attached before Execute so currentUpload is set and no start or progress
					// event is missed.
					AttachToOperation(op);
					// Start upload
					if (!op.Execute()) { 
						Unlock();
						return false;
					}
				} 
				catch (Exception ex)
				{
					Logger.Debug("Internal error:" + (ex != null ? ex.Message : ""));
					Unlock();
					return false;
				}

				return true;
			};
		}
		
		private void Unlock()
		{
			this.IsBusy = false;
			this.currentUpload = null;
			this.OnClear();
		}
		
		/// <summary>
		/// Sets the operation that the On* guards test, so events from it are forwarded only while
		/// it is current.
		/// </summary>
		private void AttachToOperation(CreateDropOperation op)
		{
			this.currentUpload = op;
			op.UploadStart += new UploadStartHandler(this.OnUploadStart);
			op.UploadProgress += new UploadProgressHandler(this.OnUploadProgress);
			op.UploadFinish += new UploadFinishHandler(this.OnUploadFinish);
			op.OperationFinish += new OperationFinishHandler(this.OnOperationFinish);
		}
		
		/// <summary>
		/// Failures are logged and not thrown, so cleanup never breaks the upload flow that calls
		/// it.
		/// </summary>
		private void DeleteTemp(string file)
		{
			try
			{
				File.Delete(file);
				Logger.Debug("Deleted temporary file '" + file + "'.");
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to delete temporary file '" + file + "': " + ex.Message);
			}
		}

		#endregion
	}
}
