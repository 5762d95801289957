using System;
using Ionic.Zip;

namespace Talverio.App.Util
{
    public class ZipSuccessfulEventArgs : EventArgs
    {
        /// <summary>
        /// Holds whatever path the sender passes; this class does no check on it.
        /// </summary>
        public string File { get; private set; }

        public ZipSuccessfulEventArgs( string file )
        {
            File = file;
        }
    }

}
