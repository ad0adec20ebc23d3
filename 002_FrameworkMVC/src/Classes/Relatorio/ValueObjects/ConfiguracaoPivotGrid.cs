/*
 * Holds pivot grid display options and a table name; the constructor places row totals at
 * PivotRowTotalsLocation.Far, while the flags start false and Tabela null.
 */
using DevExpress.XtraPivotGrid;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    public class ConfiguracaoPivotGrid
    {
        #region Propriedades

        public PivotRowTotalsLocation VisualizarTotalTree { get; set; }
        public bool GerarSeriesColunas { get; set; }
        public bool ExibirTotalColunas { get; set; }
        public bool ExibirTotalLinhas { get; set; }
        public string Tabela { get; set; }

        #endregion

        #region Metodos

        public ConfiguracaoPivotGrid()
        {
            VisualizarTotalTree = PivotRowTotalsLocation.Far;
        }

        #endregion
    }
}
