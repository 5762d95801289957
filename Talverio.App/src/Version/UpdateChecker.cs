/*
 * Asks a fixed update URL for the newest version string and tells a listener when that version is
 * newer than the one given at construction. CheckForUpdates attaches the completion handler before
 * queuing the download on the thread pool. UpdateCheckCompleted then parses the trimmed response,
 * logging and stopping on a download error or an unparsable string.
 */
using System;
using System.Net;
using System.Threading;
using Talverio.Api.Utils;

namespace Talverio.App.Version
{
    public interface IApplicationUpdateEventListener
    {
        void UpdateAvailable(Talverio.Api.Utils.AppVersion version);
    }

    public class UpdateChecker
    {
        private static readonly Uri URI                        = new Uri("http://updates.example/windows_version");
        private Talverio.Api.Utils.AppVersion version;
        private IApplicationUpdateEventListener listener;

        public UpdateChecker( Talverio.Api.Utils.AppVersion version, IApplicationUpdateEventListener listener )
        {
            this.version = version;
            this.listener = listener;
        }

        public void CheckForUpdates()
        {
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler( UpdateCheckCompleted );
            try
            {
                // The download starts on a pool thread, so this catch only sees exceptions thrown
                // while queuing; download failures reach the handler through e.Error instead.
                ThreadPool.QueueUserWorkItem( state => wc.DownloadStringAsync( URI ) );
            }
            catch( WebException ex )
            {
                Logger.Warn( "Couldn't verify available updates: {0}", ex.Message );
            }
        }

        private void UpdateCheckCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if( e.Error != null )
            {
                Logger.Error( "Couldn't verify available updates: {0}", e.Error.Message );
                return;
            }

            string response = e.Result.Trim();
            // A null result marks a response that is not a valid version.
            Talverio.Api.Utils.AppVersion newVersion = Talverio.Api.Utils.AppVersion.FromString(response);
            if( newVersion == null )
            {
                Logger.Error( "Update information could not be validated (invalid format, {0})", response );
                return;
            }


            // Only a strictly newer version notifies the listener; an equal one is logged as no
            // update.
            if( newVersion > version )
            {
                Logger.Info( "Update is available; current version is {0}, newest is {1}.", version, newVersion );
                listener.UpdateAvailable( newVersion );
            }
            else
            {
                Logger.Debug( "There are no updates available; app version is {0}, available is {1}.", version, newVersion );
            }

        }


    }
}
