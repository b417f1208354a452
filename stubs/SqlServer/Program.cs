// Stand-in for SQL Server, serving this library's own calls (see TdsServer): not part of the library.
// dotnet run --project stubs/SqlServer [port]: listens on 127.0.0.1, port 14330 unless given.
using SqlServerStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 14330;
using var server = new TdsServer(port);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
Thread.Sleep(Timeout.Infinite);
