using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXSALIA.Journal.SUP3Communication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXSALIA.Journal.Tests
{
    /// <summary>
    /// Starts the transmitter stand-in on a free port for the whole run and points HID_DEVICE_PORT
    /// at it; what it logs is kept for the tests to read.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public StandIn()
        {
            // Set before the child starts so that it inherits the port, and kept in this process's
            // environment for the rest of the run.
            Environment.SetEnvironmentVariable("HID_DEVICE_PORT", FreePort().ToString());
            this.process = StartDotnet("SUP3Device.dll", "");
            // Output arrives on another thread, hence the lock shared with LogLength and LogSince;
            // a null Data marks the end of the stream and is dropped.
            this.process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (this.log) this.log.Add(e.Data); };
            this.process.BeginOutputReadLine();
            // Blocks until the child reports it is listening, or throws TimeoutException after 10
            // seconds.
            this.WaitForLog("listening");
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port; the listener stops at once, so the port
            // is free when read but not held.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process StartDotnet(string assembly, string arguments, int? port = null)
        {
            // DOTNET_HOST_PATH names the host when set; otherwise dotnet is looked up on the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                Path.Combine(AppContext.BaseDirectory, assembly) + " " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            if (port.HasValue) start.Environment["HID_DEVICE_PORT"] = port.ToString();
            return Process.Start(start);
        }

        public static SUP3 Connected()
        {
            var device = new SUP3();
            device.Connect();
            return device;
        }

        /// <summary>
        /// A device whose port has nobody listening.
        /// </summary>
        public static ISUP3 Unreachable()
        {
            // The port is swapped for an unused one only around the constructor call and restored
            // in finally, even if construction throws.
            string port = Environment.GetEnvironmentVariable("HID_DEVICE_PORT");
            Environment.SetEnvironmentVariable("HID_DEVICE_PORT", FreePort().ToString());
            try
            {
                return new SUP3();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HID_DEVICE_PORT", port);
            }
        }

        public int LogLength
        {
            get { lock (this.log) return this.log.Count; }
        }

        /// <summary>
        /// The log lines from line <paramref name="from"/> on.
        /// </summary>
        public string[] LogSince(int from)
        {
            lock (this.log) return this.log.Skip(from).ToArray();
        }

        public string WaitForLog(string text, int from = 0, int milliseconds = 10000)
        {
            // The sleep runs after each failed check, so the first check is immediate; each pass
            // rescans from index from and returns the first line containing text.
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(50))
            {
                string line = this.LogSince(from).FirstOrDefault(l => l.Contains(text));
                if (line != null) return line;
            }
            throw new TimeoutException("the stand-in did not log " + text);
        }

        public void Dispose()
        {
            this.process.Kill();
            this.process.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one StandIn for every class marked [Collection("device")] and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<StandIn>
    {
    }
}
