// SQL Server stand-in: reads its settings and serves each TDS connection on its own thread (or, given script=, loads a T-SQL file through it).
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Program
{
    static readonly Dictionary<string, string> settings = new(StringComparer.OrdinalIgnoreCase);

    public static string Setting(string key) => settings[key];
    public static bool Trace => settings.TryGetValue("trace", out var t) && t == "1";

    static void Main(string[] args)
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "SqlServer.settings")).Concat(args))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#")) settings[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
        if (settings.TryGetValue("script", out var script)) { Environment.Exit(Script(script, settings["database"])); return; }
        var listener = new TcpListener(IPAddress.Parse(Setting("listen")), int.Parse(Setting("port")));
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on {Setting("listen")}:{Setting("port")}, PostgreSQL at {Setting("pg_host")}:{Setting("pg_port")}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    // script=FILE database=NAME: (re)creates the database and runs the T-SQL file on it through the stand-in that
    // listens, batch by batch (a batch ends at a line GO), as sqlcmd does on SQL Server.
    static int Script(string file, string db)
    {
        string Conexao(string banco) => $"Data Source={Setting("listen")},{Setting("port")};Initial Catalog={banco};User ID=sa;Password=sa;Pooling=false";
        try
        {
            using (var master = new SqlConnection(Conexao("master")))
            {
                master.Open();
                new SqlCommand($"DROP DATABASE IF EXISTS [{db}]", master).ExecuteNonQuery();
                new SqlCommand($"CREATE DATABASE [{db}]", master).ExecuteNonQuery();
            }
            using var cn = new SqlConnection(Conexao(db));
            cn.Open();
            foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim() != "") new SqlCommand(batch, cn).ExecuteNonQuery();
            Console.WriteLine($"{file} loaded into database {db}");
            return 0;
        }
        catch (SqlException e)
        {
            Console.Error.WriteLine($"{file}: {e.Message}");
            return 1;
        }
    }
}
