// Stand-in for DevExpress printing exports: plain text laid out as PDF, RTF, MHT or PNG.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace DevExpress.Comum
{
    /// <summary>
    /// Turns export text into file bytes for the export stubs, where the library's exports render
    /// the laid-out control with its styles. Here the PDF is plain Courier text split into A4 pages
    /// of 74 lines, with each line cut at 108 characters. The RTF is Courier New with one paragraph
    /// per line, the MHT is one base64 HTML part, and the PNG is the whole text drawn once on a
    /// white bitmap.
    /// </summary>
    internal static class Documento
    {
        const int LinhasPorPagina = 74, ColunasPorLinha = 108;

        public static void Gravar(Stream destino, string texto)
        {
            var bytes = new UTF8Encoding(true).GetBytes(texto);
            destino.Write(bytes, 0, bytes.Length);
        }

        static List<string> Linhas(string texto, int largura)
        {
            var linhas = new List<string>();
            foreach (var l in texto.Replace("\r\n", "\n").Split('\n'))
            {
                var resto = l;
                do
                {
                    linhas.Add(resto.Length > largura ? resto.Substring(0, largura) : resto);
                    resto = resto.Length > largura ? resto.Substring(largura) : "";
                } while (resto.Length > 0);
            }
            return linhas;
        }

        // PDF 1.4, A4, Courier 8pt, one text object per page.
        public static void Pdf(Stream destino, string texto)
        {
            var latin = Encoding.GetEncoding(1252);
            var paginas = Linhas(texto, ColunasPorLinha).Select((l, i) => new { l, i })
                .GroupBy(x => x.i / LinhasPorPagina, x => x.l).Select(g => g.ToList()).ToList();
            if (paginas.Count == 0) paginas.Add(new List<string>());
            var objetos = new List<string>();
            int n = paginas.Count;
            // 1 catalog, 2 pages, 3 font, then page/content pairs.
            objetos.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objetos.Add("<< /Type /Pages /Count " + n + " /Kids [" + string.Join(" ", Enumerable.Range(0, n).Select(i => (4 + 2 * i) + " 0 R")) + "] >>");
            objetos.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            foreach (var pagina in paginas)
            {
                var conteudo = new StringBuilder("BT /F1 8 Tf 10 TL 36 806 Td\n");
                foreach (var l in pagina)
                    conteudo.Append("(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                conteudo.Append("ET");
                int numero = objetos.Count + 1;
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (numero + 1) + " 0 R >>");
                objetos.Add("<< /Length " + latin.GetByteCount(conteudo.ToString()) + " >>\nstream\n" + conteudo + "\nendstream");
            }
            var saida = new MemoryStream();
            Action<string> escrever = s => { var b = latin.GetBytes(s); saida.Write(b, 0, b.Length); };
            escrever("%PDF-1.4\n");
            var posicoes = new List<long>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posicoes.Add(saida.Position);
                escrever((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            long xref = saida.Position;
            escrever("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var p in posicoes) escrever(p.ToString("0000000000") + " 00000 n \n");
            escrever("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            saida.WriteTo(destino);
        }

        public static void Rtf(Stream destino, string texto)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern Courier New;}}\f0\fs16 ");
            foreach (var l in Linhas(texto, int.MaxValue))
            {
                foreach (char c in l)
                    sb.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
                sb.Append("\\par\n");
            }
            sb.Append("}");
            var b = Encoding.ASCII.GetBytes(sb.ToString());
            destino.Write(b, 0, b.Length);
        }

        public static void Mht(Stream destino, string html)
        {
            string fronteira = "----=_Parte_" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            sb.Append("MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"" + fronteira + "\"; type=\"text/html\"\r\n\r\n");
            sb.Append("--" + fronteira + "\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(html), Base64FormattingOptions.InsertLineBreaks));
            sb.Append("\r\n--" + fronteira + "--\r\n");
            var b = Encoding.ASCII.GetBytes(sb.ToString());
            destino.Write(b, 0, b.Length);
        }

        public static void Png(Stream destino, string texto)
        {
            var linhas = Linhas(texto, int.MaxValue);
            using (var fonte = new Font(FontFamily.GenericMonospace, 9f))
            {
                SizeF tamanho;
                using (var medida = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(medida))
                    tamanho = g.MeasureString(string.Join("\n", linhas), fonte);
                using (var imagem = new Bitmap(Math.Max(1, (int)tamanho.Width + 20), Math.Max(1, (int)tamanho.Height + 20)))
                {
                    using (var g = Graphics.FromImage(imagem))
                    {
                        g.Clear(Color.White);
                        g.DrawString(string.Join("\n", linhas), fonte, Brushes.Black, 10, 10);
                    }
                    imagem.Save(destino, ImageFormat.Png);
                }
            }
        }
    }
}
