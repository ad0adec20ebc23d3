// Stand-in for the XtraReports document engine: lays the bound DataSet out as its layout describes it (a header, the rows
// of the detail band's columns, the report footer's totals) and writes that document as HTML, text, CSV or a spreadsheet.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DevExpress.Comum;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace DevExpress.XtraReports.UI
{
    internal class TabelaRelatorio
    {
        public string Nome;
        public List<string> Colunas = new List<string>();
        public List<string> Formatos = new List<string>();
        public List<object[]> Linhas = new List<object[]>();
        public object[] Totais;
        public string[] FormatosTotais;
        public string RotuloTotal = "Total:";

        public string Texto(int coluna, object valor, bool total)
        {
            string formato = total ? FormatosTotais[coluna] : Formatos[coluna];
            if (valor == null || valor == DBNull.Value) return "";
            if (string.IsNullOrEmpty(formato)) return Tabela.Valor(valor);
            try { return string.Format(CultureInfo.CurrentCulture, formato, valor); }
            catch (FormatException) { return Tabela.Valor(valor); }
        }

        public string[] LinhaTotais()
        {
            var linha = Totais.Select((v, i) => Texto(i, v, true)).ToArray();
            if (linha.Length > 0 && !string.IsNullOrEmpty(RotuloTotal))
                linha[0] = linha[0].Length == 0 ? RotuloTotal : RotuloTotal + " " + linha[0];
            return linha;
        }
    }

    internal class DocumentoRelatorio
    {
        public string Titulo;
        public List<string> Cabecalho = new List<string>();
        public List<TabelaRelatorio> Tabelas = new List<TabelaRelatorio>();

        static readonly string[] BandasCabecalho = { "TopMarginBand", "ReportHeaderBand", "PageHeaderBand", "GroupHeaderBand" };
        static readonly string[] BandasRodape = { "ReportFooterBand", "GroupFooterBand", "PageFooterBand", "BottomMarginBand" };

        class Controle
        {
            public string Texto, Tabela, Coluna, Formato, Funcao, FormatoResumo, Tipo, Info;
        }

        /// <summary>
        /// Only the control type, Text, PageInfo, the Text data binding and Summary are read.
        /// Positions, sizes, fonts and styles in the layout are ignored, unlike XtraReports, which
        /// places each control where the layout puts it.
        /// </summary>
        static List<Controle> Controles(XElement banda)
        {
            return banda.Descendants().Where(e => e.Attribute("ControlType") != null && e.Attribute("ControlType").Value.StartsWith("XR")).Select(e =>
            {
                var ligacao = e.Element("DataBindings") == null ? null : e.Element("DataBindings").Elements().FirstOrDefault(b => (string)b.Attribute("PropertyName") == "Text");
                var membro = ligacao == null ? null : (string)ligacao.Attribute("DataMember");
                var resumo = e.Element("Summary");
                int ponto = membro == null ? -1 : membro.LastIndexOf('.');
                return new Controle
                {
                    Tipo = (string)e.Attribute("ControlType"),
                    Texto = (string)e.Attribute("Text"),
                    Info = (string)e.Attribute("PageInfo"),
                    Formato = ligacao == null ? (string)e.Attribute("Format") : (string)ligacao.Attribute("FormatString"),
                    Tabela = ponto < 0 ? null : membro.Substring(0, ponto),
                    Coluna = membro == null ? null : membro.Substring(ponto + 1),
                    Funcao = resumo == null ? null : (string)resumo.Attribute("Func") ?? "Sum",
                    FormatoResumo = resumo == null ? null : (string)resumo.Attribute("FormatString")
                };
            }).ToList();
        }

        static IEnumerable<XElement> Bandas(XDocument layout, string[] tipos)
        {
            if (layout == null || layout.Root.Element("Bands") == null) return new XElement[0];
            return layout.Root.Element("Bands").Elements().Where(b => tipos.Contains((string)b.Attribute("ControlType")));
        }

        static bool Numerica(DataColumn c)
        {
            return c.DataType == typeof(decimal) || c.DataType == typeof(double) || c.DataType == typeof(float);
        }

        static object Resumir(string funcao, DataTable dt, string coluna)
        {
            var linhas = dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            if (funcao == "Count" || coluna == null || !dt.Columns.Contains(coluna)) return linhas.Count;
            var valores = linhas.Select(r => r[coluna]).Where(v => v != DBNull.Value).ToList();
            var numeros = valores.Where(v => v is IConvertible && !(v is string) && !(v is DateTime) && !(v is bool)).Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
            switch (funcao)
            {
                case "Avg": return numeros.Count == 0 ? (object)null : numeros.Average();
                case "Min": return valores.Count == 0 ? null : valores.Min();
                case "Max": return valores.Count == 0 ? null : valores.Max();
                case "DCount": return valores.Distinct().Count();
                // Any other function, such as Median or StdDev, falls through to a sum here,
                // whereas XtraReports computes it. Avg and Sum also skip values that are strings,
                // dates or booleans.
                default: return numeros.Sum();
            }
        }

        // A layout whose detail band binds no column shows every table of the data with a count and the sums of its
        // decimal columns; otherwise the bound columns of each bound table, with the footer's summaries as totals.
        public static DocumentoRelatorio Montar(XDocument layout, string nome, object dados)
        {
            var ds = dados as DataSet;
            if (ds == null)
            {
                ds = new DataSet();
                if (dados is DataTable) ds.Tables.Add(((DataTable)dados).Copy());
            }
            var doc = new DocumentoRelatorio { Titulo = layout == null ? nome : (string)layout.Root.Attribute("DisplayName") ?? nome };
            var detalhe = Bandas(layout, new[] { "DetailBand" }).SelectMany(Controles).Where(c => c.Coluna != null && c.Funcao == null && c.Tabela != null && ds.Tables.Contains(c.Tabela)).ToList();
            var colunasLigadas = new HashSet<string>(detalhe.Select(c => c.Coluna), StringComparer.OrdinalIgnoreCase);
            foreach (var c in Bandas(layout, BandasCabecalho).SelectMany(Controles))
            {
                // Of the PageInfo kinds only DateTime yields text, so page numbers, which
                // XtraReports prints, are dropped. A bound control shows the value of the first
                // row.
                string texto = c.Info == "DateTime" ? string.Format(CultureInfo.CurrentCulture, string.IsNullOrEmpty(c.Formato) ? "{0}" : c.Formato, DateTime.Now)
                    : c.Coluna != null && c.Tabela != null && ds.Tables.Contains(c.Tabela) && ds.Tables[c.Tabela].Rows.Count > 0 && ds.Tables[c.Tabela].Columns.Contains(c.Coluna)
                    ? Tabela.Valor(ds.Tables[c.Tabela].Rows[0][c.Coluna]) : c.Tipo == "XRLabel" && c.Coluna == null ? c.Texto : null;
                // A text equal to the title or to a bound column's name is left out, as the
                // table's heading row shows it. All header bands print once at the top rather than
                // on each page or group.
                if (!string.IsNullOrEmpty(texto) && texto != doc.Titulo && !colunasLigadas.Contains(texto)) doc.Cabecalho.Add(texto);
            }
            var rodape = Bandas(layout, BandasRodape).SelectMany(Controles).ToList();
            // With no bound detail column, every table is dumped with all its columns, and numeric
            // ones are summed in "{0:n2}". The first column's total becomes the row count when
            // that column is not numeric. The real engine would print only what the bands hold.
            if (detalhe.Count == 0)
            {
                foreach (DataTable dt in ds.Tables)
                {
                    if (dt.Columns.Count == 0) continue;
                    var t = new TabelaRelatorio { Nome = dt.TableName };
                    foreach (DataColumn c in dt.Columns)
                    {
                        t.Colunas.Add(c.ColumnName);
                        t.Formatos.Add(Numerica(c) ? "{0:n2}" : c.DataType == typeof(DateTime) ? "{0:d}" : null);
                    }
                    t.Linhas.AddRange(dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => r.ItemArray));
                    t.Totais = dt.Columns.Cast<DataColumn>().Select(c => Numerica(c) ? Resumir("Sum", dt, c.ColumnName) : null).ToArray();
                    t.Totais[0] = t.Totais[0] ?? t.Linhas.Count;
                    t.FormatosTotais = dt.Columns.Cast<DataColumn>().Select((c, i) => Numerica(c) ? "{0:n2}" : i == 0 ? "{0}" : null).ToArray();
                    doc.Tabelas.Add(t);
                }
                return doc;
            }
            foreach (var grupo in detalhe.GroupBy(c => c.Tabela))
            {
                var dt = ds.Tables[grupo.Key];
                var colunas = grupo.Where(c => dt.Columns.Contains(c.Coluna)).ToList();
                var t = new TabelaRelatorio { Nome = dt.TableName };
                t.Colunas.AddRange(colunas.Select(c => c.Coluna));
                t.Formatos.AddRange(colunas.Select(c => c.Formato));
                t.Linhas.AddRange(dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => colunas.Select(c => r[c.Coluna]).ToArray()));
                t.Totais = new object[colunas.Count];
                t.FormatosTotais = new string[colunas.Count];
                var rotulos = rodape.Where(c => c.Funcao == null && c.Coluna == null && !string.IsNullOrEmpty(c.Texto)).Select(c => c.Texto).ToList();
                t.RotuloTotal = rotulos.Count > 0 ? string.Join(" ", rotulos) : null;
                foreach (var resumo in rodape.Where(c => c.Funcao != null))
                {
                    // a summary bound to another table's column, or to none that exists, counts this table's rows
                    bool daTabela = resumo.Tabela == grupo.Key || !ds.Tables.Contains(resumo.Tabela ?? "");
                    if (!daTabela) continue;
                    int i = t.Colunas.FindIndex(c => string.Equals(c, resumo.Coluna, StringComparison.OrdinalIgnoreCase));
                    if (i < 0) i = 0;
                    t.Totais[i] = Resumir(resumo.Tabela == grupo.Key ? resumo.Funcao : "Count", dt, resumo.Coluna);
                    t.FormatosTotais[i] = resumo.FormatoResumo;
                }
                doc.Tabelas.Add(t);
            }
            return doc;
        }

        public string Html()
        {
            var sb = new StringBuilder("<div class=\"relatorio\">");
            sb.Append("<h2 class=\"relatorioTitulo\">" + WebUtility.HtmlEncode(Titulo ?? "") + "</h2>");
            if (Cabecalho.Count > 0)
                sb.Append("<div class=\"relatorioCabecalho\">" + string.Join("<br/>", Cabecalho.Select(WebUtility.HtmlEncode)) + "</div>");
            foreach (var t in Tabelas)
            {
                sb.Append("<table class=\"relatorioTabela\" border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><caption>" + WebUtility.HtmlEncode(t.Nome) + "</caption>");
                sb.Append("<thead><tr>" + string.Concat(t.Colunas.Select(c => "<th>" + WebUtility.HtmlEncode(c) + "</th>")) + "</tr></thead><tbody>");
                foreach (var l in t.Linhas)
                    sb.Append("<tr>" + string.Concat(l.Select((v, i) => "<td>" + WebUtility.HtmlEncode(t.Texto(i, v, false)) + "</td>")) + "</tr>");
                sb.Append("</tbody><tfoot><tr class=\"relatorioTotais\">" + string.Concat(t.LinhaTotais().Select(v => "<td><b>" + WebUtility.HtmlEncode(v) + "</b></td>")) + "</tr></tfoot></table>");
            }
            return sb.Append("</div>").ToString();
        }

        IEnumerable<Tabela> TabelasTexto()
        {
            return Tabelas.Select(t =>
            {
                var tabela = new Tabela { Titulo = t.Nome, Cabecalho = t.Colunas.ToArray() };
                tabela.Linhas.AddRange(t.Linhas.Select(l => l.Select((v, i) => t.Texto(i, v, false)).ToArray()));
                tabela.Linhas.Add(t.LinhaTotais());
                return tabela;
            });
        }

        public string Texto()
        {
            return Tabela.TextoAlinhado(string.Join(Environment.NewLine, new[] { Titulo }.Concat(Cabecalho).Where(s => !string.IsNullOrEmpty(s))), TabelasTexto());
        }

        public string Csv()
        {
            return Tabela.Csv(TabelasTexto());
        }

        // One sheet per table: the column names, the rows (numbers and dates as such) and the totals.
        public void Planilha(Stream destino, bool xlsx)
        {
            // Each table gets its own sheet with a title row, a heading row, the data rows and a
            // totals row, rather than the page layout that XtraReports exports.
            IWorkbook pasta = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            foreach (var t in Tabelas)
            {
                var folha = pasta.CreateSheet(string.IsNullOrEmpty(t.Nome) ? "Relatorio" : t.Nome);
                int n = 0;
                var titulo = folha.CreateRow(n++);
                titulo.CreateCell(0).SetCellValue(Titulo ?? "");
                var cabecalho = folha.CreateRow(n++);
                for (int i = 0; i < t.Colunas.Count; i++) cabecalho.CreateCell(i).SetCellValue(t.Colunas[i]);
                foreach (var l in t.Linhas)
                {
                    var linha = folha.CreateRow(n++);
                    for (int i = 0; i < l.Length; i++)
                    {
                        var celula = linha.CreateCell(i);
                        var v = l[i];
                        if (v is DateTime) celula.SetCellValue(t.Texto(i, v, false));
                        else if (v is IConvertible && !(v is string) && !(v is bool) && v != DBNull.Value) celula.SetCellValue(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                        else celula.SetCellValue(t.Texto(i, v, false));
                    }
                }
                var totais = folha.CreateRow(n);
                var textos = t.LinhaTotais();
                for (int i = 0; i < textos.Length; i++)
                {
                    var v = t.Totais[i];
                    if (i > 0 && v is IConvertible && !(v is string)) totais.CreateCell(i).SetCellValue(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    else totais.CreateCell(i).SetCellValue(textos[i]);
                }
            }
            if (pasta.NumberOfSheets == 0) pasta.CreateSheet("Relatorio");
            var saida = new MemoryStream();
            pasta.Write(saida);
            var bytes = saida.ToArray();
            destino.Write(bytes, 0, bytes.Length);
        }
    }
}
