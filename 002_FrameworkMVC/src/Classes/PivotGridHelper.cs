/*
 * Builds and caches DevExpress MVC pivot grid settings for one report, keyed in the ASP.NET
 * session by the id passed to the constructor. PivotChartIntegrationSettings creates the settings
 * once and stores them in the session. The event handlers it wires rebuild the grid's fields from
 * the report's field list (MontarCampos) and record which fields sit in each area in per-area
 * session lists (SetListaFields). The session flags IsReloadLayout and ApenasTotais carry no id
 * suffix and decide whether a request rebuilds the fields. Export reads the same session entry to
 * get its settings and adds print options, and ExportTypes maps each export format to a title and
 * an export method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.Mvc;
using DevExpress.Web;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid.Customization;
using DevExpress.XtraPivotGrid;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Classes.Relatorio;

namespace FrameworkMVC.Classes {
    public class PivotGridHelper {
        /// <summary>
        /// Suffix appended to every session key this instance uses, so helpers with different ids
        /// keep separate state within one user session.
        /// </summary>
        string _idSession;
        bool _dinamico;
        private PivotGridSettings _pivotGridSettings;

        /// <summary>
        /// Returns a new RepoFactory each time it is read.
        /// </summary>
        private static RepoFactory GetRepoFactory { get { return new RepoFactory(false); } }

        /// <summary>
        /// Only stores the arguments; nothing is read from or written to the session until a
        /// property is used.
        /// </summary>
        public PivotGridHelper(string idSession, bool dinamico) {
            this._idSession = idSession;
            this._pivotGridSettings = null;
            this._dinamico = dinamico;
        }

        /// <summary>
        /// Visible data-area fields as last recorded by SetListaFields. When the session has no
        /// list under this key, a fresh empty list is returned but not stored, so adding to it does
        /// not persist; assign the property to save a list.
        /// </summary>
        public List<PivotGridField> lDataArea {
            get {
                var data = System.Web.HttpContext.Current.Session["lDataArea" + _idSession] as List<PivotGridField> ??
                    new List<PivotGridField>();
                return data;
            }
            set {
                System.Web.HttpContext.Current.Session["lDataArea" + _idSession] = value;
            }
        }
        /// <summary>
        /// Visible column-area fields recorded by SetListaFields; same empty-list fallback as
        /// lDataArea.
        /// </summary>
        public List<PivotGridField> lColumnArea {
            get {
                var data = System.Web.HttpContext.Current.Session["lColumnArea" + _idSession] as List<PivotGridField> ??
                    new List<PivotGridField>();
                return data;
            }
            set {
                System.Web.HttpContext.Current.Session["lColumnArea" + _idSession] = value;
            }
        }
        /// <summary>
        /// Visible filter-area fields recorded by SetListaFields; same empty-list fallback as
        /// lDataArea.
        /// </summary>
        public List<PivotGridField> lFilterArea {
            get {
                var data = System.Web.HttpContext.Current.Session["lFilterArea" + _idSession] as List<PivotGridField> ??
                    new List<PivotGridField>();
                return data;
            }
            set {
                System.Web.HttpContext.Current.Session["lFilterArea" + _idSession] = value;
            }
        }
        /// <summary>
        /// Visible row-area fields recorded by SetListaFields; same empty-list fallback as
        /// lDataArea.
        /// </summary>
        public List<PivotGridField> lRowArea {
            get {
                var data = System.Web.HttpContext.Current.Session["lRowArea" + _idSession] as List<PivotGridField> ??
                    new List<PivotGridField>();
                return data;
            }
            set {
                System.Web.HttpContext.Current.Session["lRowArea" + _idSession] = value;
            }
        }
        /// <summary>
        /// Fields with Visible false, whatever their area, as recorded by SetListaFields.
        /// </summary>
        public List<PivotGridField> lHiddenFields {
            get {
                var data = System.Web.HttpContext.Current.Session["lHiddenFields" + _idSession] as List<PivotGridField> ??
                    new List<PivotGridField>();
                return data;
            }
            set {
                System.Web.HttpContext.Current.Session["lHiddenFields" + _idSession] = value;
            }
        }

        /// <summary>
        /// Raw session entry for the grid settings, null when nothing is stored.
        /// exportPivotGridSettings uses the same key, so display and export share one settings
        /// entry per id.
        /// </summary>
        public PivotGridSettings pivotChartIntegrationSettings {
            get {
                if (System.Web.HttpContext.Current.Session["pivotGridSettings" + this._idSession] != null)
                    return System.Web.HttpContext.Current.Session["pivotGridSettings" + this._idSession] as PivotGridSettings;
                else
                    return null;
            }
            set {
                System.Web.HttpContext.Current.Session["pivotGridSettings" + this._idSession] = value;
            }
        }
        /// <summary>
        /// Passes no report to the overload below.
        /// </summary>
        public PivotGridSettings PivotChartIntegrationSettings() {
            return this.PivotChartIntegrationSettings(null);
        }
        /// <summary>
        /// Builds the settings only on the first call for this id and then returns the stored
        /// instance; later calls ignore gridRelatorio, so the settings built for the first report
        /// keep being reused.
        /// </summary>
        public PivotGridSettings PivotChartIntegrationSettings(GridRelatorio gridRelatorio) {
            if (pivotChartIntegrationSettings == null)
                pivotChartIntegrationSettings = CreatePivotChartIntegrationSettings(gridRelatorio);

            return pivotChartIntegrationSettings;
        }

        /// <summary>
        /// Callbacks go to the PivotGrid controller's PivotGridPartial action with this helper's id
        /// as IdSessao, which lets the callback handler reach the same session state. Report
        /// configuration sets total placement here and the chart data options after each callback.
        /// </summary>
        private PivotGridSettings CreatePivotChartIntegrationSettings(GridRelatorio gridRelatorio) {
            var settings = new PivotGridSettings();
            settings.Name = "pivotGrid";

            settings.CallbackRouteValues = new { Controller = "PivotGrid", Action = "PivotGridPartial", IdSessao = _idSession };

            settings.OptionsChartDataSource.DataProvideMode = PivotChartDataProvideMode.UseCustomSettings;
            settings.OptionsView.ShowFilterHeaders = true;
            settings.OptionsPager.Visible = true;
            settings.OptionsPager.RowsPerPage = 300;
            settings.OptionsView.HorizontalScrollBarMode = ScrollBarMode.Auto;
            // Row total placement comes from the report configuration here and is set again after
            // every callback.
            settings.OptionsView.RowTotalsLocation = gridRelatorio.ConfiguracaoPivotGrid.VisualizarTotalTree;
            settings.OptionsView.ShowTotalsForSingleValues = true;

            settings.PivotCustomizationExtensionSettings.Name = "pivotCustomization";
            settings.PivotCustomizationExtensionSettings.AllowedLayouts = CustomizationFormAllowedLayouts.StackedDefault |
                CustomizationFormAllowedLayouts.StackedSideBySide |
                CustomizationFormAllowedLayouts.BottomPanelOnly2by2 |
                CustomizationFormAllowedLayouts.BottomPanelOnly1by4;
            settings.PivotCustomizationExtensionSettings.Layout = CustomizationFormLayout.StackedSideBySide;
            settings.PivotCustomizationExtensionSettings.AllowSort = true;
            settings.PivotCustomizationExtensionSettings.AllowFilter = true;
            settings.PivotCustomizationExtensionSettings.Height = Unit.Pixel(480);
            settings.PivotCustomizationExtensionSettings.Width = Unit.Pixel(400);
            settings.EnablePagingGestures = AutoBoolean.False;

            // One font size applied to every grid style below, so cells, headers and the filter
            // and prefilter popups match.
            const int fontSize = 10;
            settings.Styles.CellStyle.Font.Size = fontSize;
            settings.Styles.HeaderStyle.Font.Size = fontSize;
            settings.Styles.FieldValueGrandTotalStyle.Font.Size = fontSize;
            settings.Styles.FieldValueStyle.Font.Size = fontSize;
            settings.Styles.FieldValueTotalStyle.Font.Size = fontSize;
            settings.Styles.FilterAreaStyle.Font.Size = fontSize;
            settings.Styles.FilterButtonPanelStyle.Font.Size = fontSize;
            settings.Styles.FilterButtonStyle.Font.Size = fontSize;
            settings.Styles.FilterItemStyle.Font.Size = fontSize;
            settings.Styles.FilterItemsAreaStyle.Font.Size = fontSize;
            settings.Styles.FilterWindowStyle.Font.Size = fontSize;
            settings.Styles.GrandTotalCellStyle.Font.Size = fontSize;
            settings.Styles.MenuItemStyle.Font.Size = fontSize;
            settings.Styles.MenuStyle.Font.Size = fontSize;
            settings.Styles.PrefilterBuilderButtonAreaStyle.Font.Size = fontSize;
            settings.Styles.PrefilterBuilderCloseButtonStyle.Font.Size = fontSize;
            settings.Styles.PrefilterBuilderHeaderStyle.Font.Size = fontSize;
            settings.Styles.PrefilterBuilderMainAreaStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelCheckBoxCellStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelClearButtonCellStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelExpressionCellStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelImageCellStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelLinkStyle.Font.Size = fontSize;
            settings.Styles.PrefilterPanelStyle.Font.Size = fontSize;
            settings.Styles.RowAreaStyle.Font.Size = fontSize;
            settings.Styles.TotalCellStyle.Font.Size = fontSize;

            settings.OptionsCustomization.CustomizationWindowWidth = 250;
            settings.OptionsCustomization.CustomizationWindowHeight = 350;
            settings.Styles.CellStyle.Cursor = "pointer";

            // The customization form raises its own PreRender, and its MasterControl is the pivot
            // grid it edits. SetListaFields runs first, capturing the layout the grid had before
            // MontarCampos clears the fields and re-adds them from the report.
            settings.PivotCustomizationExtensionSettings.PreRender = (sender, e) => {
                var pivot = (MVCxPivotGrid)((DevExpress.Web.Internal.IRelatedControl)sender).MasterControl;
                SetListaFields(pivot);
                MontarCampos(pivot, gridRelatorio);
            };

            // Same record-then-rebuild sequence on the grid's own PreRender.
            settings.PreRender = (sender, e) => {
                var pivot = (MVCxPivotGrid)sender;
                SetListaFields(pivot);
                MontarCampos(pivot, gridRelatorio);
            };

            // Fields are rebuilt on a callback only when IsReloadLayout is true, and the flag is
            // then set to false so the reload happens once. ApenasTotais is cleared after every
            // callback, so a request to skip the rebuild lasts for one callback only.
            settings.BeforeGetCallbackResult = (sender, e) => {

                if (System.Web.HttpContext.Current.Session["IsReloadLayout"] != null &&
                         (bool)System.Web.HttpContext.Current.Session["IsReloadLayout"]) {
                    var pivot = ((MVCxPivotGrid)sender);
                    SetListaFields(pivot);
                    MontarCampos(pivot, gridRelatorio);
                    System.Web.HttpContext.Current.Session["IsReloadLayout"] = false;
                }

                System.Web.HttpContext.Current.Session["ApenasTotais"] = null;
            };

            // After each callback, reapply the report's chart data options (column and row grand
            // totals, series by columns) and total placement. Then record the resulting field
            // areas so the session lists reflect the layout after the callback.
            settings.AfterPerformCallback = (sender, e) => {
                ((MVCxPivotGrid)sender).OptionsChartDataSource.ProvideColumnGrandTotals =
                                 gridRelatorio.ConfiguracaoPivotGrid.ExibirTotalColunas;
                ((MVCxPivotGrid)sender).OptionsChartDataSource.ProvideRowGrandTotals =
                                 gridRelatorio.ConfiguracaoPivotGrid.ExibirTotalLinhas;
                ((MVCxPivotGrid)sender).OptionsChartDataSource.ProvideDataByColumns =
                                 gridRelatorio.ConfiguracaoPivotGrid.GerarSeriesColunas;
                ((MVCxPivotGrid)sender).OptionsView.RowTotalsLocation = gridRelatorio.ConfiguracaoPivotGrid.VisualizarTotalTree;
                SetListaFields((MVCxPivotGrid)sender);
            };

            return settings;
        }

        /// <summary>
        /// Splits the grid's fields into hidden, data, column, filter and row lists and replaces
        /// the session lists with them. A hidden field goes only to the hidden list; a visible
        /// field whose area is none of the four is not stored anywhere. Each list keeps the order
        /// of pivotGrid.Fields.
        /// </summary>
        private void SetListaFields(MVCxPivotGrid pivotGrid) {
            var listHiddenFields = new List<PivotGridField>();
            var listDataFields = new List<PivotGridField>();
            var listColumnFields = new List<PivotGridField>();
            var listFilterFields = new List<PivotGridField>();
            var listRowFields = new List<PivotGridField>();
            int index = 0;
            foreach (PivotGridField field in pivotGrid.Fields) {
                if (!field.Visible) {
                    listHiddenFields.Add(field);
                    continue;
                }

                if (field.Area == PivotArea.DataArea) {
                    listDataFields.Add(field);
                    index++;
                } else if (field.Area == PivotArea.ColumnArea) {
                    listColumnFields.Add(field);
                } else if (field.Area == PivotArea.FilterArea) {
                    listFilterFields.Add(field);
                } else if (field.Area == PivotArea.RowArea) {
                    listRowFields.Add(field);
                }
            }

            this.lHiddenFields = listHiddenFields;
            this.lDataArea = listDataFields;
            this.lColumnArea = listColumnFields;
            this.lFilterArea = listFilterFields;
            this.lRowArea = listRowFields;
        }

        /// <summary>
        /// Replaces all grid fields with the report's CampoRelatorio entries unless the session
        /// flag ApenasTotais is true. BeginUpdate and EndUpdate wrap the clear and re-add so the
        /// grid applies the change as one update. With an empty report list the grid ends with no
        /// fields.
        /// </summary>
        private void MontarCampos(MVCxPivotGrid pivot, GridRelatorio gridRelatorio) {
            if (System.Web.HttpContext.Current.Session["ApenasTotais"] == null ||
                                !(bool)System.Web.HttpContext.Current.Session["ApenasTotais"]) {
                pivot.BeginUpdate();

                pivot.Fields.Clear();

                // Monta a grid referente aos campos marcados no setup.
                int i = 0;
                if (gridRelatorio.ListaCamposRelatorio.Count > 0) {
                    // The sort puts hidden fields (false) before visible ones, then groups by area
                    // and Ordem. AreaIndex is the running position over the whole sorted sequence
                    // and is not reset per area: for a sorted sequence X, R1, R2, D the indices
                    // are 0, 1, 2, 3.
                    foreach (CampoRelatorio campo in gridRelatorio.ListaCamposRelatorio
                                                                    .OrderBy(x => x.Visible)
                                                                    .ThenBy(x => x.PivotArea)
                                                                    .ThenBy(x => x.Ordem)) {
                        // Copying i into a per-iteration local gives each field initializer its
                        // own index, whenever the lambda runs.
                        int areaIndex = i++;
                        pivot.Fields.Add(@field => {
                            @field.FieldName = campo.Name;
                            @field.Area = campo.PivotArea;
                            @field.AreaIndex = areaIndex;
                            @field.Visible = campo.Visible;
                            @field.Caption = campo.Caption;
                            // The field ID is the report field's IdCampo as a string.
                            @field.ID = Convert.ToString(campo.IdCampo);

                            if (!string.IsNullOrEmpty(campo.Caption))
                                @field.Caption = campo.Caption;

                            // The optional summary, format and display settings override the field
                            // defaults only when the report supplies them.
                            if (campo.PivotSummaryType != null)
                                @field.SummaryType = campo.PivotSummaryType.Value;
                            if (campo.FormatType != null)
                                @field.CellFormat.FormatType = campo.FormatType.Value;
                            if (!string.IsNullOrEmpty(campo.FormatString))
                                @field.CellFormat.FormatString = campo.FormatString;
                            if (campo.PivotSummaryDisplayType != null)
                                @field.SummaryDisplayType = campo.PivotSummaryDisplayType.Value;
                        });
                    }
                }
                pivot.EndUpdate();
            }
        }

        /// <summary>
        /// Shape of the PivotGridExtension export methods: settings plus the data to export,
        /// returning the exported file as an ActionResult.
        /// </summary>
        public delegate ActionResult PivotGridExportMethod(PivotGridSettings settings, object dataObject);

        private Dictionary<PivotGridExportFormats, PivotGridExportType> exportTypes;
        /// <summary>
        /// Built on first access and kept for the life of this helper instance, not in the session.
        /// </summary>
        public Dictionary<PivotGridExportFormats, PivotGridExportType> ExportTypes {
            get {
                if (exportTypes == null)
                    exportTypes = CreateExportTypes();
                return exportTypes;
            }
        }

        /// <summary>
        /// Pairs a menu title with the export method for one format.
        /// </summary>
        public class PivotGridExportType {
            public string Title { get; set; }
            public PivotGridExportMethod Method { get; set; }
        }

        /// <summary>
        /// Six formats, each mapped to the matching PivotGridExtension export method. Looking up an
        /// unlisted format with the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<PivotGridExportFormats, PivotGridExportType> CreateExportTypes() {
            return new Dictionary<PivotGridExportFormats, PivotGridExportType>(){
	            { PivotGridExportFormats.Pdf, new PivotGridExportType(){ Title = "Exportar para PDF", Method = PivotGridExtension.ExportToPdf }},
	            { PivotGridExportFormats.Excel, new PivotGridExportType(){ Title = "Exportar para XLS", Method = PivotGridExtension.ExportToXls }},
	            { PivotGridExportFormats.Mht, new PivotGridExportType(){ Title = "Exportar para MHT", Method = PivotGridExtension.ExportToMht }},
	            { PivotGridExportFormats.Rtf, new PivotGridExportType(){ Title = "Exportar para RTF", Method = PivotGridExtension.ExportToRtf }},
	            { PivotGridExportFormats.Text, new PivotGridExportType(){ Title = "Exportar para TEXT", Method = PivotGridExtension.ExportToText }},
	            { PivotGridExportFormats.Html, new PivotGridExportType(){ Title = "Exportar para HTML", Method = PivotGridExtension.ExportToHtml } }
            };
        }

        /// <summary>
        /// Maps true and false to DefaultBoolean.True and DefaultBoolean.False; never returns
        /// Default.
        /// </summary>
        private DefaultBoolean ConvertToDefaultBoolean(bool value) {
            return value ? DefaultBoolean.True : DefaultBoolean.False;
        }

        /// <summary>
        /// Takes the settings from ExportPivotGridSettings, sets the five print options from the
        /// user's choices on that same object and returns it.
        /// </summary>
        public PivotGridSettings GetPivotGridExportSettings(PivotGridExportOptions options) {
            var settings = ExportPivotGridSettings;
            settings.SettingsExport.OptionsPrint.PrintHeadersOnEveryPage = options.PrintHeadersOnEveryPage;
            settings.SettingsExport.OptionsPrint.PrintFilterHeaders = this.ConvertToDefaultBoolean(options.PrintFilterHeaders);
            settings.SettingsExport.OptionsPrint.PrintColumnHeaders = this.ConvertToDefaultBoolean(options.PrintColumnHeaders);
            settings.SettingsExport.OptionsPrint.PrintRowHeaders = this.ConvertToDefaultBoolean(options.PrintRowHeaders);
            settings.SettingsExport.OptionsPrint.PrintDataHeaders = this.ConvertToDefaultBoolean(options.PrintDataHeaders);
            return settings;
        }

        /// <summary>
        /// Same session key as pivotChartIntegrationSettings, so export reads the settings created
        /// for display.
        /// </summary>
        private PivotGridSettings exportPivotGridSettings {
            get { return System.Web.HttpContext.Current.Session["pivotGridSettings" + this._idSession] as PivotGridSettings; }
            set { System.Web.HttpContext.Current.Session["pivotGridSettings" + this._idSession] = value; }
        }

        /// <summary>
        /// Returns the session settings. When the session holds none, it first stores
        /// _pivotGridSettings, the value the constructor set, under that key.
        /// </summary>
        public PivotGridSettings ExportPivotGridSettings {
            get {
                if (exportPivotGridSettings == null)
                    exportPivotGridSettings = _pivotGridSettings;
                return exportPivotGridSettings;
            }
        }
    }
}
