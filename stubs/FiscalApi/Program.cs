// Fiscal API stand-in: the web service BrilaNex calls in web mode (CentralSAT FactoryAPI.executaConsulta), on 127.0.0.1.
// POST {EnderecoAPI}/Api/Fiscal/api/fiscal/sat/ExecuteQuery runs Query with Param as parameters on the web ERP database
// of the token and answers the same object with the rows in dt; .../GetConfiguracao answers xmlConfiguracao from
// SatConfiguracoes (Nome, IdEmpresa). 200 on success, 407 for a token its settings don't list, 500 with Retorno.Mensagem
// when the query fails, 404 for any other route.
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FiscalApiStandIn;

static class Program
{
    static readonly Dictionary<string, string> settings = new(StringComparer.OrdinalIgnoreCase);
    const string Rota = "/Api/Fiscal/api/fiscal/sat/";

    static void Main(string[] args)
    {
        foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "FiscalApi.settings")).Concat(args))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#")) settings[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://{settings["listen"]}:{settings["port"]}/");
        listener.Start();
        Console.WriteLine($"Fiscal API stand-in listening on {settings["listen"]}:{settings["port"]}, SQL Server at {settings["server"]}");
        while (true)
        {
            var ctx = listener.GetContext();
            Task.Run(() => Atende(ctx));
        }
    }

    static void Atende(HttpListenerContext ctx)
    {
        int status = 200;
        JObject corpo = null;
        string metodo = ctx.Request.Url.AbsolutePath;
        try
        {
            metodo = metodo.StartsWith(Rota, StringComparison.OrdinalIgnoreCase) && ctx.Request.HttpMethod == "POST" ? metodo[Rota.Length..] : "";
            if (!metodo.Equals("ExecuteQuery", StringComparison.OrdinalIgnoreCase) && !metodo.Equals("GetConfiguracao", StringComparison.OrdinalIgnoreCase))
                status = 404;
            else
            {
                using (var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    corpo = JObject.Parse(leitor.ReadToEnd());
                if (!settings.TryGetValue("token." + (string)corpo["Token"], out var banco))
                {
                    status = 407;
                    corpo["Retorno"] = Retorno(false, "Token de acesso não autorizado");
                }
                else
                {
                    using var cn = new SqlConnection($"Data Source={settings["server"]};Initial Catalog={banco};User ID={settings["user"]};Password={settings["password"]};Pooling=false");
                    cn.Open();
                    if (metodo.Equals("ExecuteQuery", StringComparison.OrdinalIgnoreCase))
                    {
                        var cmd = new SqlCommand((string)corpo["Query"], cn);
                        if (corpo["Param"] is JObject param)
                            foreach (var p in param.Properties())
                                cmd.Parameters.AddWithValue("@" + p.Name, p.Value.Type == JTokenType.Null ? DBNull.Value : ((JValue)p.Value).Value);
                        var dt = new DataTable();
                        new SqlDataAdapter(cmd).Fill(dt);
                        corpo["dt"] = JToken.FromObject(dt);
                        corpo["Retorno"] = Retorno(true, "");
                    }
                    else
                    {
                        var cmd = new SqlCommand("SELECT Configuracao FROM SatConfiguracoes WHERE Nome = @Nome AND IdEmpresa = @IdEmpresa", cn);
                        cmd.Parameters.AddWithValue("@Nome", (string)corpo["Nome"] ?? "");
                        cmd.Parameters.AddWithValue("@IdEmpresa", (int)corpo["IdEmpresa"]);
                        var conf = cmd.ExecuteScalar();
                        corpo["xmlConfiguracao"] = conf as string;
                        corpo["Retorno"] = conf == null ? Retorno(false, "Configuração " + corpo["Nome"] + " não encontrada") : Retorno(true, "");
                    }
                }
            }
        }
        catch (Exception e)
        {
            status = 500;
            corpo ??= new JObject();
            corpo["Retorno"] = Retorno(false, e.Message);
        }
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {status} {metodo} {(string)corpo?["Retorno"]?["Mensagem"]}");
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        var bytes = Encoding.UTF8.GetBytes(status == 404 ? "" : corpo.ToString(Formatting.None));
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    static JObject Retorno(bool sucesso, string mensagem) => new() { ["Sucesso"] = sucesso, ["Mensagem"] = mensagem };
}
