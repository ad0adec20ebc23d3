/*
 * Two report views: Grid is 0 and the default, PivotGrid is 1.
 */
using System.Web;

namespace FrameworkMVC.Classes.Relatorio
{
    public enum ETipoVisualizacaoRelatorio
    {
        Grid,
        PivotGrid
    }
}
