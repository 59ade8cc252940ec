// Plays the COM client's part (there is no COM on Linux): creates KGnTreca and calls it.
// dotnet run --project example -- HOST:PORT USER PASSWORD
using System;
using KGnTrecaBD;

using (KGnTreca client = new KGnTreca())
{
    client.Set_Appserver(args[0], "KGnTreca");
    int result = client.ProgramLogin(new object[] { args[1], args[2] }, out object dataOut, out string error);
    Console.WriteLine("ProgramLogin: " + result + " " + error);
    if (result != 0 || error != "")
        return 1;

    Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());

    object ownerData = null;
    object delta = new object[] { new object[] { 1, "first row" }, new object[] { 2, "second row" } };
    client.AS_ApplyUpdates("Example", delta, -1, out int errorCount, ref ownerData);
    Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");

    object parameters = DBNull.Value;
    object records = client.AS_GetRecords("Example", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
    Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
    foreach (object[] row in (object[])records)
        Console.WriteLine("  " + string.Join(", ", row));
}
return 0;
