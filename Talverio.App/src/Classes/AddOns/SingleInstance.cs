/*
 * Decides at construction whether this process is the first, by trying to create and own a
 * system-wide named mutex, and prepares a pipe server under the same name in either case. The
 * first instance starts that server through ListenForArgumentsFromOtherInstances, and a later one
 * writes its arguments to it with PassArgumentsToFirstInstance. Dispose stops the server if it
 * runs, then gives up the mutex.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Talverio.App.Classes.Util;

namespace Talverio.App.Classes.AddOns
{
    /// <summary>
    /// Keeps one running app. The first instance holds a named mutex and listens on a pipe; a later
    /// start hands its arguments over that pipe, one per line, and exits.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private static readonly string InstanceId = "Talverio-SingleInstance";
        private static readonly int ConnectTimeout = 5000;

        private readonly Mutex mutex;

        public bool IsFirstInstance { get; private set; }
        public NamedPipeServer PipeServer { get; private set; }

        public SingleInstance()
        {
            bool createdNew;
            // Ownership is requested up front. When the name already exists, createdNew comes back
            // false and this thread does not own the mutex, which is why Dispose releases it only
            // for the first instance.
            mutex = new Mutex(true, InstanceId, out createdNew);
            IsFirstInstance = createdNew;
            PipeServer = new NamedPipeServer(InstanceId);
        }

        public void ListenForArgumentsFromOtherInstances()
        {
            PipeServer.Start();
        }

        public void PassArgumentsToFirstInstance(string[] args)
        {
            using (var client = new NamedPipeClientStream(".", InstanceId, PipeDirection.Out))
            {
                client.Connect(ConnectTimeout);
                using (var writer = new StreamWriter(client))
                {
                    foreach (string arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (PipeServer.IsRunning)
            {
                PipeServer.Stop();
            }
            if (IsFirstInstance)
            {
                mutex.ReleaseMutex();
            }
            mutex.Close();
        }
    }
}
