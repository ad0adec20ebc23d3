// Stand-in for DevExpress report printing (Print extensions, ReportPrintTool): a print is the report's text written to a spool folder.
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DevExpress.XtraReports.UI
{
    public static class ImpressaoRelatorio
    {
        public static void Print(this XtraReport report)
        {
            Spool.Imprimir(report.PrinterName, report.Documento);
        }

        public static void Print(this XtraReport report, string printerName)
        {
            Spool.Imprimir(printerName, report.Documento);
        }
    }

    public class ConfiguracaoImpressora
    {
        public string PrinterName { get; set; }
    }

    public class ReportPrintTool : IDisposable
    {
        readonly XtraReport report;

        public ReportPrintTool(XtraReport report)
        {
            this.report = report;
            PrinterSettings = new ConfiguracaoImpressora { PrinterName = report.PrinterName };
        }

        public ConfiguracaoImpressora PrinterSettings { get; private set; }

        // The settings file holds the printer name alone.
        public void LoadPrinterSettings(string path)
        {
            PrinterSettings.PrinterName = File.ReadAllText(path).Trim();
        }

        public void SavePrinterSettings(string path)
        {
            File.WriteAllText(path, PrinterSettings.PrinterName ?? "");
        }

        public void Print()
        {
            Spool.Imprimir(PrinterSettings.PrinterName, report.Documento);
        }

        // Asks for the printer and prints when the user confirms.
        public bool PrintDialog()
        {
            using (var form = new Form { Text = "Imprimir", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(360, 90), MinimizeBox = false, MaximizeBox = false })
            {
                var impressoras = new ComboBox { Left = 10, Top = 12, Width = 340 };
                impressoras.Items.AddRange(ImpressorasInstaladas());
                impressoras.Text = string.IsNullOrEmpty(PrinterSettings.PrinterName) ? Spool.ImpressoraPadrao() : PrinterSettings.PrinterName;
                var ok = new Button { Text = "Imprimir", DialogResult = DialogResult.OK, Left = 190, Top = 50, Width = 75 };
                var cancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Left = 275, Top = 50, Width = 75 };
                form.Controls.AddRange(new Control[] { impressoras, ok, cancelar });
                form.AcceptButton = ok;
                form.CancelButton = cancelar;
                if (form.ShowDialog() != DialogResult.OK) return false;
                PrinterSettings.PrinterName = impressoras.Text;
            }
            Print();
            return true;
        }

        static object[] ImpressorasInstaladas()
        {
            return System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<object>().ToArray();
        }

        // Called from another thread, the preview opens on the thread that owns the main window (the first open form):
        // under Mono, windows that several threads run at once wait on each other's X events. It opens modeless there, as
        // a dialog of another thread leaves the main window live on Windows, and this thread waits until it closes.
        public void ShowRibbonPreviewDialog()
        {
            Form principal = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (principal != null && principal.InvokeRequired)
            {
                using (var fechada = new ManualResetEvent(false))
                {
                    principal.Invoke(new Action(() => { var form = Previa(); form.FormClosed += delegate { fechada.Set(); }; form.Show(); }));
                    fechada.WaitOne();
                }
                return;
            }
            using (var form = Previa())
                form.ShowDialog();
        }

        Form Previa()
        {
            var form = new Form { Text = "Visualização de impressão - " + report.Name, StartPosition = FormStartPosition.CenterScreen, Size = new Size(800, 600) };
            // A label in a scrolling panel: a text box scrolls to its caret while its handle is
            // made, which under Mono waits on X events that the main thread's loop takes.
            var painel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
            painel.Controls.Add(new Label { AutoSize = true, Font = new Font(FontFamily.GenericMonospace, 9f), Text = report.Documento });
            var imprimir = new Button { Text = "Imprimir", Dock = DockStyle.Top };
            imprimir.Click += delegate { Print(); form.Close(); };
            form.Controls.Add(painel);
            form.Controls.Add(imprimir);
            return form;
        }

        public void Dispose() { }
    }

    internal static class Spool
    {
        static int contador;

        public static string ImpressoraPadrao()
        {
            string nome = new PrinterSettings().PrinterName;
            return string.IsNullOrEmpty(nome) ? "padrao" : nome;
        }

        // One file per print in the folder set by PastaSpool (default: "spool" beside the program).
        public static string Imprimir(string impressora, string documento)
        {
            if (string.IsNullOrEmpty(impressora)) impressora = ImpressoraPadrao();
            string pasta = ConfigurationManager.AppSettings["PastaSpool"];
            pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(pasta) ? "spool" : pasta);
            Directory.CreateDirectory(pasta);
            string nome = new string(impressora.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c).ToArray());
            string arquivo = Path.Combine(pasta, nome + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Interlocked.Increment(ref contador) + ".txt");
            File.WriteAllText(arquivo, documento, Encoding.UTF8);
            return arquivo;
        }
    }
}
