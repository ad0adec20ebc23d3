// Stand-in for DevExpress.Web.ASPxPivotGrid.PivotGridField: one data column placed in a pivot grid area.
using DevExpress.Data.PivotGrid;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.ASPxPivotGrid
{
    /// <summary>
    /// Holds few of the library field's properties; the internal Titulo has no library counterpart.
    /// </summary>
    public class PivotGridField
    {
        public string ID { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public PivotArea Area { get; set; }
        public int AreaIndex { get; set; }
        public bool Visible { get; set; } = true;
        public PivotSummaryType SummaryType { get; set; } = PivotSummaryType.Sum;
        public PivotSummaryDisplayType SummaryDisplayType { get; set; }
        public FormatInfo CellFormat { get; } = new FormatInfo();

        internal string Titulo { get { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; } }
    }
}
