// Stand-in for the DevExpress MVC pivot grid settings and options (only the members the project sets).
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPivotGrid.Customization;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class PivotGridOptionsView
    {
        public bool ShowFilterHeaders { get; set; } = true;
        public ScrollBarMode HorizontalScrollBarMode { get; set; }
        public PivotRowTotalsLocation RowTotalsLocation { get; set; } = PivotRowTotalsLocation.Far;
        public bool ShowTotalsForSingleValues { get; set; }
    }

    public class PivotGridOptionsPager
    {
        public bool Visible { get; set; }
        public int RowsPerPage { get; set; }
    }

    public class PivotGridOptionsCustomization
    {
        public int CustomizationWindowWidth { get; set; }
        public int CustomizationWindowHeight { get; set; }
    }

    public class PivotGridOptionsChartDataSource
    {
        public PivotChartDataProvideMode DataProvideMode { get; set; }
        public bool ProvideColumnGrandTotals { get; set; }
        public bool ProvideRowGrandTotals { get; set; }
        public bool ProvideDataByColumns { get; set; }
    }

    public class PivotGridStyle : Style
    {
        public string Cursor { get; set; }

        /// <summary>
        /// Only the font size and Cursor reach this CSS text, so a 10pt font with Cursor "pointer"
        /// gives "font-size:10pt;cursor:pointer;". Colors, borders and the other inherited Style
        /// settings are dropped, whereas DevExpress styles render them as well.
        /// </summary>
        internal string Css()
        {
            return (Font.Size.IsEmpty ? "" : "font-size:" + Font.Size + ";") + (string.IsNullOrEmpty(Cursor) ? "" : "cursor:" + Cursor + ";");
        }
    }

    public class PivotGridStyles
    {
        public PivotGridStyle CellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle HeaderStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FieldValueGrandTotalStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FieldValueStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FieldValueTotalStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterAreaStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterButtonPanelStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterButtonStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterItemStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterItemsAreaStyle { get; } = new PivotGridStyle();
        public PivotGridStyle FilterWindowStyle { get; } = new PivotGridStyle();
        public PivotGridStyle GrandTotalCellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle MenuItemStyle { get; } = new PivotGridStyle();
        public PivotGridStyle MenuStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterBuilderButtonAreaStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterBuilderCloseButtonStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterBuilderHeaderStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterBuilderMainAreaStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelCheckBoxCellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelClearButtonCellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelExpressionCellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelImageCellStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelLinkStyle { get; } = new PivotGridStyle();
        public PivotGridStyle PrefilterPanelStyle { get; } = new PivotGridStyle();
        public PivotGridStyle RowAreaStyle { get; } = new PivotGridStyle();
        public PivotGridStyle TotalCellStyle { get; } = new PivotGridStyle();
    }

    public class PivotGridOptionsPrint
    {
        public bool PrintHeadersOnEveryPage { get; set; }
        public DefaultBoolean PrintFilterHeaders { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean PrintColumnHeaders { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean PrintRowHeaders { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean PrintDataHeaders { get; set; } = DefaultBoolean.Default;
    }

    public class PivotGridSettingsExport
    {
        public PivotGridOptionsPrint OptionsPrint { get; } = new PivotGridOptionsPrint();
    }
}

namespace DevExpress.Web.Mvc
{
    public class PivotCustomizationExtensionSettings
    {
        public string Name { get; set; }
        public CustomizationFormAllowedLayouts AllowedLayouts { get; set; }
        public CustomizationFormLayout Layout { get; set; }
        public bool AllowSort { get; set; }
        public bool AllowFilter { get; set; }
        public Unit Height { get; set; }
        public Unit Width { get; set; }
        public EventHandler PreRender { get; set; }
    }

    public class PivotGridSettings
    {
        public string Name { get; set; }
        public object CallbackRouteValues { get; set; }
        public AutoBoolean EnablePagingGestures { get; set; }
        public PivotGridOptionsView OptionsView { get; } = new PivotGridOptionsView();
        public PivotGridOptionsPager OptionsPager { get; } = new PivotGridOptionsPager();
        public PivotGridOptionsCustomization OptionsCustomization { get; } = new PivotGridOptionsCustomization();
        public PivotGridOptionsChartDataSource OptionsChartDataSource { get; } = new PivotGridOptionsChartDataSource();
        public PivotCustomizationExtensionSettings PivotCustomizationExtensionSettings { get; } = new PivotCustomizationExtensionSettings();
        public PivotGridStyles Styles { get; } = new PivotGridStyles();
        public PivotGridSettingsExport SettingsExport { get; } = new PivotGridSettingsExport();
        public EventHandler PreRender { get; set; }
        public EventHandler BeforeGetCallbackResult { get; set; }
        public EventHandler AfterPerformCallback { get; set; }

        // The field layout of the last render, kept as the browser-side state of the grid.
        internal List<PivotGridField> Campos;
    }
}
