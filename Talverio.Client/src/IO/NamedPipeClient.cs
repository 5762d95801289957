/*
 * Exchanges newline-terminated UTF-8 text lines over a named pipe. It either opens its own client
 * connection or wraps a server-side stream that is handed in. Sends go through a queue so that
 * only one write is in flight: Send starts a write only when the queue was empty, and each write
 * callback removes the finished message and starts the next. Connect starts a chain of
 * asynchronous reads in which each callback decodes a chunk, raises DataReceived once per complete
 * line and starts the next read. Disconnect closes the streams and drops every event subscriber.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Security.Principal;

namespace Talverio.IO
{
    public class NamedPipeClient : IDisposable
    {
        /// <summary>
        /// Milliseconds that Connect waits for the server.
        /// </summary>
        static readonly int clientTimeout = 10000;
        /// <summary>
        /// Bytes requested per read.
        /// </summary>
        static readonly int bufferSize = 2048;

        // Messages sent by this client instance
        private Queue<string> Queue {get; set;}

        /// <summary>
        /// Holds the state of one read chain. The chunk buffer, the line being built and the
        /// decoder carry over from one read callback to the next, so a line split across reads is
        /// joined.
        /// </summary>
        private class PipeState
        {
            public PipeState(PipeStream client)            
            {
                Client = client;
                Buffer = new byte [bufferSize];
                CurrentData = new StringBuilder();                
                Decoder = Encoding.UTF8.GetDecoder();
            }

            /// <summary>
            /// Keeps the bytes of a character that a chunk boundary splits until the next chunk.
            /// </summary>
            public Decoder Decoder { get; private set; }

            public byte[] Buffer {get; set;}
            public PipeStream Client {get; private set;}
            public StringBuilder CurrentData { get; set; }
            public ManualResetEvent MEvent { get; private set;}
        }

        public string PipeId { get; private set;}
        /// <summary>
        /// Asks the stream itself, unlike IsConnected, which only records that Connect has started
        /// reading.
        /// </summary>
        public bool IsPipeConnected
        {
            get { return (Client != null) && Client.IsConnected; }
        }
        private bool IsConnected {get; set;}
        private PipeStream Client{ get; set; }
        private StreamWriter Writer {get; set;}

        /// <summary>
        /// PipeId is set before the check, and a null or empty id throws ArgumentException.
        /// </summary>
        public NamedPipeClient(string pipeId)
        {
            IsConnected = false;
            PipeId = pipeId;
            Queue = new Queue<string>();

            if(string.IsNullOrEmpty(pipeId))
                throw new ArgumentException("Invalid pipe id."); 
        }

        /// <summary>
        /// Takes an already connected stream, such as one the server accepted. Connect then skips
        /// opening a pipe and only starts reading, and Writer stays null.
        /// </summary>
        public NamedPipeClient(string pipeId, PipeStream pipe) : this(pipeId) { Client = pipe; }

        // Tears down pipe
        ~NamedPipeClient() { Disconnect(); }
        public void Dispose() { Disconnect(); }
        

        public void Connect()
        {
            // A second call on a connected client does nothing, so only one read runs.
            if (!IsConnected)
            {
                if (Client == null)
                    try 
                    {
                        // Opens the pipe on the local machine ("."). Connect throws a
                        // TimeoutException after 10 seconds without a server, and the catch wraps
                        // it in an IOException.
                        Client = new NamedPipeClientStream(".", PipeId, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.WriteThrough);
                        ((NamedPipeClientStream)Client).Connect(clientTimeout);
                        Writer = new StreamWriter(Client);
                    }
                    catch (Exception exception)
                    {
                        // The failed stream is dropped, so a later call connects anew.
                        if (Client != null)
                            Client.Dispose();
                        Client = null;
                        throw new IOException("Error conecting to the pipe. See inner exception.", exception);
                    }
                try 
                {
                    // IsConnected is set only after the read has begun, so a failure here leaves
                    // the client unconnected and a later call can try again.
                    ReadAsync();                    
                    IsConnected = true;
                }
                catch (IOException exception)
                {
                    throw new IOException("Error creating reader and writer for this pipe. See inner exception.", exception);
                }
            }
        }

        /// <summary>
        /// Raised on an I/O thread with one full line, including its '\n'. The read callback
        /// catches and drops any exception a handler throws.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public event EventHandler<EventArgs> DataWritten;

        public class DataReceivedEventArgs : EventArgs
        {
            public DataReceivedEventArgs(string data) { Data = data; }
            public string Data { get; set; }
        } 
        
        /// <summary>
        /// Closing the writer also closes its stream. The finally resets the state even if closing
        /// throws. Because both events are cleared, handlers must be attached again after a new
        /// Connect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (Writer != null){
                    try{ Writer.Close(); } catch (Exception){}
                }

                if (Client != null) {
                    try { Client.Close(); } catch (Exception){}
                }
            }
            finally
            {
                Client = null;
                Writer = null;
                IsConnected = false;
                DataReceived = null;                
                DataWritten = null;
            }
        }

        public void Send(string data)
        {
            // The head of the queue stays there until its write completes, so a count of 1 after
            // enqueueing means no write is in flight. For example, Send("a") writes at once;
            // Send("b") during that write waits until WriteCallback dequeues "a" and writes "b".
            lock (Queue)
            {                
                Queue.Enqueue(data);

                if (Queue.Count == 1)
                {
                    WriteAsync(data);
                }
            }
        }

        // Simple asynchronous read
        private void ReadAsync()
        {
            if (Client != null && Client.IsConnected && Client.CanRead)
            {
                try
                {
                    PipeState state = new PipeState(Client);
                    Client.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);
                } 
                catch (ObjectDisposedException)
                {
                }
            }
        }

        // Simple asynchronous write
        private void WriteAsync(string data)
        {
            // A null or empty message, or a disconnected stream, is never written. It leaves the
            // queue, so the messages behind it still go out.
            if (Client != null && Client.IsConnected && Client.CanWrite 
                    && !string.IsNullOrEmpty(data))
            {                
                // CRLF ends the line that the reader splits on, so "hi" goes out as the 4 bytes
                // "hi\r\n".
                data = data + '\r' + '\n';
                byte[] buffer = Encoding.UTF8.GetBytes(data);                
                Client.BeginWrite(buffer, 0, buffer.Length, WriteCallback, Client);
            }
            else
            {
                // Runs under the caller's lock on Queue. A rejected head is dropped and the next
                // message is tried, so when the stream is gone the whole queue drains this way.
                Queue.Dequeue();
                if (Queue.Count > 0)
                    WriteAsync(Queue.Peek());
            }
        }

        // Writing complete, trigger event, send next message on queue
        private void WriteCallback(IAsyncResult result)
        { 
            // Runs on an I/O thread, on the stream the write began on. A write that a disconnect or
            // a broken pipe ended still leaves the queue.
            PipeStream pipeStream = (PipeStream) result.AsyncState;
            try
            {
                pipeStream.EndWrite(result);
                pipeStream.Flush();

                EventHandler<EventArgs> written = DataWritten;
                if (written != null)
                    written(this, new System.EventArgs());
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }

            // The lock is held while the next write starts, so a concurrent Send cannot start a
            // second write.
            lock (Queue)
            {
                Queue.Dequeue();

                if (Queue.Count > 0)
                {
                    WriteAsync(Queue.Peek());
                }
            }
        }

        // Read data from pipe.
        private void ReadCallback(IAsyncResult result) 
        {
            PipeState state = (PipeState) result.AsyncState;
            PipeStream pipeStream = state.Client;

            int numBytes = 0;
            try
            {
                numBytes = pipeStream.EndRead(result);

                if (numBytes > 0) 
                {
                    // Convert given bytes in buffer to string.
                    char[] chars = new char[state.Decoder.GetCharCount(state.Buffer, 0, numBytes)];
                    string text = new string(chars, 0, state.Decoder.GetChars(state.Buffer, 0, numBytes, chars, 0));
                    // Clears only the bytes just read before the buffer is reused.
                    Array.Clear(state.Buffer, 0, numBytes);                    

                    // Append data until end string delimiter '\n' found.
                    foreach(char letter in text)
                    {
                        // Every character, including the '\n', is appended before the check, so
                        // the event text ends with the newline. For example, the chunk "ab\ncd"
                        // raises "ab\n" and keeps "cd" for the next chunk.
                        state.CurrentData.Append(letter);
                        if (letter == '\n')
                        {
                            if(DataReceived != null)
                            {
                                try
                                {
                                    DataReceived(this, new DataReceivedEventArgs(state.CurrentData.ToString()));
                                }
                                catch (Exception) { }
                            }

                            state.CurrentData.Length = 0;
                        }
                    }

                    // Continue reading.
                    if (pipeStream.IsConnected && pipeStream.CanRead)
                    {
                        try
                        {
                            // Reuses the same state so that the partial line and the decoder carry
                            // over.
                            pipeStream.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                }
                else
                {
                    // A zero-byte read ends this chain. ReadAsync starts a new one only if the
                    // stream still reports connected, and it uses a fresh state, so any partial
                    // line is dropped.
                    ReadAsync();
                }
            }
            catch (IOException) { }
        }
    }
}
