/*
 * Packs a set of files and directories into one zip file in the temp folder. Zip does the work on
 * the calling thread and returns the path. ZipAsynchronously runs Zip on a thread-pool thread,
 * then raises ZipComplete with the path, or ZipFailed if any exception was thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ionic.Zip;
using System.IO;

using Talverio.Api;

namespace Talverio.App.Util
{
	public class Archiver
	{
		private ZipCompleteHandler _zipCompleteHandler;
		/// <summary>
		/// Backed by a private delegate that OnAsyncZipSuccess invokes. With no subscriber, nothing
		/// is raised.
		/// </summary>
		public event ZipCompleteHandler ZipComplete
		{
			add { _zipCompleteHandler += value; }
			remove { _zipCompleteHandler -= value; }
		}

		private ZipFailedHandler _zipFailedHandler;
		public event ZipFailedHandler ZipFailed
		{
			add { _zipFailedHandler += value; }
			remove { _zipFailedHandler -= value; }
		}

	    public string[] Files { get; private set; }

		public Archiver(string[] files)
		{
            if (files == null || files.Length == 0)
            {
                throw new ArgumentNullException("Array of files cannot be null or empty");
            }

            this.Files = files;
		}

        public Archiver(List<string> files)
        {
            this.Files = files.ToArray();
        }

		public void ZipAsynchronously()
		{
			// The handlers run on the pool thread, not the caller's. Any exception from Zip,
			// including a failed save, becomes ZipFailed without its details.
			ThreadPool.QueueUserWorkItem(sender =>
			{
				try
				{
					string zipPath = Zip();
					OnAsyncZipSuccess(zipPath);
				}
				catch (Exception) { OnAsyncZipFailure(); }
			});
		}

		public string Zip()
		{
            using (var zip = new ZipFile())
            {
                string archiveName = null;

                // Paths that are neither an existing directory nor an existing file are skipped.
                foreach (var file in Files)
                {
                    if (Directory.Exists(file))
                    {
                        // A directory is added under its last path segment, so C:\work\docs
                        // becomes the docs folder in the archive.
                        var index = file.LastIndexOf(Path.DirectorySeparatorChar);
                        var dirName = file.Substring(index + 1);

                        // Only a lone directory gives the archive its name. Several entries, or a
                        // single file, get a dated name from NameForDropWithDate.
                        if (Files.Length == 1)
                        {
                            // name the zip file after the directory
                            archiveName = dirName;
                        }

                        zip.AddDirectory(file, dirName);
                    }
                    else if (File.Exists(file))
                    {
                        // A loose file goes to the archive root; one whose name is already there goes
                        // into a folder named after its own folder, so the two do not collide.
                        zip.AddFile(file, zip.ContainsEntry(Path.GetFileName(file)) ? Path.GetFileName(Path.GetDirectoryName(file)) : "");
                    }
                }

                string fileName;
                if (archiveName == null)
                {
                    fileName = RequestUtils.NameForDropWithDate("zip", DateTime.Now, "Archive");
                }
                else
                {
                    fileName = archiveName + ".zip";
                }

                // The zip is written to the user's temp folder under that name, and its full path
                // is returned to the caller.
                var zipPath = Path.Combine(Path.GetTempPath(), fileName);
                zip.Save(zipPath);

                return zipPath;
            }
		}

		#region Notification emitting
		private void OnAsyncZipSuccess(string pathToZip)
		{
			if (_zipCompleteHandler != null)
				_zipCompleteHandler(this, new ZipSuccessfulEventArgs(pathToZip));
		}

		private void OnAsyncZipFailure()
		{
			if (_zipFailedHandler != null)
				_zipFailedHandler(this, EventArgs.Empty);
		}
		#endregion
	}
}
