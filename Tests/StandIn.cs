/*
 * Starts a Python script from the nearest stubs folder above the test directory, with piped
 * standard input and output, and a background thread queues every output line into a blocking
 * collection. Tests read that queue with NextLine, which throws away lines until one matches or
 * the timeout passes, and write to the script with Tell. On a pseudo-terminal the constructor
 * waits up to ten seconds for the first line starting with /dev/, keeps it as PortName, and fails
 * the test through an assertion if none comes. Dispose kills the process tree if it still runs.
 * Until and FreePort are static helpers for polling and for picking a loopback port.
 */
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
    /// Runs a stand-in from stubs/ with python3 and collects the lines it prints; a stand-in on a
    /// pseudo-terminal prints the terminal's path first.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public string PortName { get; private set; }

        public StandIn(string script, string args = "", bool onPty = true)
        {
            string dir = TestContext.CurrentContext.TestDirectory;
            // Climbs one parent at a time; if no ancestor holds stubs, GetDirectoryName reaches
            // null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            // Only the script path is quoted, so it may contain spaces; args are appended as
            // given, so callers quote their own arguments.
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
                // ReadLine gives null at end of stream, which ends this thread once the script
                // closes its output.
                while ((line = process.StandardOutput.ReadLine()) != null)
                    output.Add(line);
            }) { IsBackground = true }.Start();
            if (onPty)
            {
                // Any lines printed before the path are consumed and lost, since NextLine drops
                // lines that don't match.
                PortName = NextLine(s => s.StartsWith("/dev/"), 10000);
                Assert.IsNotNull(PortName, script + " printed no pty path");
            }
        }

        /// <summary>The next output line that matches, or null after the timeout.</summary>
        public string NextLine(Func<string, bool> match, int timeoutMs)
        {
            return Take(output, match, timeoutMs);
        }

        /// <summary>The next item that matches, or null after the timeout.</summary>
        public static T Take<T>(BlockingCollection<T> items, Func<T, bool> match, int timeoutMs) where T : class
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            T item;
            // The wait is recomputed from a fixed deadline, so skipped lines don't extend it: with
            // 1000 ms, a non-matching line at 400 ms leaves about 600 ms. Math.Max keeps the wait
            // at zero or above, because TryTake rejects negative timeouts other than -1.
            while (items.TryTake(out item, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (match(item))
                    return item;
            return null;
        }

        /// <summary>Waits for the stand-in to end; its exit code, or null after the timeout.</summary>
        public int? Exit(int timeoutMs)
        {
            return process.WaitForExit(timeoutMs) ? process.ExitCode : (int?)null;
        }

        public void Tell(string line)
        {
            process.StandardInput.WriteLine(line);
            // Flushing makes the script see the line at once instead of when the buffer fills.
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit(5000);
        }

        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is checked before the deadline, so it runs at least once even with a
            // zero timeout, then every 50 ms.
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
            // The port is released here, so another process could take it before the caller binds
            // it.
            listener.Stop();
            return port;
        }
    }
}
