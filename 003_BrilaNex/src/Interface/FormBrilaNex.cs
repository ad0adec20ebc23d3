using CentralSAT.Suporte;
using System.Drawing;
using System.Windows.Forms;

namespace BrilaNex.Interface
{
    /// <summary>
    /// The main window. It holds one screen at a time; the screens swap themselves in its
    /// Controls. It opens on UCPrincipal.
    /// </summary>
    public class FormBrilaNex : Form
    {
        public FormBrilaNex()
        {
            Text = "Central SAT";
            Name = "FormBrilaNex";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            UCPrincipal uc = new UCPrincipal();
            Controls.Add(uc);
            uc.BackColor = Parametros.isWebApi() ? SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;
            uc.lbTituloLog.Text = "Log de Execução: " + (Parametros.isWebApi() ? "Ixvinia Web" : (Parametros.TipoBanco == 0 ? "Ixvinia 2003" : "Ixvinia 2003 Fb"));
            uc.Show();
            MaximumSize = new Size(uc.Width + 15, uc.Height + 30);
            Size = new Size(uc.Width + 15, uc.Height + 30);
        }
    }
}
