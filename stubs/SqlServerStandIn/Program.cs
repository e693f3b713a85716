// Stand-in for SQL Server: starts the TDS server of TdsServer.cs on 127.0.0.1 and runs until stopped.
// Usage: dotnet run --project stubs/SqlServerStandIn -- PORT DATABASE_FILE SCHEMA_SCRIPT
using System;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port + ", database " + args[1]);
            server.Run();
        }
    }
}
