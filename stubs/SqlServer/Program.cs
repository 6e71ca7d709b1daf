// Stand-in for SQL Server, used because no SQL Server can run on these machines.
// Listens for TDS on 127.0.0.1 and runs every request on PostgreSQL (see README.md).
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServerStandIn;

int port = 1433;
string pg = "Host=127.0.0.1;Port=5432";
for (int i = 0; i < args.Length; i += 2)
{
    if (i + 1 < args.Length && args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (i + 1 < args.Length && args[i] == "--pg") pg = args[i + 1];
    else
    {
        Console.Error.WriteLine("usage: SqlServer [--port 1433] [--pg \"Host=127.0.0.1;Port=5432\"]");
        return 2;
    }
}

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, running on PostgreSQL at {pg}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    client.NoDelay = true;
    _ = Task.Run(() => new Session(client, pg).Run());
}
