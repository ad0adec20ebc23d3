// Stand-in for Neodynamic.SDK.Web (WebClientPrint): a client print job (the printer, then the raw commands or file) is written
// to the folder of the setting PastaImpressaoCliente, as the client's print service would receive it, and sent to the browser.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Neodynamic.SDK.Web
{
    public abstract class ClientPrinter
    {
        internal abstract string Nome { get; }
    }

    public class DefaultPrinter : ClientPrinter
    {
        internal override string Nome { get { return ""; } }
    }

    public class InstalledPrinter : ClientPrinter
    {
        readonly string printerName;

        public InstalledPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        internal override string Nome { get { return printerName; } }
    }

    public class PrintFile
    {
        internal readonly string Caminho, NomeArquivo;

        public PrintFile(string filePath, string fileName)
        {
            Caminho = filePath;
            NomeArquivo = fileName;
        }
    }

    public class ClientPrintJob
    {
        public ClientPrinter ClientPrinter { get; set; }
        public PrintFile PrintFile { get; set; }
        public string PrinterCommands { get; set; }
        public bool FormatHexValues { get; set; }

        // Job file: a header ("printer:", then "file:" for a file job), a blank line, then the raw
        // bytes to send to the printer. With FormatHexValues, "0xHH" in the commands is that byte.
        internal byte[] Conteudo()
        {
            byte[] dados;
            var cabecalho = new StringBuilder("printer: " + (ClientPrinter == null ? "" : ClientPrinter.Nome) + "\n");
            if (PrintFile != null)
            {
                cabecalho.Append("file: " + PrintFile.NomeArquivo + "\n");
                dados = File.ReadAllBytes(PrintFile.Caminho);
            }
            else
            {
                string comandos = PrinterCommands ?? "";
                if (FormatHexValues)
                    comandos = Regex.Replace(comandos, "0x([0-9A-Fa-f]{2})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
                dados = Encoding.GetEncoding(28591).GetBytes(comandos);
            }
            var inicio = Encoding.UTF8.GetBytes(cabecalho + "\n");
            var conteudo = new byte[inicio.Length + dados.Length];
            inicio.CopyTo(conteudo, 0);
            dados.CopyTo(conteudo, inicio.Length);
            return conteudo;
        }

        static int contador;

        // The job file in the folder PastaImpressaoCliente (appSettings; relative to the site; default "impressao"),
        // named after the printer.
        internal string Gravar(byte[] conteudo)
        {
            string pasta = ConfigurationManager.AppSettings["PastaImpressaoCliente"];
            pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(pasta) ? "impressao" : pasta);
            Directory.CreateDirectory(pasta);
            string impressora = ClientPrinter == null || ClientPrinter.Nome == "" ? "padrao" : ClientPrinter.Nome;
            foreach (char c in Path.GetInvalidFileNameChars()) impressora = impressora.Replace(c, '_');
            string arquivo = Path.Combine(pasta, impressora + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" +
                System.Threading.Interlocked.Increment(ref contador) + ".wcpj");
            File.WriteAllBytes(arquivo, conteudo);
            return arquivo;
        }

        // Writes the job to the print folder and as the whole response; whatever the action writes afterwards is not sent.
        public void SendToClient(HttpResponse response)
        {
            var conteudo = Conteudo();
            Gravar(conteudo);
            response.Clear();
            response.ContentType = "application/octet-stream";
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + Guid.NewGuid().ToString("N") + ".wcpj\"");
            response.BinaryWrite(conteudo);
            response.Flush();
            response.SuppressContent = true;
        }
    }

    public static class WebClientPrint
    {
        // The page script: jsWebClientPrint.print(query) fetches the job from the given url.
        public static string CreateScript(string webClientPrintControllerAbsoluteURL)
        {
            string url = HttpUtility.JavaScriptStringEncode(webClientPrintControllerAbsoluteURL);
            return "<script type=\"text/javascript\">var jsWebClientPrint = { print: function (query) { " +
                   "window.location.href = '" + url + "' + ('" + url + "'.indexOf('?') < 0 ? '?' : '&') + (query || ''); } };</script>";
        }
    }
}
