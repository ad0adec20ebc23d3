// Stand-in for the CEP web service (the address lookup by postal code that WebApi/GetCep calls): an HttpListener that
// answers GET .../api/cep/{cep} with the address of that CEP from its data file ceps.txt, in JSON with the fields the
// site's WebApiController.Endereco reads, or 404 when the file has no such CEP.
using System.Net;
using System.Text;
using System.Text.Json;

namespace CepStandIn;

static class Program
{
    static void Main(string[] args)
    {
        string prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8096/";
        string arquivo = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "ceps.txt");
        var listener = new HttpListener();
        listener.Prefixes.Add(prefixo);
        listener.Start();
        Console.WriteLine($"CEP stand-in listening on {prefixo} (data: {arquivo})");
        while (true)
        {
            var contexto = listener.GetContext();
            string caminho = contexto.Request.Url.AbsolutePath.TrimEnd('/');
            int i = caminho.LastIndexOf("/api/cep/", StringComparison.OrdinalIgnoreCase);
            string cep = i < 0 ? "" : new string(caminho.Substring(i + 9).Where(char.IsDigit).ToArray());
            // read on every request, so a change to the data file shows at once
            string[] campos = { "Cep", "Logradouro", "Bairro", "Cidade", "Uf", "CodLocalizacao" };
            var endereco = File.ReadAllLines(arquivo).Where(l => !l.StartsWith("#") && l.Contains(';')).Select(l => l.Split(';'))
                .Where(v => cep.Length == 8 && v[0].Replace("-", "") == cep).Select(v => campos.Zip(v).ToDictionary(c => c.First, c => c.Second)).FirstOrDefault();
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {caminho} {(endereco == null ? 404 : 200)}");
            var bytes = Encoding.UTF8.GetBytes(endereco == null ? "{\"Message\":\"CEP não encontrado\"}" : JsonSerializer.Serialize(endereco));
            contexto.Response.StatusCode = endereco == null ? 404 : 200;
            contexto.Response.ContentType = "application/json; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes);
            contexto.Response.Close();
        }
    }
}
