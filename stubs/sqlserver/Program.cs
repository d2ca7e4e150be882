// Stand-in for SQL Server: entry point. Usage: SqlServerStub <port> <schemaDir>; prints "ready <port>" when listening.
using System.Net;
using System.Net.Sockets;
using SqlServerStub;

if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: dotnet SqlServerStub.dll <port> <schemaDir>");
    return 2;
}
var engine = new Engine();
try
{
    engine.LoadSchema(args[1]);
}
catch (Exception e)
{
    Console.Error.WriteLine("schema error: " + e.Message);
    return 1;
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.Out.WriteLine($"ready {port}");
Console.Out.Flush();
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    var conn = new TdsConnection(client.GetStream(), engine);
    new Thread(() => { using (client) conn.Serve(); }) { IsBackground = true }.Start();
}
