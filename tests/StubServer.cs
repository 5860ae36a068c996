/*
 * Starts the built export API stub as a child dotnet process on a loopback port and waits until it
 * answers HTTP. xUnit creates one instance for each test class through IClassFixture and then
 * disposes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Tf_Wpf_OmegaCsv_Client.Tests
{
    /// <summary>
    /// Starts the built export API stub (stubs/) on a free loopback port, and stops it on dispose.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        private readonly Process _process;

        public string BaseUrl { get; }

        public StubServer()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped so the stub can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = $"http://127.0.0.1:{port}";

            // tests/bin/<Configuration>/<tfm>/ -> stubs/bin/<Configuration>/net10.0/
            var testsOutput = new DirectoryInfo(AppContext.BaseDirectory);
            // The output folder's parent is named after the build configuration, so Debug runs
            // Debug's stub; four parents up is the repository root.
            var configuration = testsOutput.Parent!.Name;
            var stubDll = Path.Combine(testsOutput.Parent.Parent!.Parent!.Parent!.FullName,
                "stubs", "bin", configuration, "net10.0", "ExportApiStub.dll");

            _process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { stubDll, "--urls", BaseUrl },
                UseShellExecute = false
            })!;

            using var http = new HttpClient();
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    // Any response, even 404, means the stub is listening; only failed connections
                    // throw and are retried.
                    http.GetAsync(BaseUrl).GetAwaiter().GetResult();
                    return;
                }
                catch (HttpRequestException) when (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process has ended before Dispose returns.
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
