// Stand-in for the DevExpress pivot grid enumerations (their names are stored in the report layouts).
using System;

namespace DevExpress.XtraPivotGrid
{
    /// <summary>
    /// Several enums here declare fewer members than the library's, such as CustomizationFormLayout
    /// with one.
    /// </summary>
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }

    public enum PivotRowTotalsLocation { Near, Far, Tree }

    public enum PivotChartDataProvideMode { UseCustomSettings }
}

namespace DevExpress.XtraPivotGrid.Customization
{
    [Flags]
    public enum CustomizationFormAllowedLayouts { BottomPanelOnly1by4 = 1, BottomPanelOnly2by2 = 2, StackedDefault = 4, StackedSideBySide = 8 }

    public enum CustomizationFormLayout { StackedSideBySide }
}

namespace DevExpress.Data.PivotGrid
{
    public enum PivotSummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, Custom }

    public enum PivotSummaryDisplayType
    {
        Default, AbsoluteVariation, PercentVariation, PercentOfColumn, PercentOfRow, PercentOfColumnGrandTotal,
        PercentOfRowGrandTotal, PercentOfGrandTotal, RankInColumnSmallestToLargest, RankInRowSmallestToLargest,
        RankInColumnLargestToSmallest, RankInRowLargestToSmallest, Index
    }
}
