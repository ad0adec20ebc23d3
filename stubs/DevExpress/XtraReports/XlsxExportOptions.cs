// Stand-in for DevExpress.XtraPrinting export options (the XLSX export writes CSV here, one sheet).
namespace DevExpress.XtraPrinting
{
    public enum XlsxExportMode { SingleFile }

    public class XlsxExportOptions
    {
        public XlsxExportMode ExportMode { get; set; }
    }
}
