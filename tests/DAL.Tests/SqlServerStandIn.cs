using System;
using System.Diagnostics;
using System.IO;
using DAL;

namespace DAL.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port with the shipped T-SQL schema, a fresh
    /// database for each test, and points SQLHelper at it.
    /// </summary>
    public abstract class SqlServerStandIn : IDisposable
    {
        private readonly Process server;

        protected SqlServerStandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            server = Process.Start(new ProcessStartInfo("mono", "SqlServer.exe 0 Schema.MSSQL.sql")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line = server.StandardOutput.ReadLine() ?? "";
            if (!line.StartsWith("listening on 127.0.0.1:"))
                throw new InvalidOperationException("the SQL Server stand-in did not start");
            SQLHelper.connStr = "Data Source=127.0.0.1," + line.Substring(line.LastIndexOf(':') + 1) + ";Initial Catalog=TMeasure;User ID=sa;Password=sa";
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
