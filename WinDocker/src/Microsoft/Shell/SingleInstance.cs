/*
 * Lets only the first process started for each user run. A named mutex decides which process is
 * first, and that process listens on a named pipe of the same name for the command lines of later
 * starts. A later start writes each of its arguments as one line to the pipe and gets false back,
 * so its caller can exit. The first process reads the lines until the writer closes and passes
 * them to the WPF application's SignalExternalCommandLineArgs on the dispatcher thread. Cleanup
 * releases the mutex, so it must run on the thread that called InitializeAsFirstInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user: a second start hands its command line to the first
    /// one's SignalExternalCommandLineArgs (over a named pipe) and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _instanceMutex;
        private static string _channelName;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Appending the user name gives both the mutex and the pipe one name per user, so two
            // users on the same machine each get their own first instance.
            _channelName = uniqueName + "-" + Environment.UserName;
            bool firstInstance;
            // With initiallyOwned true, the mutex is acquired only if this call creates it, and
            // firstInstance reports whether it did.
            _instanceMutex = new Mutex(true, _channelName, out firstInstance);
            if (firstInstance)
                new Thread(ListenForOtherInstances) { IsBackground = true }.Start();
            else
                SignalFirstInstance(Environment.GetCommandLineArgs());
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (_instanceMutex != null)
            {
                _instanceMutex.ReleaseMutex();
                _instanceMutex.Dispose();
                _instanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            using (var pipe = new NamedPipeClientStream(".", _channelName, PipeDirection.Out))
            {
                // Waits up to 5000 ms for the first instance's listener; if none accepts by then,
                // Connect throws a TimeoutException.
                pipe.Connect(5000);
                using (var writer = new StreamWriter(pipe))
                    foreach (string arg in args)
                        writer.WriteLine(arg);
            }
        }

        private static void ListenForOtherInstances()
        {
            while (true)
            {
                var args = new List<string>();
                // Each server stream serves one client, so the loop creates a new one to accept
                // the next later start.
                using (var pipe = new NamedPipeServerStream(_channelName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            args.Add(line);
                }
                // Application.Current is null until the WPF application exists, and in that case
                // the received arguments are not delivered.
                var app = Application.Current as TApplication;
                // BeginInvoke queues the call on the UI thread, because this loop runs on a
                // background thread.
                app?.Dispatcher.BeginInvoke(new Action(() => app.SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
