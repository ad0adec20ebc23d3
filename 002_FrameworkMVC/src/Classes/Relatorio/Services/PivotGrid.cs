/*
 * Supplies lookup tables that map DevExpress pivot and formatting enum member names to Portuguese
 * display labels. Each method builds and returns a new dictionary on every call, so a caller may
 * change its copy without affecting others. Keys come from ToString on the enum value, which gives
 * the member name such as "DataArea", so a stored member name can be used directly to find its
 * label.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.PivotGrid;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid;

namespace FrameworkMVC.Classes.Relatorio.Services
{
    public class PivotGrid
    {
        #region Dictionaries

        /// <summary>
        /// Maps the four PivotArea members listed; for instance the key "RowArea" gives "Linha".
        /// </summary>
        public static Dictionary<string, string> DictPivotArea()
        {
            var dict = new Dictionary<string, string> { { PivotArea.ColumnArea.ToString(), "Coluna" }, { PivotArea.DataArea.ToString(), "Dados" }, { PivotArea.FilterArea.ToString(), "Filtro" }, { PivotArea.RowArea.ToString(), "Linha" } };
            return dict;
        }

        /// <summary>
        /// Ten summary types; the statistical ones (StdDev, StdDevp, Var, Varp) keep their English
        /// names as labels.
        /// </summary>
        public static Dictionary<string, string> DictPivotSummaryType()
        {
            var dict = new Dictionary<string, string>
            {
                { PivotSummaryType.Average.ToString(), "Média" },
                { PivotSummaryType.Count.ToString(), "Contar" },
                { PivotSummaryType.Custom.ToString(), "Customizado" },
                { PivotSummaryType.Max.ToString(), "Máx" },
                { PivotSummaryType.Min.ToString(), "Min" },
                { PivotSummaryType.StdDev.ToString(), "StdDev" },
                { PivotSummaryType.StdDevp.ToString(), "StdDevp" },
                { PivotSummaryType.Sum.ToString(), "Soma" },
                { PivotSummaryType.Var.ToString(), "Var" },
                { PivotSummaryType.Varp.ToString(), "Varp" }
            };
            return dict;
        }

        /// <summary>
        /// Thirteen display modes for a summarised value, covering variations, percentages of row,
        /// column or grand totals, and rankings.
        /// </summary>
        public static Dictionary<string, string> DictPivotSummaryDisplayType()
        {
            var dict = new Dictionary<string, string>
            {
                { PivotSummaryDisplayType.AbsoluteVariation.ToString(), "Variação Absoluta" },
                { PivotSummaryDisplayType.Default.ToString(), "Default" },
                { PivotSummaryDisplayType.Index.ToString(), "Index" },
                { PivotSummaryDisplayType.PercentOfColumn.ToString(), "% da Coluna" },
                { PivotSummaryDisplayType.PercentOfColumnGrandTotal.ToString(), "% do Total da Coluna" },
                { PivotSummaryDisplayType.PercentOfGrandTotal.ToString(), "% do Total Geral" },
                { PivotSummaryDisplayType.PercentOfRow.ToString(), "% da Linha" },
                { PivotSummaryDisplayType.PercentOfRowGrandTotal.ToString(), "% do Total da Linha" },
                { PivotSummaryDisplayType.PercentVariation.ToString(), "Variação de %" },
                { PivotSummaryDisplayType.RankInColumnLargestToSmallest.ToString(), "Rank de Coluna Maior para Menor" },
                { PivotSummaryDisplayType.RankInColumnSmallestToLargest.ToString(), "Rank Menor para Maior" },
                { PivotSummaryDisplayType.RankInRowLargestToSmallest.ToString(), "Rank de Linha Maior para Menor" },
                { PivotSummaryDisplayType.RankInRowSmallestToLargest.ToString(), "Rank de Linha Menor para Maior" }
        };
            return dict;
        }

        /// <summary>
        /// FormatType comes from DevExpress.Utils rather than the pivot namespace; four members are
        /// mapped.
        /// </summary>
        public static Dictionary<string, string> DictFormatType()
        {
            var dict = new Dictionary<string, string> { { FormatType.None.ToString(), "Nenhuma" }, { FormatType.Custom.ToString(), "Customizada" }, { FormatType.DateTime.ToString(), "Data e Hora" }, { FormatType.Numeric.ToString(), "Numérica" } };
            return dict;
        }

        #endregion
    }
}
