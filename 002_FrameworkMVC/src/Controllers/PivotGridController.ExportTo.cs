/*
 * Exports pivot grid data held in session: a helper built from the session id picks a handler by
 * the requested export type and invokes it with export settings and the stored data.
 */
using System.Web.Mvc;
using DevExpress.Web.Mvc;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPivotGrid;
using System.Web.UI.WebControls;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Controllers {
    public partial class PivotGridController : BaseController {
        public ActionResult ExportTo([Bind]PivotGridExportOptions options, [Bind]string idSessionPivotGrid) {
            PivotGridHelper objPivotGrid = new PivotGridHelper(idSessionPivotGrid, false);
            // The data is read under "dtPivotGrid" plus the same id that built the helper, so both
            // refer to one grid.
            return objPivotGrid.ExportTypes[options.ExportType].Method.Invoke(
                objPivotGrid.GetPivotGridExportSettings(options),
                Session["dtPivotGrid" + idSessionPivotGrid]
                );
        }
    }
}
