/*
 * Reads listen and port from stubs/SqlServer/SqlServer.settings. If no TCP connection succeeds
 * there, it starts the newest built SqlServer.dll with dotnet and polls until the server listens
 * or 30 seconds pass. It then sets the connection string to the SqlServerTests catalog.
 * StandInCollection shares one instance across every class in the StandIn collection, and Dispose
 * stops only a process this fixture started.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SqlServer.Tests
{
    // Connects to the SQL Server stand-in at the address its settings file names, starting it from its build
    // output when nothing listens there yet (PostgreSQL must be running: stubs/SqlServer/start.sh starts both).
    public class StandInFixture : IDisposable
    {
        public readonly string ConnectionString;
        /// <summary>
        /// Stays null when something already listened, so Dispose leaves that process alone.
        /// </summary>
        private readonly Process processo;

        public StandInFixture()
        {
            var raiz = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(raiz.FullName, "Sistema.slnx"))) raiz = raiz.Parent;
            var pasta = Path.Combine(raiz.FullName, "stubs", "SqlServer");
            var ajustes = File.ReadAllLines(Path.Combine(pasta, "SqlServer.settings"))
                .Where(l => l.Contains("=") && !l.StartsWith("#"))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            string endereco = ajustes["listen"], porta = ajustes["port"];
            if (!Escutando(endereco, int.Parse(porta)))
            {
                // Looks in the Release and Debug outputs and takes whichever file was written most
                // recently.
                var dll = new[] { "Release", "Debug" }.Select(c => Path.Combine(pasta, "bin", c, "net10.0", "SqlServer.dll"))
                    .Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                if (dll == null) throw new InvalidOperationException("The SQL Server stand-in is not built: run stubs/SqlServer/start.sh");
                // The path is quoted so spaces in it reach dotnet as one argument.
                processo = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\"") { UseShellExecute = false });
                // Polls up to 60 times at 500 ms, about 30 seconds. If the server never listens,
                // construction still finishes and the first connection fails instead.
                for (int i = 0; i < 60 && !Escutando(endereco, int.Parse(porta)); i++) Thread.Sleep(500);
            }
            // Language=Portuguese sets the session language the server uses for that connection.
            ConnectionString = "Data Source=" + endereco + "," + porta + ";Initial Catalog=SqlServerTests;User ID=sa;Password=sa;Language=Portuguese";
        }

        private static bool Escutando(string endereco, int porta)
        {
            // Success means a TCP connect worked. A SocketException means nothing listens, and
            // other exceptions propagate.
            try { using (new TcpClient(endereco, porta)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Takes no parameters and opens a fresh connection for each call.
        /// </summary>
        public void Executa(string sql)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Open();
                new SqlCommand(sql, cn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // The HasExited check avoids killing a process that already ended.
            if (processo != null && !processo.HasExited) processo.Kill();
        }
    }

    /// <summary>
    /// xUnit creates one StandInFixture for all classes marked with Collection("StandIn") and
    /// disposes it after they finish.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }
}
