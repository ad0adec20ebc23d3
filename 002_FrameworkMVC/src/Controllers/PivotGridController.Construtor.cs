/*
 * Supplies the parameterless constructor for the partial PivotGridController, which calls the
 * BaseController constructor and does no other setup.
 */
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Data.PivotGrid;
using FrameworkMVC.Classes.Relatorio;
using DevExpress.Web;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        public PivotGridController() : base()
        { }
    }
}
