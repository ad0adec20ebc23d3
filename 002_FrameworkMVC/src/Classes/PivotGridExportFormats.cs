/*
 * Six export formats numbered 0 to 5, so Pdf is the default.
 */
namespace FrameworkMVC.Classes
{
    public enum PivotGridExportFormats
    {
        Pdf,
        Excel,
        Mht,
        Rtf,
        Text,
        Html
    }
}
