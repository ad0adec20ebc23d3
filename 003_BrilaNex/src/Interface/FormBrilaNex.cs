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

            MostraPrincipal();
        }

        /// <summary>
        /// Puts a screen in the window and sizes the window to it.
        /// </summary>
        public void MostraTela(UserControl tela)
        {
            Controls.Clear();
            Controls.Add(tela);
            tela.BackColor = Parametros.isWebApi() ? SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;
            tela.Show();
            MaximumSize = new Size(tela.Width + 15, tela.Height + 30);
            Size = new Size(tela.Width + 15, tela.Height + 30);
        }

        public void MostraPrincipal()
        {
            UCPrincipal uc = new UCPrincipal();
            MostraTela(uc);
            uc.lbTituloLog.Text = "Log de Execução: " + (Parametros.isWebApi() ? "Ixvinia Web" : (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "Ixvinia 2003" : "Ixvinia 2003 Fb"));
        }
    }
}
