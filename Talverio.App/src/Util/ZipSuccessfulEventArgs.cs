/*
 * Declares the callback signatures for zip completion and failure; only success carries data, the
 * path of the file held in ZipSuccessfulEventArgs.
 */
using System;
using Ionic.Zip;

namespace Talverio.App.Util
{
    public delegate void ZipCompleteHandler(object sender, ZipSuccessfulEventArgs e);
    public delegate void ZipFailedHandler(object sender, EventArgs e);

    public class ZipSuccessfulEventArgs : EventArgs
    {
        public string File { get; private set; }

        public ZipSuccessfulEventArgs( string file )
        {
            File = file;
        }
    }

}
