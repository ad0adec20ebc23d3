/*
 * Serves DevExpress report layouts from a typed data set. The data set is loaded once per instance
 * from an XML string kept in the session under "XmlCompilado", and is built lazily through the
 * Storage property. Layouts are found by matching the Url column. When the session value is empty,
 * the data set stays empty and every lookup finds nothing.
 */
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Relatorios;
using FrameworkMVC.Relatorios.ReportData;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;


using FrameworkMVC.Classes.Relatorio.Services;


namespace FrameworkMVC.Classes.Relatorio.Services
{
    public class CustomReportStorage : ReportStorageExtension 
    {

        /// <summary>
        /// Stays null until GetStorage runs and is then reused, so this instance doesn't see later
        /// changes to the session value.
        /// </summary>
        private Storage dataSet = null;

        protected Storage.ReportDataTable Storage
        {
            get
            {
                GetStorage();

                return dataSet.Report;
            }
        }

        private void GetStorage()
        {
            if (dataSet == null)
            {
                dataSet = new Storage();
                if (!string.IsNullOrEmpty((string)HttpContext.Current.Session["XmlCompilado"]))
                {
                    // The session string is turned back into UTF-8 bytes so ReadXml can read it as
                    // a stream, taking the schema from the XML itself.
                    byte[] compactedBytes = Encoding.UTF8.GetBytes((string)HttpContext.Current.Session["XmlCompilado"]);
                    MemoryStream ms = new MemoryStream(compactedBytes);
                    dataSet.ReadXml(ms, XmlReadMode.ReadSchema);
                }
            }
        }
        public CustomReportStorage()
        {
            GetStorage();
        }

        protected byte[] LayoutArray(XtraReport r)
        {
            using (var ms = new MemoryStream())
            {
                r.SaveLayout(ms);
                return ms.ToArray();
            }
        }

        public override byte[] GetData(string url)
        {
            // Takes the first row whose Url equals the given url exactly; with no match an empty
            // array is returned rather than null.
            var row = Storage.Where(r => r.Url == url).FirstOrDefault();
            return row == null ? new byte[0] : row.Content;
        }

        public XtraReport GetReport(string url, DataSet ds)
        {
            byte[] reportBytes = GetData(url);

            MemoryStream memoryStream = new MemoryStream(reportBytes);

            XtraReport r = XtraReport.FromStream(memoryStream, true);
            r.DataSource = ds;
            return r;
        }

        public override string GetNewUrl()
        {
            return string.Empty;
        }

        public override string[] GetStandardUrls(ITypeDescriptorContext context)
        {
            var s = Storage.Select(r => r);
            // For a subreport, the row whose Id matches the root report's StorageId extension is
            // left out of the list, e.g. with StorageId "3" the row with Id 3 is dropped.
            if (context != null && context.Instance is XRSubreport)
            {
                XRSubreport subreport = context.Instance as XRSubreport;
                string storageID;
                if (subreport.RootReport != null && subreport.RootReport.Extensions.TryGetValue("StorageId", out storageID))
                    return s.Where(r => r.Id.ToString() != storageID).Select(r => r.Url).ToArray();
            }
            return s.Select(r => r.Url).ToArray();
        }
        public override bool GetStandardUrlsSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Accepts any url with at least one non-whitespace character, without checking that it
        /// exists in storage.
        /// </summary>
        public override bool IsValidUrl(string url)
        {
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrWhiteSpace(url))
            {
                return true;
            }

            return false;
        }
    }
}
