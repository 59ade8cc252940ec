using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KGnTrecaBD;
using Xunit;

/// <summary>Runs the stand-in server from stubs/ under Mono on a free localhost port, user ana:secret.</summary>
public sealed class Server : IDisposable
{
    public readonly int Port = FreePort();
    readonly List<string> log = new List<string>();
    Process process;

    public Server()
    {
        Start();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Start()
    {
        lock (log)
            log.Clear();
        var testBin = new DirectoryInfo(AppContext.BaseDirectory);
        string exe = Path.Combine(testBin.Parent.Parent.Parent.Parent.FullName, "stubs/KGnTrecaServer/bin", testBin.Parent.Name, "net48/KGnTrecaServer.exe");
        process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " ana:secret") { RedirectStandardOutput = true });
        process.OutputDataReceived += (sender, line) => { lock (log) log.Add(line.Data); };
        process.BeginOutputReadLine();
        WaitFor("Listening on");
    }

    public void Stop()
    {
        process.Kill();
        process.WaitForExit();
    }

    /// <summary>Waits for a line of the server's call log that holds text.</summary>
    public void WaitFor(string text)
    {
        for (int i = 0; i < 100; i++)
        {
            lock (log)
                if (log.Exists(line => line != null && line.Contains(text)))
                    return;
            Thread.Sleep(100);
        }
        Assert.Fail("The server did not log " + text);
    }

    /// <summary>A client of the server, or of whatever listens on port in front of it.</summary>
    public KGnTreca Client(int? port = null)
    {
        var client = new KGnTreca();
        client.Set_Appserver("localhost:" + (port ?? Port), "KGnTreca");
        return client;
    }

    public KGnTreca LoggedIn(int? port = null)
    {
        KGnTreca client = Client(port);
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out _, out _));
        return client;
    }

    /// <summary>
    /// A logged-in client whose channel runs through a Relay that then holds back the server's
    /// replies, with a one-second call timeout: each call times out after the server did its work.
    /// </summary>
    public KGnTreca Stalled()
    {
        var relay = new Relay(Port);
        KGnTreca client = LoggedIn(relay.Port);
        var channel = (IContextChannel)typeof(KGnTreca).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        channel.OperationTimeout = TimeSpan.FromSeconds(1);
        relay.Stall();
        return client;
    }

    public void Dispose()
    {
        Stop();
    }
}

/// <summary>
/// Relays localhost connections to the server. After Stall, the server's replies on the
/// connections open then are held back, as on a network that stops answering.
/// </summary>
public sealed class Relay
{
    public readonly int Port = Server.FreePort();
    int connections, stalled;

    public Relay(int serverPort)
    {
        var listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                var server = new TcpClient("localhost", serverPort);
                _ = client.GetStream().CopyToAsync(server.GetStream()).ContinueWith(copy => server.Close());
                _ = Replies(server.GetStream(), client.GetStream(), ++connections);
            }
        });
    }

    async Task Replies(NetworkStream from, NetworkStream to, int connection)
    {
        byte[] buffer = new byte[65536];
        int read;
        while ((read = await from.ReadAsync(buffer)) > 0)
            if (connection > stalled)
                await to.WriteAsync(buffer.AsMemory(0, read));
        to.Close();
    }

    public void Stall()
    {
        stalled = connections;
    }
}
