using System;

namespace Talverio.IO
{
    // Event argument for sending string messages by IPC.
    public class RequestReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one received line together with the pipe client it arrived on, so a reply can be
        /// sent back on that client.
        /// </summary>
        public RequestReceivedEventArgs(string data, NamedPipeClient endpoint) {
            Data = data;
            Endpoint = endpoint;
        }

        public string Data { get; set;}
        public NamedPipeClient Endpoint { get; protected set;}
    }

}
