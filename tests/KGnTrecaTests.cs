using System;
using System.Runtime.InteropServices;
using KGnTrecaBD;
using Xunit;

public class KGnTrecaTests : IClassFixture<Server>
{
    readonly Server server;

    public KGnTrecaTests(Server server)
    {
        this.server = server;
    }

    [Fact]
    public void LoginWithNoServerReturnsZeroAndTheConnectionError()
    {
        var client = new KGnTreca();
        client.Set_Appserver("localhost:" + Server.FreePort(), "KGnTreca");

        int result = client.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out string error);

        // With nothing listening on the free port, the login is expected to report the connection
        // failure through error, with 0 as both result and dataOut, rather than throw.
        Assert.Equal(0, result);
        Assert.Equal(0, dataOut);
        Assert.Contains("localhost", error);
    }

    [Fact]
    public void LoginGivesTheServersAnswer()
    {
        using KGnTreca client = server.Client();

        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out string error));
        Assert.Equal(new object[] { "ana" }, dataOut);
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "wrong" }, out _, out error));
        Assert.Equal("Wrong user or password", error);
    }

    [Fact]
    public void RecordsAreAppliedAndReadBack()
    {
        using KGnTreca client = server.LoggedIn();
        object ownerData = null;

        object result = client.AS_ApplyUpdates("Records", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out int errorCount, ref ownerData);
        Assert.Equal(DBNull.Value, result);
        Assert.Equal(0, errorCount);
        result = client.AS_ApplyUpdates("Records", new object[] { "not a row" }, -1, out errorCount, ref ownerData);
        Assert.Equal(new object[] { "not a row" }, result);
        Assert.Equal(1, errorCount);
        // A timeout after the server applied the delta is reported, not sent again.
        using (KGnTreca stalled = server.Stalled())
            Assert.EndsWith(ServerRestartTests.LogInAgain, Assert.Throws<COMException>(() => stalled.AS_ApplyUpdates("Records", new object[] { new object[] { 3, "c" } }, -1, out _, ref ownerData)).Message);

        object parameters = DBNull.Value;
        object records = client.AS_GetRecords("Records", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
        // Row 3 came from the stalled client; finding it exactly once shows the server applied the
        // timed-out delta and it was not sent again.
        Assert.Equal(new object[] { new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" } }, records);
        Assert.Equal(3, recsOut);
        Assert.Equal("", parameters);
    }

    [Fact]
    public void OtherProviderCallsReachTheServer()
    {
        using KGnTreca client = server.LoggedIn();
        object ownerData = null;
        client.AS_ApplyUpdates("Other", new object[] { new object[] { 7, "seven" } }, -1, out _, ref ownerData);

        // Contains rather than equality, because every session and test on this server shares the
        // provider list.
        Assert.Contains("Other", ((string)client.AS_GetProviderNames()).Split(','));
        Assert.Equal(1, client.AS_GetParams("Other", ref ownerData));
        Assert.Equal(new object[] { 7, "seven" }, client.AS_RowRequest("Other", 7, 0, ref ownerData));
        Assert.Equal(new object[] { "" }, client.AS_DataRequest("Other", DBNull.Value));
        object parameters = "p";
        client.AS_Execute("Other", "refresh", ref parameters, ref ownerData);
        // AS_Execute returns nothing, so the check is the server's log line for the call.
        server.WaitFor("AS_Execute Other refresh p");
    }

    [Fact]
    public void GenericSendsDBNullAsOneEmptyString()
    {
        using KGnTreca client = server.LoggedIn();
        Assert.Equal(1, client.Generic(DBNull.Value, out object dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidorGivesTheServersDate()
    {
        using KGnTreca client = server.LoggedIn();
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void AsignaEmpresaAndActualizarSalidasReachTheServer()
    {
        using KGnTreca client = server.LoggedIn();
        client.AsignaEmpresa(new object[] { "ACME" });
        client.ActualizarSalidas("NOM01");
        // The log line begins with user@company, so a match shows AsignaEmpresa set the company on
        // the same session that logged in as ana.
        server.WaitFor("ana@ACME ActualizarSalidas NOM01");
    }

    [Fact]
    public void BuscarPathProgramaArregloGivesTheServersPaths()
    {
        using KGnTreca client = server.LoggedIn();
        client.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "-x", "A", "42", out object dataOut);
        Assert.Equal(new object[] { "NOM01.exe -x A 42" }, dataOut);
    }

    [Fact]
    public void GenerarRMTGivesTheServersResult()
    {
        using KGnTreca client = server.LoggedIn();
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void EjecutarSQLGivesTheServersResultOrError()
    {
        using KGnTreca client = server.LoggedIn();
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out string error));
        Assert.Equal(new object[] { "select 1" }, dataOut);
        Assert.Equal("", error);
        Assert.Equal(1, client.EjecutarSQL(new object[] { " " }, out _, out error));
        Assert.Equal("The SQL statement is blank", error);
        // A timeout after the server ran the statement is reported, not run again.
        using KGnTreca stalled = server.Stalled();
        Assert.EndsWith(ServerRestartTests.LogInAgain, Assert.Throws<COMException>(() => stalled.EjecutarSQL(new object[] { "insert" }, out _, out _)).Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        KGnTreca client = server.LoggedIn();
        client.Dispose();
        // After Dispose, the call is expected to fail with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void ServiceErrorBecomesCOMException()
    {
        using KGnTreca client = server.Client();
        Assert.Equal("The session is not logged in", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void InputThatIsNotAnArray()
    {
        using KGnTreca client = server.LoggedIn();
        // A non-array input is expected to throw InvalidCastException from AS_DataRequest but a
        // COMException from ProgramLogin.
        Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Other", 5));
        Assert.Throws<COMException>(() => client.ProgramLogin(5, out _, out _));
    }
}

public class ServerRestartTests
{
    public const string LogInAgain = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

    [Fact]
    public void ReconnectRebuildsTheChannelAndReplaysTheLogin()
    {
        using var server = new Server();
        using KGnTreca client = server.LoggedIn();
        object ownerData = null, parameters = DBNull.Value;

        server.Stop();
        server.Start();
        // The first call after the restart fails with LogInAgain; the next one runs against a
        // server that kept no rows, so it is expected to succeed with an empty array.
        Assert.EndsWith(LogInAgain, Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        Assert.Equal(new object[0], client.AS_GetRecords("Restart", -1, out _, 0, null, ref parameters, ref ownerData));
        server.Stop();
        server.Start();
        // After the second restart, EjecutarSQL is expected to return 0 with no LogInAgain failure
        // before it.
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out _, out _));
    }

    [Fact]
    public void DisposeAbortsAFaultedChannel()
    {
        using var server = new Server();
        KGnTreca client = server.LoggedIn();
        server.Stop();
        // The first failed call leaves the channel open; the second faults it.
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        // The test passes only if Dispose returns without throwing on the faulted channel.
        client.Dispose();
    }
}
