using System;
using System.Drawing;
using System.Windows.Forms;

namespace CentralSAT.Interface
{
    /// <summary>
    /// Progress window that WDAlert shows while a job runs: a title, the messages so far and
    /// the progress of the current step.
    /// </summary>
    public class FormAlertaExec : Form
    {
        private readonly Label lbTitulo = new Label();
        private readonly TextBox txtMensagens = new TextBox();
        private readonly ProgressBar pbEtapa = new ProgressBar();

        public FormAlertaExec()
        {
            Text = "Central SAT";
            Size = new Size(420, 240);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ShowInTaskbar = false;

            lbTitulo.Dock = DockStyle.Top;
            lbTitulo.Height = 28;
            lbTitulo.Font = new Font(Font, FontStyle.Bold);
            lbTitulo.TextAlign = ContentAlignment.MiddleLeft;

            txtMensagens.Dock = DockStyle.Fill;
            txtMensagens.Multiline = true;
            txtMensagens.ReadOnly = true;
            txtMensagens.ScrollBars = ScrollBars.Vertical;

            pbEtapa.Dock = DockStyle.Bottom;
            pbEtapa.Height = 20;

            Controls.Add(txtMensagens);
            Controls.Add(pbEtapa);
            Controls.Add(lbTitulo);
        }

        public void mudaTitulo(string titulo)
        {
            lbTitulo.Text = titulo;
        }

        /// <summary>
        /// Adds a message; etapa is the percent done, -1 leaves the bar where it is.
        /// </summary>
        public void setMensagemAlerta(string msg, int etapa)
        {
            // Text is set rather than appended: AppendText scrolls the box, and under Mono a scroll
            // from this pool thread can wait forever for an X event the UI thread has taken.
            txtMensagens.Text += msg + Environment.NewLine;
            if (etapa >= 0)
                pbEtapa.Value = Math.Min(etapa, pbEtapa.Maximum);
        }
    }
}
