// Stand-in for SQL Server, for DAL's tests and example only: SQL Server can't be had on these
// machines. It listens on 127.0.0.1 and speaks just the part of TDS 7.4 that Mono's SqlClient
// sends for DAL (pre-login without TLS, login, SQL batches, RPC calls, bulk load, attention). The
// statements run, one request at a time, on one in-memory SQLite database that lives as long as
// the process, after Database translates the few T-SQL forms that DAL sends.
//
// Usage: mono SqlServer.exe <port> <T-SQL schema file>     (port 0 takes a free port)
// It prints "listening on 127.0.0.1:<port>" once it accepts connections.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServer.exe <port> <schema.sql>");
                return 2;
            }
            Database db = new Database(File.ReadAllText(args[1]));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, db).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
