// Stand-in for the NFe web service IxviniaServicoNFe: a plain SOAP 1.1 responder (HttpListener) for the operations
// ServiceNFe calls through IxviniaServicoNFeClient (BasicHttpBinding, RPC style). Each call's parts are read by name
// and handed to Sefaz, whose answer goes back as the operation's string result.
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace NFeServiceStandIn;

static class Program
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    const string Contrato = "http://IxviniaNFe.WebServices/IxviniaServicoNFe";

    static void Main(string[] args)
    {
        string prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8095/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefixo);
        listener.Start();
        Console.WriteLine($"NFe service stand-in listening on {prefixo}");
        var sefaz = new Sefaz();
        while (true)
        {
            var contexto = listener.GetContext();
            string operacao = null, resposta;
            int status = 200;
            try
            {
                var corpo = XDocument.Load(contexto.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                operacao = corpo.Name.LocalName;
                var partes = corpo.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                string resultado = sefaz.Executar(operacao, partes);
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {operacao}");
                resposta = Envelope(new XElement(XName.Get(operacao + "Response", Contrato), new XElement(XName.Get(operacao + "Result", Contrato), resultado)));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {operacao}: {ex.Message}");
                status = 500;
                resposta = Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Server"), new XElement("faultstring", ex.Message)));
            }
            var bytes = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes);
            contexto.Response.Close();
        }
    }

    static string Envelope(XElement conteudo) =>
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", conteudo)).ToString(SaveOptions.DisableFormatting);
}
