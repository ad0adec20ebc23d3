/*
 * Model bundling a DevExpress XtraReport, its DataSet and a string IdSessionReport for the report
 * viewer partial.
 */
using System.Data;
using DevExpress.XtraReports.UI;

namespace FrameworkMVC.Models
{
    public class PartialReportViewer
    {
        #region Propriedades

        public string IdSessionReport { get; set; }
        public XtraReport Report { get; set; }
        public DataSet DataSet { get; set; }

        #endregion
    }
}
