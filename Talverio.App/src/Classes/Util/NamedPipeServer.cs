using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.IO.Pipes;

namespace Talverio.App.Classes.Util
{
    /// <summary>
    /// This class holds the event arguments for the
    /// RequestReceived event of the NamedPipeServer class (see below).
    /// </summary>
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// One entry per non-empty line the client wrote, in the order it was received.
        /// </summary>
        public String[] Args { get; set; }
    }

    /// <summary>
    /// This class spawns a thread that creates a named pipe named PipeId.
    /// PipeId should be a system-wide or domain-wide unique identifier.
    /// If another application is listening to the same pipe, it is served
    /// by a worker thread that reads the incoming arguments.
    /// </summary>
    public class NamedPipeServer
    {
        /// <summary>
        /// Used whenever MaxPipeInstances is set below 1.
        /// </summary>
        private static readonly int DefaultMaxPipeInstances = 5;
        public event EventHandler<ArgumentsReceivedEventArgs> RequestReceived; 
        public string PipeId { get; private set; }
        public int MaxPipeInstances { get; set; }

        public NamedPipeServer( string pipeId )
        {
            PipeId = pipeId;
            MaxPipeInstances = DefaultMaxPipeInstances;
            isRunning = false;
            // The identifier is checked after it has been assigned, so a failed constructor still
            // leaves no usable instance behind.
            if( String.IsNullOrEmpty( PipeId ) )
            {
                throw new ArgumentException( "Invalid pipe identifier." );
            }
        }

        /// <summary>
        /// Initializes the main thread and starts it
        /// </summary>
        public void Start()
        {
            // IsRunning only becomes true once the new thread has entered ServerLoop, so two quick
            // calls to Start can both create a thread.
            if( !IsRunning )
            {
                try
                {
                    MainThread = new Thread( new ThreadStart( ServerLoop ) );
                    MainThread.Start();
                }
                catch( Exception ex )
                {
                    Logger.Debug( "Error initializing server." + ex?.Message );
                    Stop();
                }
            }
        }

        /// <summary>
        /// Aborts the main server thread with extreme prejudice if it was running.
        /// </summary>
        public void Stop()
        {
            isRunning = false;
            try
            {
                // Throws if Start was never called, because MainThread is still null; the catch
                // below logs it and the finally clears the field.
                MainThread.Abort();
                // Waits at most two seconds; the thread may still be running when this returns.
                MainThread.Join( 2000 );
            }
            catch( Exception ex )
            {
                Logger.Debug( "Fatal error aborting main thread." + ex?.Message );
            }
            finally
            {
                MainThread = null;
            }
        }

        public volatile bool isRunning;
        public bool IsRunning { get { return isRunning; } }

        private Thread MainThread { get; set; }
        /// <summary>
        /// This loop spawns new threads to process incoming requests, it exits
        /// when the pipe is left in a broken or disconnected state, or the thread
        /// was aborted.
        /// </summary>
        private void ServerLoop()
        {
            // Set from inside the thread, so this flag is the one Stop clears to end the loop.
            isRunning = true;
            while( isRunning )
            {
                NamedPipeServerStream serverStream = null;
                try
                {
                    // Each pass creates a fresh server instance, and the listener loops back at
                    // once, so up to MaxPipeInstances clients can be served at the same time;
                    // creating one more fails with IOException.
                    serverStream = new NamedPipeServerStream( PipeId, PipeDirection.InOut, ( MaxPipeInstances < 1 ? DefaultMaxPipeInstances : MaxPipeInstances ), PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous );

                    // Blocks this thread until a client connects; Stop gets it out of here only by
                    // aborting the thread.
                    serverStream.WaitForConnection();

                    // didn't receive the pipe in the function call because it
                    // might vary and WaitCallback only takes one argument
                    ThreadPool.QueueUserWorkItem( new WaitCallback( ProcessClient ), serverStream );
                }
                catch( IOException ex )
                {
                    // After this the loop retries straight away with no delay.
                    Logger.Debug( "The maximum number of server instances has been exceeded." + ex?.Message );
                    serverStream?.Dispose();
                }
                catch( ThreadAbortException ex )
                {
                    Logger.Debug( "Thread was aborted." + ex?.Message );
                    serverStream?.Dispose();
                    isRunning = false;
                    // ResetAbort cancels the abort so execution reaches the log line after the
                    // loop rather than ending the thread at once.
                    Thread.ResetAbort();
                }
            }

            Logger.Debug( "NamedPipeServer main thread was killed gracefully." );
        }

        /// <summary>
        /// Read the incoming request line by line while the pipe is connected,
        /// any errors does nothing, as NamedPipeServer is completely decoupled
        /// from application logic, the RequestReceived event is spawned to warn
        /// of the arrival of a request and to pass the arguments as an array
        /// in the ArgumentsReceivedEventArgs object.
        /// </summary>
        /// <param name="pipe"></param>
        private void ProcessClient( object pipe )
        {
            if( pipe != null && pipe is NamedPipeServerStream )
            {
                NamedPipeServerStream stream = (NamedPipeServerStream)pipe;

                try
                {
                    using( StreamReader reader = new StreamReader( stream ) )
                    {
                        // Read all arguments and add them to our list
                        List<string> args = new List<string>();
                        // Reading stops only when the client disconnects; the client has to close
                        // its end, or this worker never finishes.
                        while( stream.IsConnected )
                        {
                            string request = reader.ReadLine();
                            // Blank lines and the null returned at end of stream are both skipped,
                            // so an empty request raises no event.
                            if( !String.IsNullOrEmpty( request ) )
                            {
                                args.Add( request );
                            }
                        }

                        // Send the list of arguments encapsulated within an
                        // event argument object to whoever handles RequestReceived
                        if( args.Count > 0 && RequestReceived != null )
                        {
                            try
                            {
                                // The handler runs on a thread-pool thread, so UI code in it must
                                // marshal to the dispatcher itself.
                                RequestReceived( this, new ArgumentsReceivedEventArgs(){ Args = args.ToArray() } );
                            }
                            catch( Exception ex )
                            {
                                Logger.Debug( "Error handling the event: " + ex?.Message );
                            }
                        }
                    }
                }
                catch( Exception ex )
                {
                    Logger.Debug( "Error reading data from pipe: " + ex?.Message );
                }
                finally
                {
                    try
                    {
                        // The reader's using block has already closed the stream on the normal
                        // path; this call covers the paths where reading failed.
                        stream.Close();
                    }
                    catch( Exception ex )
                    {
                        Logger.Debug( "Error closing client pipe: " + ex?.Message );
                    }
                }
            }
        }

    }
}
