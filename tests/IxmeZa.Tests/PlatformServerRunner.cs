/*
 * Launches the PlatformServer stub as a dotnet child process on a free loopback port, using a
 * private temporary copy of data.json. The constructor blocks until the server answers an HTTP
 * probe, and Dispose kills the process tree and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace IxmeZa.Tests
{
    /// <summary>Starts stubs/PlatformServer on a free loopback port with its own copy of data.json.</summary>
    public class PlatformServerRunner : IDisposable
    {
        public readonly string Url;
        public readonly string DataFile;
        public readonly string Uploads;
        readonly Process process;

        public PlatformServerRunner()
        {
            // Binding to port 0 lets the OS choose an unused port, and the listener is stopped so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            string dir = Path.Combine(Path.GetTempPath(), "ixz-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            DataFile = Path.Combine(dir, "data.json");
            Uploads = Path.Combine(dir, "uploads");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), DataFile);

            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "PlatformServer.dll"), "--urls", Url, "--data", DataFile }) info.ArgumentList.Add(arg);
            process = Process.Start(info);
            // Draining both redirected pipes in the background keeps them from filling and
            // stalling the server.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var client = new HttpClient();
            // Polls every 200 ms; connection failures arrive as AggregateException from .Result
            // and are swallowed until 60 seconds pass, after which they escape the constructor.
            for (var deadline = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(200))
            {
                try
                {
                    if (client.GetAsync(Url + "/vr/pus/sdk-version.json").Result.IsSuccessStatusCode) break;
                }
                catch (AggregateException) when (DateTime.UtcNow < deadline) { }
            }
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
