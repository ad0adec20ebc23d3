// SQL Server stand-in: reads its settings and serves each TDS connection on its own thread.
using System.Net;
using System.Net.Sockets;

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
}
