/*
 * Serves a named pipe on a dedicated thread that accepts one connection per loop iteration. Each
 * iteration prunes disconnected clients, creates a new pipe instance, blocks until a client
 * connects, then wraps the stream in a NamedPipeClient and starts its reading. Each text line from
 * any client is raised as RequestReceived together with that client, which a handler can use to
 * reply. Stop aborts the loop thread and disconnects every client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;

namespace Talverio.IO
{
    public class NamedPipeServer
    {
        /// <summary>
        /// Used whenever MaxPipeInstances is below 1.
        /// </summary>
        private static readonly int DefaultMaxPipeInstances = 200;

        public event EventHandler<RequestReceivedEventArgs> RequestReceived;

        public string PipeId { get; private set; }
        public int MaxPipeInstances { get; set; }

        /// <summary>
        /// Volatile because the loop thread writes it and other threads read it. It turns true only
        /// once the loop thread starts, not when Start returns.
        /// </summary>
        public volatile Boolean isRunning;
        
        public bool IsRunning 
        {
            get { return isRunning; }
        }

        private Thread MainThread {get; set;}
        private List<NamedPipeClient> Clients { get; set;}
        private PipeSecurity PipeSecurity { get; set; }

        public NamedPipeServer(string pipeId)
        {
            PipeId = pipeId;
            MaxPipeInstances = DefaultMaxPipeInstances;
            Clients = new List<NamedPipeClient>();
            isRunning = false;

            if(string.IsNullOrEmpty(PipeId))
                throw new ArgumentException("Invalid pipe identifier.");
        }

        public void Start()
        {
            if (IsRunning)
                return;

            try { 
                MainThread = new Thread(new ThreadStart(ServerLoop));
                MainThread.Start();
            }
            catch (Exception exception) {
                Stop();
                throw new Exception("Error initializing server.", exception);
            }
        }

        public void Stop()
        {
                isRunning = false;
            try 
            { 
                // Abort breaks the thread out of the blocking WaitForConnection. The loop's
                // handler then calls ResetAbort and leaves, and Join waits up to 2000 ms for that.
                MainThread.Abort();
                MainThread.Join(2000);
            }
            catch(Exception exception) 
            { 
                throw new Exception("Fatal error aborting main thread.", exception);
            }
            finally 
            { 
                MainThread = null;
                // Clients are disconnected even if aborting failed.
                CloseAllClients();
            }
        }

        // Main server loop
        // Accepts and handles connections
        private void ServerLoop()
        {
            isRunning = true;

            while (isRunning)
            {            
                NamedPipeServerStream server = null;
                try
                {
                    RemoveClosedConnections();

                    server = new NamedPipeServerStream(PipeId, 
                                                                                PipeDirection.InOut,
                                                                                MaxPipeInstances < 1 ? DefaultMaxPipeInstances : MaxPipeInstances,
                                                                                PipeTransmissionMode.Byte,
                                                                                PipeOptions.Asynchronous | PipeOptions.WriteThrough, 
                                                                                2048, 
                                                                                2048);
                    // Blocks until a client connects or Stop aborts the thread.
                    server.WaitForConnection();

                    // The client object now owns the server stream, which is closed through its
                    // Disconnect.
                    NamedPipeClient client = new NamedPipeClient(PipeId, server);
                    Clients.Add(client);

                    client.DataReceived += OnClientDataReceived;
                    client.Connect();
                }
                catch (IOException)
                {
                    // A failed connection or instance is dropped and the loop goes on serving.
                    if (server != null)
                        server.Dispose();
                }
                catch (ThreadAbortException)
                {
                    if (server != null)
                        server.Dispose();
                    isRunning = false;
                    // ResetAbort lets the thread end normally after this iteration, since
                    // isRunning is now false.
                    Thread.ResetAbort();
                }
            }
        }

        private void CloseAllClients()
        {
            foreach (NamedPipeClient client in Clients)
            {
                try
                {
                    client.Disconnect();
                }
                catch (Exception) { }
            }

            Clients.Clear();
        }

        private void RemoveClosedConnections()
        {
            //Clean closed
            List<NamedPipeClient> closedClients = new List<NamedPipeClient>();

            foreach (NamedPipeClient client in Clients)
            {
                if (!client.IsPipeConnected)
                    closedClients.Add(client);
            }

            foreach (NamedPipeClient closedClient in closedClients)
            {
                Clients.Remove(closedClient);
                // Dispose calls Disconnect again, and the second call finds nothing left to close.
                closedClient.Disconnect();
                closedClient.Dispose();
            }
        }

        private void  OnClientDataReceived(object sender, NamedPipeClient.DataReceivedEventArgs args)
        {
            // Empty lines are not raised. The text keeps its trailing newline.
            if (RequestReceived != null && !string.IsNullOrEmpty(args.Data))
            {
                try 
                {
                    RequestReceived(this, new RequestReceivedEventArgs(args.Data, (NamedPipeClient)sender));
                }
                catch(Exception e)
                {
                    // The wrapped exception goes back to the client's read callback, which catches
                    // and drops it, so reading continues.
                    throw new Exception("Error handling the event.", e);
                }
            }
        }      
    }
}
