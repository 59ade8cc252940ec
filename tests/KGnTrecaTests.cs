using System.Net;
using System.Net.Sockets;
using KGnTrecaBD;
using Xunit;

public class KGnTrecaTests
{
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void LoginWithNoServerReturnsZeroAndTheConnectionError()
    {
        var client = new KGnTreca();
        client.Set_Appserver("localhost:" + FreePort(), "KGnTreca");

        int result = client.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out string error);

        Assert.Equal(0, result);
        Assert.Equal(0, dataOut);
        Assert.Contains("localhost", error);
    }
}
