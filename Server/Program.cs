namespace WelvoVia.Server
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using WelvoVia.Centaur;

    /// <summary>
    /// Runs the Centaur server with the settings file given as argument (default: ServerSettings.xml
    /// beside the program) until Ctrl+C or the end of standard input.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "ServerSettings.xml");
            Trace.Listeners.Add(new ConsoleTraceListener());
            CentaurServer server = new CentaurServer(ServerConfiguration.Load(settingsFile));

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } quit.Set(); });
            input.IsBackground = true;
            input.Start();

            server.Start();
            Console.WriteLine("Centaur server running (settings: " + settingsFile + "). Ctrl+C or end of input stops it.");
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
