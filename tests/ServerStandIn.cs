/*
 * Starts the stubs/Server program on demand and gives out its address. Proxy reads a Lazy, so
 * Start runs on the first read and later reads reuse its result. Start picks a free loopback port,
 * walks up from the test output folder to the folder holding stubs/Server, launches the built
 * server with dotnet on that port, and polls its root for up to 100 tries, 100 ms apart. The
 * server is killed when the test process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

/// <summary>The API server stand-in (stubs/Server), started once on a free loopback port.</summary>
public static class ServerStandIn
{
    static readonly Lazy<string> _proxy = new Lazy<string>(Start);

    /// <summary>The proxy address that routes the app's fixed host names to the server.</summary>
    public static string Proxy => _proxy.Value;

    static string Start()
    {
        // Port 0 lets the system choose a free port; stopping the listener releases it so the
        // server can bind it.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "Server"))) root = Path.GetDirectoryName(root);
        var server = Process.Start(new ProcessStartInfo("dotnet",
            $"{Path.Combine(root, "stubs", "Server", "bin", "Debug", "net10.0", "Server.dll")} --urls http://127.0.0.1:{port}")
        { RedirectStandardOutput = true });
        AppDomain.CurrentDomain.ProcessExit += (_, _) => server.Kill();
        using var client = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            // Connection failures arrive from .Result wrapped in an AggregateException, so each
            // one costs a 100 ms sleep and another try, while a success ends the loop.
            try { client.GetAsync($"http://127.0.0.1:{port}/").Result.EnsureSuccessStatusCode(); break; }
            catch (AggregateException) { Thread.Sleep(100); }
        }
        // Returned whether or not the server ever answered the polls.
        return $"http://127.0.0.1:{port}";
    }
}
