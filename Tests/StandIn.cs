using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

namespace WelvoVia.Tests
{
    /// <summary>
    /// Runs a stand-in from stubs/ with python3, takes its pty path from the first stdout line and
    /// collects the lines it prints after that.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public string PortName { get; private set; }

        public StandIn(string script, string args = "")
        {
            string dir = TestContext.CurrentContext.TestDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            var info = new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", script) + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            process = Process.Start(info);
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    output.Add(line);
            }) { IsBackground = true }.Start();
            PortName = NextLine(s => s.StartsWith("/dev/"), 10000);
            Assert.IsNotNull(PortName, script + " printed no pty path");
        }

        /// <summary>The next output line that matches, or null after the timeout.</summary>
        public string NextLine(Func<string, bool> match, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string line;
            while (output.TryTake(out line, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (match(line))
                    return line;
            return null;
        }

        public void Tell(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit(5000);
        }

        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
