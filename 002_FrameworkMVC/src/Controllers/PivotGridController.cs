/*
 * Serves pivot grid partial views, with the id argument choosing which session entries feed the
 * grid.
 */
using DevExpress.Data.PivotGrid;
using DevExpress.Web.Mvc;
using DevExpress.Web.ASPxPivotGrid;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Models;
using System.Web.Mvc;
using System.Data.Odbc;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {

        private RepoFactory GetRepoFactory
        {
            // Each read of this property builds a new factory instead of reusing one.
            get { return new RepoFactory(false); }
        }
        #region Cube


        public ActionResult CompactLayoutPartial(string id)
        {
            // The id only travels inside the model; no session data is read here.
            var partial = new PartialPivotGridViewer() { IdSessionPivotGrid = id };
            return PartialView("~/Views/Shared/_pivotGridPartial.cshtml", partial);
        }

        public ActionResult PivotGridPartial(string id)
        {
            // For id "7" this reads "dtPivotGrid7"; a key never stored yields null.
            object valor = Session["dtPivotGrid" + id];
            ViewBag.IdSessionPivotGrid = id;
            ViewBag.Modelo = Session["cuboPivotGrid" + id];
            ViewBag.Dinamico = false;

            return PartialView("_pivotGridPartial", valor);
        }


        #endregion
    }
}
