/*
 * Home screen that polls once a second. Each tick copies the shared execution log into the text
 * box. When the static CuponsCarregados flag is false, the tick also reads the company's latest
 * coupons into the grid. Double-clicking a row or pressing a header button stops the timer and
 * then hands a new screen to the parent FormBrilaNex.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BrilaNex.Interface
{
    /// <summary>
    /// Home screen: the execution log of the SAT threads and the latest coupons of the company.
    /// The coupon list is read again whenever CuponsCarregados is false; the integration sets it
    /// false after each coupon.
    /// </summary>
    public class UCPrincipal : UserControl
    {
        /// <summary>
        /// Static, so code outside this screen can ask for a reload; the constructor clears it, so
        /// each new home screen loads the coupons once.
        /// </summary>
        public static bool CuponsCarregados;

        private Panel panel1;
        private Label lbTitulo;
        private Button btnImpressao;
        private Button btnConfiguracao;
        public Label lbTituloLog;
        private TextBox txtLog;
        private Label lbCupons;
        private DataGridView dgCupons;
        private Timer timerLog;
        private System.ComponentModel.IContainer components;

        public UCPrincipal()
        {
            InitializeComponent();
            CuponsCarregados = false;
        }

        private void timerLog_Tick(object sender, EventArgs e)
        {
            string log = ObLogExecucao.GetMessage();
            // The text is replaced only when it changed, so the caret is not pushed to the end
            // every second while the user is reading.
            if (log != txtLog.Text)
            {
                txtLog.Text = log;
                txtLog.SelectionStart = txtLog.Text.Length;
                txtLog.ScrollToCaret();
            }
            if (!CuponsCarregados)
            {
                // Set first, so that a failed read is not retried on every tick.
                CuponsCarregados = true;
                CarregaCupons();
            }
        }

        /// <summary>
        /// The last twenty sale requests of the company, newest first.
        /// </summary>
        private void CarregaCupons()
        {
            ObGestor gestor = new ObGestor();
            try
            {
                if (!gestor.inicializar())
                    return;
                // SQL Server takes TOP n and the other database type takes FIRST n; web API mode
                // also uses the TOP form.
                string top = (Parametros.isWebApi() || Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL) ? "top" : "first";
                DataTable dt = gestor.ExecuteQuery("SELECT " + top + " 20 Identificador, CodControle, NumeroCupom, Status, DataHoraResposta FROM SatTransacoes WHERE IdEmpresa=@IdEmpresa AND Operacao=1 ORDER BY Identificador DESC",
                    new Dictionary<string, object> { { "IdEmpresa", Parametros.IdEmpresa } });
                if (dt != null)
                    dgCupons.DataSource = dt;
            }
            catch (Exception ex)
            {
                if (gestor.log != null)
                    gestor.log.write("[UCPrincipal.CarregaCupons] FALHA: ", ex);
            }
            finally
            {
                // This also runs after the early return when inicializar fails, and it closes the
                // manager only if its log was set.
                if (gestor.log != null)
                    gestor.finalizar();
            }
        }

        private void dgCupons_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 when the header is clicked.
            if (e.RowIndex < 0)
                return;
            DataGridViewRow row = dgCupons.Rows[e.RowIndex];
            // The cells are found by the column names of the SELECT in CarregaCupons, so renaming
            // those columns breaks this lookup.
            MostraTela(new UCImpressao(Funcoes.GetValueInt(row.Cells["CodControle"].Value), Funcoes.GetValueInt(row.Cells["Identificador"].Value)));
        }

        private void btnImpressao_Click(object sender, EventArgs e)
        {
            MostraTela(new UCImpressao(0, 0));
        }

        private void btnConfiguracao_Click(object sender, EventArgs e)
        {
            MostraTela(new UCConfiguracao());
        }

        private void MostraTela(UserControl tela)
        {
            // The old screen is only removed from the form, not disposed, so without this its
            // timer would keep ticking.
            timerLog.Enabled = false;
            ((FormBrilaNex)this.Parent).MostraTela(tela);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new Panel();
            lbTitulo = new Label();
            btnImpressao = new Button();
            btnConfiguracao = new Button();
            lbTituloLog = new Label();
            txtLog = new TextBox();
            lbCupons = new Label();
            dgCupons = new DataGridView();
            timerLog = new Timer(components);
            // 
            // panel1
            // 
            panel1.BackColor = Color.RoyalBlue;
            panel1.Controls.Add(btnConfiguracao);
            panel1.Controls.Add(btnImpressao);
            panel1.Controls.Add(lbTitulo);
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(740, 46);
            // 
            // lbTitulo
            // 
            lbTitulo.AutoSize = true;
            lbTitulo.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lbTitulo.ForeColor = Color.White;
            lbTitulo.Location = new Point(9, 11);
            lbTitulo.Name = "lbTitulo";
            lbTitulo.Text = "Central SAT";
            // 
            // btnImpressao
            // 
            btnImpressao.BackColor = SystemColors.GradientActiveCaption;
            btnImpressao.Location = new Point(474, 8);
            btnImpressao.Name = "btnImpressao";
            btnImpressao.Size = new Size(126, 30);
            btnImpressao.Text = "Impressão";
            btnImpressao.UseVisualStyleBackColor = false;
            btnImpressao.Click += new EventHandler(btnImpressao_Click);
            // 
            // btnConfiguracao
            // 
            btnConfiguracao.BackColor = SystemColors.GradientActiveCaption;
            btnConfiguracao.Location = new Point(606, 8);
            btnConfiguracao.Name = "btnConfiguracao";
            btnConfiguracao.Size = new Size(126, 30);
            btnConfiguracao.Text = "Configurações";
            btnConfiguracao.UseVisualStyleBackColor = false;
            btnConfiguracao.Click += new EventHandler(btnConfiguracao_Click);
            // 
            // lbTituloLog
            // 
            lbTituloLog.AutoSize = true;
            lbTituloLog.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lbTituloLog.ForeColor = Color.RoyalBlue;
            lbTituloLog.Location = new Point(9, 55);
            lbTituloLog.Name = "lbTituloLog";
            lbTituloLog.Text = "Log de Execução:";
            // 
            // txtLog
            // 
            txtLog.Location = new Point(12, 78);
            txtLog.Multiline = true;
            txtLog.Name = "txtLog";
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Size = new Size(420, 296);
            // 
            // lbCupons
            // 
            lbCupons.AutoSize = true;
            lbCupons.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lbCupons.ForeColor = Color.RoyalBlue;
            lbCupons.Location = new Point(441, 55);
            lbCupons.Name = "lbCupons";
            lbCupons.Text = "Últimos Cupons:";
            // 
            // dgCupons
            // 
            dgCupons.AllowUserToAddRows = false;
            dgCupons.AllowUserToDeleteRows = false;
            dgCupons.Location = new Point(444, 78);
            dgCupons.Name = "dgCupons";
            dgCupons.ReadOnly = true;
            dgCupons.RowHeadersVisible = false;
            dgCupons.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgCupons.Size = new Size(288, 296);
            dgCupons.CellDoubleClick += new DataGridViewCellEventHandler(dgCupons_CellDoubleClick);
            // 
            // timerLog
            // 
            timerLog.Enabled = true;
            timerLog.Interval = 1000;
            timerLog.Tick += new EventHandler(timerLog_Tick);
            // 
            // UCPrincipal
            // 
            Controls.Add(dgCupons);
            Controls.Add(lbCupons);
            Controls.Add(txtLog);
            Controls.Add(lbTituloLog);
            Controls.Add(panel1);
            Name = "UCPrincipal";
            Size = new Size(740, 384);
        }
    }
}
