using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Implementations;
using CaltaVo.Contracts.SignalR.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace CaltaVo.Tests;

/// <summary>
/// Starts the stand-in backend on a free port of 127.0.0.1 for the tests that need it.
/// </summary>
public sealed class BackendFixture : IDisposable
{
    private readonly int _port;
    private Process _process = null!;

    public BackendFixture()
    {
        _port = FreePort();
        Url = $"http://127.0.0.1:{_port}";
        Start();
    }

    /// <summary>
    /// A port of 127.0.0.1 that nothing listens on.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Stops the backend, which drops every connection and forgets every session, and starts it
    /// again on the same port.
    /// </summary>
    public void Restart()
    {
        Dispose();
        Start();
    }

    /// <summary>
    /// Freezes the backend: its connections stay open and nothing answers until Resume.
    /// </summary>
    public void Pause() => Signal("STOP");

    public void Resume() => Signal("CONT");

    private void Signal(string name)
    {
        using var kill = Process.Start("kill", $"-{name} {_process.Id}")!;
        kill.WaitForExit();
    }

    private void Start()
    {
        var dll = typeof(BackendFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "StandInBackend").Value;
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {_port}") { UseShellExecute = false })!;

        using var http = new HttpClient();
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                if (http.GetStringAsync(Url + "/api/system/healthcheck").Result == "OK") break;
            }
            catch (AggregateException) when (DateTime.UtcNow < deadline)
            {
            }
            Thread.Sleep(200);
        }
    }

    public string Url { get; }

    public async Task<DesktopHubClient> Desktop(string hardwareHash)
    {
        var client = new DesktopHubClient(new HubConnectionBuilder()
            .WithUrl(Url + "/hubs/desktop", o => o.Headers[Headers.HardwareHash] = hardwareHash).Build());
        await client.StartAsync();
        return client;
    }

    public async Task<WebHubClient> Web()
    {
        var client = new WebHubClient(new HubConnectionBuilder().WithUrl(Url + "/hubs/web").Build());
        await client.StartAsync();
        return client;
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture>
{
}
