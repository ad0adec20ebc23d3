// Stand-in for the DevExpress pivot engine: groups a table by the row and column fields and summarizes the data fields.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DevExpress.Comum;
using DevExpress.Data.PivotGrid;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPivotGrid;

namespace DevExpress.PivotGridCalculo
{
    /// <summary>
    /// Computes the pivot as one flat table of text: one row group per distinct combination of all
    /// row fields, likewise for columns, a cell per row group, column group and data field, and a
    /// Total Geral row and column. Unlike the library, outer fields get no subtotals, nothing
    /// expands or collapses, and fields in the filter area do not narrow the data. Fields whose
    /// FieldName is not a column of the table are dropped.
    /// </summary>
    internal class OpcoesCabecalho
    {
        public bool Linhas = true, Colunas = true, Dados = true;
    }

    internal static class CalculoPivot
    {
        public static List<PivotGridField> NaArea(IEnumerable<PivotGridField> campos, PivotArea area)
        {
            return campos.Where(c => c.Visible && c.Area == area).OrderBy(c => c.AreaIndex).ToList();
        }

        public static Tabela Calcular(DataTable dt, IList<PivotGridField> campos, PivotRowTotalsLocation totais, OpcoesCabecalho cab)
        {
            var existe = campos.Where(c => dt.Columns.Contains(c.FieldName)).ToList();
            var camposLinha = NaArea(existe, PivotArea.RowArea);
            var camposColuna = NaArea(existe, PivotArea.ColumnArea);
            var camposDados = NaArea(existe, PivotArea.DataArea);
            var linhasDados = dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();

            var gruposLinha = Agrupar(linhasDados, camposLinha);
            var gruposColuna = Agrupar(linhasDados, camposColuna);

            var t = new Tabela();
            var cabecalho = new List<string>();
            if (camposLinha.Count == 0) cabecalho.Add("");
            else cabecalho.AddRange(camposLinha.Select(c => cab.Linhas ? c.Titulo : ""));
            Func<string, PivotGridField, string> rotulo = (chave, d) =>
                !cab.Colunas ? "" : camposDados.Count > 1 || camposColuna.Count == 0 ? (chave.Length > 0 ? chave + " | " : "") + (cab.Dados ? d.Titulo : "") : chave;
            foreach (var gc in gruposColuna)
                foreach (var d in camposDados)
                    cabecalho.Add(rotulo(gc.Key, d));
            if (camposColuna.Count > 0)
                foreach (var d in camposDados)
                    cabecalho.Add(rotulo("Total Geral", d));
            t.Cabecalho = cabecalho.ToArray();

            // Cell values per data field: [row group][column group], then the row and column totals.
            var conjuntos = gruposColuna.Select(gc => new HashSet<DataRow>(gc)).ToList();
            var celulas = camposDados.Select(d => gruposLinha.Select(gl => conjuntos.Select(gc =>
                Resumir(gl.Where(gc.Contains), d)).ToArray()).ToArray()).ToArray();
            var totalLinha = camposDados.Select(d => gruposLinha.Select(gl => Resumir(gl, d)).ToArray()).ToArray();
            var totalColuna = camposDados.Select(d => gruposColuna.Select(gc => Resumir(gc, d)).ToArray()).ToArray();
            var totalGeral = camposDados.Select(d => Resumir(linhasDados, d)).ToArray();

            for (int l = 0; l < gruposLinha.Count; l++)
            {
                var linha = new List<string>();
                if (camposLinha.Count == 0) linha.Add("Total Geral");
                else linha.AddRange(camposLinha.Select(c => Tabela.Valor(gruposLinha[l].First()[c.FieldName])));
                for (int c = 0; c < gruposColuna.Count; c++)
                    for (int d = 0; d < camposDados.Count; d++)
                        linha.Add(Exibir(camposDados[d], celulas[d], totalLinha[d], totalColuna[d], totalGeral[d], l, c));
                if (camposColuna.Count > 0)
                    for (int d = 0; d < camposDados.Count; d++)
                        linha.Add(ExibirTotal(camposDados[d], totalLinha[d][l], totalLinha[d][l], totalGeral[d], totalGeral[d]));
                t.Linhas.Add(linha.ToArray());
            }
            if (camposLinha.Count > 0)
            {
                var linha = new List<string> { "Total Geral" };
                linha.AddRange(Enumerable.Repeat("", camposLinha.Count - 1));
                for (int c = 0; c < gruposColuna.Count; c++)
                    for (int d = 0; d < camposDados.Count; d++)
                        linha.Add(ExibirTotal(camposDados[d], totalColuna[d][c], totalGeral[d], totalColuna[d][c], totalGeral[d]));
                if (camposColuna.Count > 0)
                    for (int d = 0; d < camposDados.Count; d++)
                        linha.Add(ExibirTotal(camposDados[d], totalGeral[d], totalGeral[d], totalGeral[d], totalGeral[d]));
                // Near puts the grand total row first; Far and Tree both put it last, while the
                // library's Tree lays the row fields out as a tree.
                if (totais == PivotRowTotalsLocation.Near) t.Linhas.Insert(0, linha.ToArray());
                else t.Linhas.Add(linha.ToArray());
            }
            return t;
        }

        static List<IGrouping<string, DataRow>> Agrupar(List<DataRow> linhas, List<PivotGridField> campos)
        {
            // Groups are keyed on the text of the field values joined by " | ", so distinct values
            // that print alike share one group, unlike the library, which groups by value.
            return linhas.GroupBy(r => string.Join(" | ", campos.Select(c => Tabela.Valor(r[c.FieldName]))))
                .OrderBy(g => campos.Select(c => g.First()[c.FieldName]).ToArray(), new ComparaValores()).ToList();
        }

