// Small working replacement for the single-instance helper: a named mutex marks the first
// process, and a named pipe carries each later launch's command line to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _Mutex;
        private static CancellationTokenSource _Listening;

        // True for the first process, which then listens for later ones. A later process
        // sends its command line (index 0 is the program) to the first and gets false.
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + "_" + Environment.UserName + "_" + Process.GetCurrentProcess().SessionId;
            bool first;
            _Mutex = new Mutex(true, name, out first);
            if (first)
            {
                _Listening = new CancellationTokenSource();
                CancellationToken token = _Listening.Token;
                Task.Run(() => ListenAsync(name, token));
            }
            else
            {
                _Mutex.Dispose();
                _Mutex = null;
                SendArgs(name, Environment.GetCommandLineArgs());
            }
            return first;
        }

        // Stops listening and gives up the mutex. Call on the thread that called
        // InitializeAsFirstInstance.
        public static void Cleanup()
        {
            if (_Listening != null)
            {
                _Listening.Cancel();
                _Listening.Dispose();
                _Listening = null;
            }
            if (_Mutex != null)
            {
                _Mutex.ReleaseMutex();
                _Mutex.Dispose();
                _Mutex = null;
            }
        }

        // Wire format: the count, then each argument as a length-prefixed UTF-8 string.
        private static void SendArgs(string pipeName, string[] args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (BinaryWriter writer = new BinaryWriter(client, Encoding.UTF8))
                    {
                        writer.Write(args.Length);
                        foreach (string arg in args)
                        {
                            writer.Write(arg);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is UnauthorizedAccessException)
            {
                // The first process is not listening: this launch's arguments are dropped.
            }
        }

        private static async Task ListenAsync(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                NamedPipeServerStream server = null;
                List<string> args = new List<string>();
                try
                {
                    server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(token);
                    using (BinaryReader reader = new BinaryReader(server, Encoding.UTF8, true))
                    {
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            args.Add(reader.ReadString());
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    // A sender that broke off is skipped; a pipe that cannot be made ends listening.
                    if (server == null)
                    {
                        return;
                    }
                    continue;
                }
                finally
                {
                    if (server != null)
                    {
                        server.Dispose();
                    }
                }
                Deliver(args);
            }
        }

        // Hands the arguments to the application on its own thread.
        private static void Deliver(IList<string> args)
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.BeginInvoke(new Action(() =>
                    ((TApplication)application).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
