namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Opções de exportação da pivot grid postadas pela tela.
    /// </summary>
    public class PivotGridExportOptions
    {
        public PivotGridExportFormats ExportType { get; set; }

        public bool PrintHeadersOnEveryPage { get; set; }

        public bool PrintFilterHeaders { get; set; }

        public bool PrintColumnHeaders { get; set; }

        public bool PrintRowHeaders { get; set; }

        public bool PrintDataHeaders { get; set; }
    }
}