        static decimal? Numero(object v)
        {
            decimal n;
            if (v is string) return decimal.TryParse((string)v, NumberStyles.Any, CultureInfo.CurrentCulture, out n) ? n : (decimal?)null;
            if (v is bool || v is DateTime || !(v is IConvertible)) return null;
            return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        static object Resumir(IEnumerable<DataRow> linhas, PivotGridField campo)
        {
            var valores = linhas.Select(r => r[campo.FieldName]).Where(v => v != DBNull.Value).ToList();
            var numeros = valores.Select(Numero).Where(n => n.HasValue).Select(n => n.Value).ToList();
            switch (campo.SummaryType)
            {
                case PivotSummaryType.Count: return valores.Count;
                case PivotSummaryType.Min: return valores.Count == 0 ? null : valores.OrderBy(v => new object[] { v }, new ComparaValores()).First();
                case PivotSummaryType.Max: return valores.Count == 0 ? null : valores.OrderBy(v => new object[] { v }, new ComparaValores()).Last();
                // Custom gives an empty cell here, where the library asks a custom summary event
                // for the value.
                case PivotSummaryType.Custom: return null;
            }
            if (numeros.Count == 0) return null;
            if (campo.SummaryType == PivotSummaryType.Sum) return numeros.Sum();
            if (campo.SummaryType == PivotSummaryType.Average) return numeros.Average();
            bool amostra = campo.SummaryType == PivotSummaryType.StdDev || campo.SummaryType == PivotSummaryType.Var;
            if (amostra && numeros.Count < 2) return null;
            double media = (double)numeros.Average();
            double variancia = numeros.Sum(n => Math.Pow((double)n - media, 2)) / (amostra ? numeros.Count - 1 : numeros.Count);
            return campo.SummaryType == PivotSummaryType.Var || campo.SummaryType == PivotSummaryType.Varp ? variancia : Math.Sqrt(variancia);
        }

        static string Parte(decimal? valor, object divisor)
        {
            decimal? d = Numero(divisor);
            return valor == null || d == null || d == 0 ? "" : (valor.Value / d.Value).ToString("P2", CultureInfo.CurrentCulture);
        }

        // A total cell shown as a share takes the totals it belongs to; variations and ranks show the plain total.
        static string ExibirTotal(PivotGridField campo, object valor, object totLinha, object totColuna, object total)
        {
            switch (campo.SummaryDisplayType)
            {
                case PivotSummaryDisplayType.PercentOfColumn:
                case PivotSummaryDisplayType.PercentOfColumnGrandTotal: return Parte(Numero(valor), totColuna);
                case PivotSummaryDisplayType.PercentOfRow:
                case PivotSummaryDisplayType.PercentOfRowGrandTotal: return Parte(Numero(valor), totLinha);
                case PivotSummaryDisplayType.PercentOfGrandTotal: return Parte(Numero(valor), total);
            }
            return campo.CellFormat.Formatar(valor);
        }

        static string Exibir(PivotGridField campo, object[][] m, object[] totLinha, object[] totColuna, object total, int l, int c)
        {
            decimal? v = Numero(m[l][c]);
            Func<IEnumerable<object>, bool, string> rank = (outros, crescente) =>
                v == null ? "" : (1 + outros.Select(Numero).Where(o => o.HasValue).Select(o => o.Value).Distinct()
                    .Count(o => crescente ? o < v.Value : o > v.Value)).ToString();
            switch (campo.SummaryDisplayType)
            {
                case PivotSummaryDisplayType.AbsoluteVariation:
                    decimal? anterior = c > 0 ? Numero(m[l][c - 1]) : null;
                    return v == null || anterior == null ? "" : campo.CellFormat.Formatar(v.Value - anterior.Value);
                case PivotSummaryDisplayType.PercentVariation:
                    return c > 0 && v != null ? Parte(v - Numero(m[l][c - 1]), m[l][c - 1]) : "";
                case PivotSummaryDisplayType.RankInColumnSmallestToLargest: return rank(m.Select(x => x[c]), true);
                case PivotSummaryDisplayType.RankInColumnLargestToSmallest: return rank(m.Select(x => x[c]), false);
                case PivotSummaryDisplayType.RankInRowSmallestToLargest: return rank(m[l], true);
                case PivotSummaryDisplayType.RankInRowLargestToSmallest: return rank(m[l], false);
                case PivotSummaryDisplayType.Index:
                    decimal? tl = Numero(totLinha[l]), tc = Numero(totColuna[c]), tg = Numero(total);
                    return v == null || tl == null || tc == null || tg == null || tl * tc == 0 ? ""
                        : (v.Value * tg.Value / (tl.Value * tc.Value)).ToString("0.00", CultureInfo.CurrentCulture);
            }
            return ExibirTotal(campo, m[l][c], totLinha[l], totColuna[c], total);
        }

        // Orders keys of typed values: empty first, then by value when the types match, else as text.
        class ComparaValores : IComparer<object[]>
        {
            public int Compare(object[] a, object[] b)
            {
                for (int i = 0; i < a.Length; i++)
                {
                    object x = a[i] == DBNull.Value ? null : a[i], y = b[i] == DBNull.Value ? null : b[i];
                    int r = x == null || y == null ? (x == null ? 0 : 1) - (y == null ? 0 : 1)
                        : x.GetType() == y.GetType() && x is IComparable ? ((IComparable)x).CompareTo(y)
                        : string.Compare(Tabela.Valor(x), Tabela.Valor(y), StringComparison.CurrentCulture);
                    if (r != 0) return r;
                }
                return 0;
            }
        }
    }
}
