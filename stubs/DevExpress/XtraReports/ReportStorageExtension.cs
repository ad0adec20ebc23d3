// Stand-in for DevExpress.XtraReports.Extensions.ReportStorageExtension: the storage that report layouts are read from by url.
using System.ComponentModel;

namespace DevExpress.XtraReports.Extensions
{
    public abstract class ReportStorageExtension
    {
        internal static ReportStorageExtension Global { get; private set; }

        /// <summary>
        /// Stores only the last extension registered, and layouts are only read through it: there
        /// is no SetData for saving, which the library class has.
        /// </summary>
        public static void RegisterExtensionGlobal(ReportStorageExtension extension)
        {
            Global = extension;
        }

        public abstract byte[] GetData(string url);
        public abstract string GetNewUrl();
        public abstract string[] GetStandardUrls(ITypeDescriptorContext context);
        public abstract bool GetStandardUrlsSupported(ITypeDescriptorContext context);
        public abstract bool IsValidUrl(string url);
    }
}
