/*
 * A WinForms user control that links each user to an installed printer, lists the existing links
 * in a grid, and lets the operator save, delete or test-print one link. On load it opens an
 * ObGestor, gets the users and links through UsuarioImpressaoFactory, and fills the printer combo
 * from PrinterSettings.InstalledPrinters. All edits go through one shared field, objetoAtual:
 * choosing a user creates it as an INSERT, choosing a printer writes into it, and double-clicking
 * a grid row rebuilds it as an UPDATE. Save and delete send it to AlteraUsuarioImpressao, and the
 * list that call returns replaces the link list and the grid. The back button finalizes the gestor
 * and puts UCConfiguracao in the parent form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CentralSAT.Relatorio;
using CentralSAT.Objetos;
using BrilaNex.DataBase.CupomFiscal;
using BrilaNex.Objetos;
using System.Drawing.Printing;
using CentralSAT.Suporte;

namespace BrilaNex.Interface
{
    public class UCImpressoraUsuario : UserControl
    {
        /// <summary>
        /// Created and initialized in the Load handler and finalized by the back button; the
        /// factory and the printer test both use it.
        /// </summary>
        private ObGestor gestor;
        private Boolean isUpdate;
        private UsuarioImpressaoFactory usuarioImpressaoFc;
        /// <summary>
        /// Kept in the same order as cbUsuario, because handlers turn cbUsuario.SelectedIndex
        /// straight into an index into this list.
        /// </summary>
        private List<ObUsuario> listaUsuarios;
        /// <summary>
        /// Replaced by the list that each save or delete returns, so the grid always shows the
        /// factory's latest result.
        /// </summary>
        private List<ObSatImpressao> listaSatImpressoes;
        /// <summary>
        /// Kept in the same order as cbImpressoras. Index 0 is an entry added before the installed
        /// printers, with no Id or Descricao set here.
        /// </summary>
        private List<ObImpressora> listaImpressoras;
        /// <summary>
        /// The pending edit. The combo handlers and the double-click handler create or change it,
        /// and save, delete and test read it.
        /// </summary>
        private ObSatImpressao objetoAtual;

        public UCImpressoraUsuario()
        {
            isUpdate = true;
            InitializeComponent();
            foreach(String p in PrinterSettings.InstalledPrinters){
                Console.WriteLine(p);
            }
          
        }

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            // Closes the gestor before this control is dropped from the form, since the next
            // screen makes no use of it.
            gestor.finalizar();
            UCConfiguracao tela = new UCConfiguracao();
            // The cast assumes the control sits directly inside a FormBrilaNex. Clearing that
            // form's controls removes this control too.
            FormBrilaNex form = (FormBrilaNex)this.Parent;
            form.Controls.Clear();
            form.Controls.Add(tela);
            tela.BackColor = Parametros.isWebApi() ? SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;
            tela.Show();
            form.Width = tela.Width + 15;
            form.Height = tela.Height + 50;
            // The maximum size is set before Size so the final size, the child's size plus 15 wide
            // and 30 high, is not cut down by the old maximum.
            form.MaximumSize = new Size(tela.Width + 15, tela.Height + 30);
            form.Size = new Size(tela.Width + 15, tela.Height + 30);
        }

        private void UCConfiguracao_Load(object sender, EventArgs e)
        {
            btnExcluir.Enabled = false;
            gestor = new ObGestor();
            // If initialization fails, no list is loaded and the combos keep their designer items.
            if (gestor.inicializar())
            {
                usuarioImpressaoFc = UsuarioImpressaoFactory.getInstancia(gestor);
                listaUsuarios = usuarioImpressaoFc.AdquireUsuarios();
                // cbUsuario is bound before cbImpressoras because the printer handler writes into
                // objetoAtual, which only the user handler creates.
                cbUsuario.DataSource = listaUsuarios;
                cbUsuario.DisplayMember = "Descricao";
                cbUsuario.ValueMember = "IdUsuario";
                cbUsuario.DropDownStyle = ComboBoxStyle.DropDownList;
                listaImpressoras = new List<ObImpressora>();
                ObImpressora imp = new ObImpressora();
                
                // This first entry stays at index 0, which save and delete select again to clear
                // the printer choice.
                listaImpressoras.Add(imp);
                foreach (String p in PrinterSettings.InstalledPrinters)
                {
                    imp = new ObImpressora();
                    imp.Id = p;
                    imp.Descricao = p;
                    listaImpressoras.Add(imp);
                }
                cbImpressoras.DataSource = listaImpressoras;
                cbImpressoras.DisplayMember = "Descricao";
                cbImpressoras.ValueMember = "Id";
                cbImpressoras.DropDownStyle = ComboBoxStyle.DropDownList;
                listaSatImpressoes = usuarioImpressaoFc.AdquireSatImpressao();
                montaGrid();
            }
        }

        /// <summary>
        /// Rebuilds the grid from listaSatImpressoes in list order. Row indexes in the table then
        /// match list indexes, which the double-click handler relies on. Users cannot add or delete
        /// rows to break this.
        /// </summary>
        public void montaGrid()
        {
            DataTable table = new DataTable();
            table.TableName = "Impressoes";
            table.Columns.Add("CodUsuario");
            table.Columns.Add("NomeUsuario");
            table.Columns.Add("IdEmpresa");
            table.Columns.Add("Impressora");
            foreach (ObSatImpressao satImp in listaSatImpressoes)
            {
                table.Rows.Add(satImp.CodUsuario, satImp.NomeUsuario, satImp.IdEmpresa , satImp.Impressora);
            }

            dgSatImpressao.DataSource = table;
        }


        private void timerAlerta_Tick(object sender, EventArgs e)
        {
            lbAviso.Visible = false;
            timerAlerta.Enabled = false;
        }

        private void cbUsuario_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new object is built on every user change, so a printer chosen earlier is dropped
            // and must be chosen again after the user. Company 3 shows as "03", 12 as "12", and 0
            // as "0".
            objetoAtual = new ObSatImpressao();
            objetoAtual.CodUsuario = listaUsuarios[cbUsuario.SelectedIndex].IdUsuario;
            objetoAtual.IdEmpresa = listaUsuarios[cbUsuario.SelectedIndex].IdEmpresa;
            objetoAtual.NomeUsuario = listaUsuarios[cbUsuario.SelectedIndex].Apelido;
            objetoAtual.Operacao = ObSatImpressao.INSERT;
            btnExcluir.Enabled = false;
            if (objetoAtual.IdEmpresa != 0)
            {
                txtIdEmpresa.Text = Convert.ToString(objetoAtual.IdEmpresa).PadLeft(2, '0');
            }
            else
            {
                txtIdEmpresa.Text = "0";
            }
        }

        private void dgSatImpressao_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            Int32 rowIndex = e.RowIndex;
            if (rowIndex < 0)
            {
                return;
            }
            // Maps the clicked view row back to its DataTable row, so the list index stays right
            // even after the grid is sorted by a column.
            rowIndex = ((DataTable)dgSatImpressao.DataSource).Rows.IndexOf(((DataRowView)dgSatImpressao.Rows[rowIndex].DataBoundItem).Row);
            txtIdEmpresa.Text = Convert.ToString(listaSatImpressoes[rowIndex].IdEmpresa).PadLeft(2, '0');
            Int32 number = 0;
            // The loop does not stop at a match, so the last matching user wins. If none matches,
            // the combo keeps its current user. Setting SelectedIndex also runs the combo
            // handlers.
            foreach (ObUsuario obUser in listaUsuarios)
            {
                if (obUser.IdUsuario == listaSatImpressoes[rowIndex].CodUsuario)
                {
                    cbUsuario.SelectedIndex = number;
                }
                number++;
            }
            number = 0;
            foreach (ObImpressora obImpressora in listaImpressoras)
            {
                if (obImpressora.Id == listaSatImpressoes[rowIndex].Impressora)
                {
                    cbImpressoras.SelectedIndex = number;
                }
                number++;
            }

            // Rebuilt after the combo handlers have run, so the INSERT object they made is
            // replaced. The printer comes from the row even when no installed printer matched it,
            // while the company comes from the chosen user.
            objetoAtual = new ObSatImpressao();
            objetoAtual.CodUsuario = listaUsuarios[cbUsuario.SelectedIndex].IdUsuario;
            objetoAtual.IdEmpresa = listaUsuarios[cbUsuario.SelectedIndex].IdEmpresa;
            objetoAtual.NomeUsuario = listaUsuarios[cbUsuario.SelectedIndex].Apelido;
            objetoAtual.Impressora = listaSatImpressoes[rowIndex].Impressora;
            objetoAtual.Operacao = ObSatImpressao.UPDATE;
            btnExcluir.Enabled = true;
        }


        private void button1_Click(object sender, EventArgs e)
        {
            if (objetoAtual == null)
            {
                defineAviso("É necessário definir as configurações antes de salvar", false);
                return;
            }
            if (String.IsNullOrEmpty(objetoAtual.Impressora))
            {
                defineAviso("É necessário definir a impressora antes de salvar", false);
                return;
            }
            // A user whose company is 0 cannot be saved; the check on the text form of the number
            // adds nothing beyond the zero test.
            if (String.IsNullOrEmpty(Convert.ToString(objetoAtual.IdEmpresa)) || objetoAtual.IdEmpresa == 0)
            {
                defineAviso("É necessário definir o Usuário e a Empresa antes de salvar", false);
                return;
            }
            listaSatImpressoes = usuarioImpressaoFc.AlteraUsuarioImpressao(objetoAtual);
            montaGrid();
            btnExcluir.Enabled = false;
            // The printer combo is reset first, so its handler writes the blank entry into the
            // just-saved object before the user reset replaces that object.
            cbImpressoras.SelectedIndex = 0;
            cbUsuario.SelectedIndex = 0;
        }


        private void defineAviso(String msg, Boolean sucesso)
        {
            lbAviso.Text = msg;
            // Red marks a failure and green a success. The timer hides the label on its first
            // tick, 5000 ms in the designer.
            if (!sucesso)
            {
                lbAviso.ForeColor = Color.DarkRed;
            }
            else
            {
                lbAviso.ForeColor = Color.DarkGreen;
            }
            lbAviso.Visible = true;
            timerAlerta.Enabled = true;
        }

        private void btnExcluir_Click(object sender, EventArgs e)
        {
            // Only reachable after a double-click enables the button, so objetoAtual then holds
            // the row's user and printer.
            objetoAtual.Operacao = ObSatImpressao.DELETE;
            listaSatImpressoes = usuarioImpressaoFc.AlteraUsuarioImpressao(objetoAtual);
            montaGrid();
            objetoAtual = new ObSatImpressao();
            btnExcluir.Enabled = false;
            cbImpressoras.SelectedIndex = 0;
            cbUsuario.SelectedIndex = 0;
        }

        private void btnTestarImpressora_Click(object sender, EventArgs e)
        {
            if (objetoAtual == null || String.IsNullOrEmpty(objetoAtual.Impressora))
            {
                defineAviso("É necessário definir a impressora para realizar o teste de impressão", false);
                return;
            }
            // Shown before the confirmation. If the operator answers No, this message stays until
            // the timer hides it.
            defineAviso("Aguarde, testando impressão...", true);
            if (MessageBox.Show("Deseja realmente testar a impressão na impressora " + objetoAtual.Impressora + "?", "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // Emitter settings are loaded into the gestor before the test print that uses it.
                gestor.DefineConfiguracaoEmitente();
                RelatorioRep objRelatorioRep = new RelatorioRep();
                if (objRelatorioRep.TesteUsuarioImpressao(gestor, objetoAtual.Impressora))
                {
                    defineAviso("Sucesso no teste de impressão", true);
                }
                else
                {
                    defineAviso("Falha no teste de impressão, verifique os dados", false);
                }
            }
        }

        private void cbImpressoras_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the installed printer name, the Id set in the Load handler, on the pending
            // object.
            objetoAtual.Impressora = listaImpressoras[cbImpressoras.SelectedIndex].Id;
        }


        #region Designer Generated Code

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo items added here are replaced when the Load handler binds the lists. The timer
        /// and binding source are created in components, so Dispose releases them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            panel1 = new System.Windows.Forms.Panel();
            btnVoltar = new System.Windows.Forms.Button();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            lbTitulo = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            cbUsuario = new System.Windows.Forms.ComboBox();
            label4 = new System.Windows.Forms.Label();
            txtIdEmpresa = new System.Windows.Forms.TextBox();
            timerAlerta = new System.Windows.Forms.Timer(this.components);
            dgSatImpressao = new System.Windows.Forms.DataGridView();
            txtImpressora = new System.Windows.Forms.TextBox();
            lbAviso = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            btnTestarImpressora = new System.Windows.Forms.Button();
            btnExcluir = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            obLogExecucaoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            cbImpressoras = new System.Windows.Forms.ComboBox();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgSatImpressao).BeginInit();
            ((System.ComponentModel.ISupportInitialize)obLogExecucaoBindingSource).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.RoyalBlue;
            panel1.Controls.Add(btnVoltar);
            panel1.Controls.Add(pictureBox1);
            panel1.Controls.Add(lbTitulo);
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(740, 46);
            panel1.TabIndex = 3;
            // 
            // btnVoltar
            // 
            btnVoltar.FlatAppearance.BorderSize = 0;
            btnVoltar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnVoltar.Image = Properties.Resources.arrow_left_green1;
            btnVoltar.Location = new System.Drawing.Point(694, 7);
            btnVoltar.Name = "btnVoltar";
            btnVoltar.Size = new System.Drawing.Size(40, 33);
            btnVoltar.TabIndex = 5;
            btnVoltar.UseVisualStyleBackColor = true;
            btnVoltar.Click += new System.EventHandler(btnVoltar_Click);
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.printer_add;
            pictureBox1.Location = new System.Drawing.Point(9, 4);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(34, 38);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 4;
            pictureBox1.TabStop = false;
            // 
            // lbTitulo
            // 
            lbTitulo.AutoSize = true;
            lbTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbTitulo.ForeColor = System.Drawing.Color.White;
            lbTitulo.Location = new System.Drawing.Point(42, 11);
            lbTitulo.Name = "lbTitulo";
            lbTitulo.Size = new System.Drawing.Size(257, 25);
            lbTitulo.TabIndex = 3;
            lbTitulo.Text = "Impressora por Usuário";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.ForeColor = System.Drawing.Color.RoyalBlue;
            label2.Location = new System.Drawing.Point(9, 59);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(133, 18);
            label2.TabIndex = 6;
            label2.Text = "Dispositivo SAT:";
            // 
            // cbUsuario
            // 
            cbUsuario.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            cbUsuario.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbUsuario.FormattingEnabled = true;
            cbUsuario.Items.AddRange(new object[] {
            "TANCA - InteliSat",
            "GERTEC - GerSat"});
            cbUsuario.Location = new System.Drawing.Point(12, 80);
            cbUsuario.Name = "cbUsuario";
            cbUsuario.Size = new System.Drawing.Size(228, 26);
            cbUsuario.TabIndex = 7;
            cbUsuario.SelectedIndexChanged += new System.EventHandler(cbUsuario_SelectedIndexChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label4.ForeColor = System.Drawing.Color.RoyalBlue;
            label4.Location = new System.Drawing.Point(244, 59);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(80, 18);
            label4.TabIndex = 10;
            label4.Text = "Empresa:";
            // 
            // txtIdEmpresa
            // 
            txtIdEmpresa.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtIdEmpresa.Location = new System.Drawing.Point(247, 80);
            txtIdEmpresa.Name = "txtIdEmpresa";
            txtIdEmpresa.ReadOnly = true;
            txtIdEmpresa.RightToLeft = System.Windows.Forms.RightToLeft.No;
            txtIdEmpresa.Size = new System.Drawing.Size(88, 24);
            txtIdEmpresa.TabIndex = 11;
            txtIdEmpresa.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // timerAlerta
            // 
            timerAlerta.Interval = 5000;
            timerAlerta.Tick += new System.EventHandler(timerAlerta_Tick);
            // 
            // dgSatImpressao
            // 
            dgSatImpressao.AllowUserToAddRows = false;
            dgSatImpressao.AllowUserToDeleteRows = false;
            dgSatImpressao.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgSatImpressao.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgSatImpressao.Location = new System.Drawing.Point(12, 112);
            dgSatImpressao.Name = "dgSatImpressao";
            dgSatImpressao.ReadOnly = true;
            dgSatImpressao.Size = new System.Drawing.Size(713, 150);
            dgSatImpressao.TabIndex = 16;
            dgSatImpressao.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(dgSatImpressao_CellDoubleClick);
            // 
            // txtImpressora
            // 
            txtImpressora.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtImpressora.Location = new System.Drawing.Point(341, 268);
            txtImpressora.Name = "txtImpressora";
            txtImpressora.Size = new System.Drawing.Size(283, 24);
            txtImpressora.TabIndex = 17;
            txtImpressora.Visible = false;
            // 
            // lbAviso
            // 
            lbAviso.AutoSize = true;
            lbAviso.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbAviso.ForeColor = System.Drawing.Color.DarkGreen;
            lbAviso.Location = new System.Drawing.Point(9, 330);
            lbAviso.Name = "lbAviso";
            lbAviso.Size = new System.Drawing.Size(52, 18);
            lbAviso.TabIndex = 15;
            lbAviso.Text = "label5";
            lbAviso.Visible = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.ForeColor = System.Drawing.Color.RoyalBlue;
            label1.Location = new System.Drawing.Point(338, 59);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(98, 18);
            label1.TabIndex = 19;
            label1.Text = "Impressora:";
            // 
            // btnTestarImpressora
            // 
            btnTestarImpressora.AutoSize = true;
            btnTestarImpressora.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            btnTestarImpressora.Cursor = System.Windows.Forms.Cursors.Hand;
            btnTestarImpressora.FlatAppearance.BorderSize = 0;
            btnTestarImpressora.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnTestarImpressora.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnTestarImpressora.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnTestarImpressora.Image = Properties.Resources.printer_view;
            btnTestarImpressora.Location = new System.Drawing.Point(629, 75);
            btnTestarImpressora.Name = "btnTestarImpressora";
            btnTestarImpressora.Size = new System.Drawing.Size(30, 30);
            btnTestarImpressora.TabIndex = 21;
            btnTestarImpressora.Tag = "";
            btnTestarImpressora.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            btnTestarImpressora.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btnTestarImpressora.UseVisualStyleBackColor = false;
            btnTestarImpressora.Click += new System.EventHandler(btnTestarImpressora_Click);
            // 
            // btnExcluir
            // 
            btnExcluir.AutoSize = true;
            btnExcluir.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            btnExcluir.Cursor = System.Windows.Forms.Cursors.Hand;
            btnExcluir.FlatAppearance.BorderSize = 0;
            btnExcluir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnExcluir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnExcluir.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnExcluir.Image = Properties.Resources.delete24;
            btnExcluir.Location = new System.Drawing.Point(695, 76);
            btnExcluir.Name = "btnExcluir";
            btnExcluir.Size = new System.Drawing.Size(30, 30);
            btnExcluir.TabIndex = 20;
            btnExcluir.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            btnExcluir.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btnExcluir.UseVisualStyleBackColor = false;
            btnExcluir.Click += new System.EventHandler(btnExcluir_Click);
            // 
            // button1
            // 
            button1.AutoSize = true;
            button1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            button1.Cursor = System.Windows.Forms.Cursors.Hand;
            button1.FlatAppearance.BorderSize = 0;
            button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            button1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            button1.Image = Properties.Resources.disk_blue24;
            button1.Location = new System.Drawing.Point(662, 75);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(30, 30);
            button1.TabIndex = 18;
            button1.Tag = "";
            button1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            button1.UseVisualStyleBackColor = false;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // obLogExecucaoBindingSource
            // 
            obLogExecucaoBindingSource.DataSource = typeof(CentralSAT.Objetos.ObLogExecucao);
            // 
            // cbImpressoras
            // 
            cbImpressoras.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            cbImpressoras.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbImpressoras.FormattingEnabled = true;
            cbImpressoras.Items.AddRange(new object[] {
            "TANCA - InteliSat",
            "GERTEC - GerSat"});
            cbImpressoras.Location = new System.Drawing.Point(341, 79);
            cbImpressoras.Name = "cbImpressoras";
            cbImpressoras.Size = new System.Drawing.Size(283, 26);
            cbImpressoras.TabIndex = 22;
            cbImpressoras.SelectedIndexChanged += new System.EventHandler(cbImpressoras_SelectedIndexChanged);
            // 
            // UCImpressoraUsuario
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            Controls.Add(cbImpressoras);
            Controls.Add(btnTestarImpressora);
            Controls.Add(btnExcluir);
            Controls.Add(label1);
            Controls.Add(button1);
            Controls.Add(txtImpressora);
            Controls.Add(dgSatImpressao);
            Controls.Add(lbAviso);
            Controls.Add(txtIdEmpresa);
            Controls.Add(label4);
            Controls.Add(cbUsuario);
            Controls.Add(label2);
            Controls.Add(panel1);
            MaximumSize = new System.Drawing.Size(740, 384);
            MinimumSize = new System.Drawing.Size(740, 384);
            Name = "UCImpressoraUsuario";
            Size = new System.Drawing.Size(740, 384);
            Load += new System.EventHandler(UCConfiguracao_Load);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgSatImpressao).EndInit();
            ((System.ComponentModel.ISupportInitialize)obLogExecucaoBindingSource).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbTitulo;
        private System.Windows.Forms.Button btnVoltar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbUsuario;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtIdEmpresa;
        private System.Windows.Forms.Timer timerAlerta;
        private System.Windows.Forms.DataGridView dgSatImpressao;
        private System.Windows.Forms.BindingSource obLogExecucaoBindingSource;
        private System.Windows.Forms.TextBox txtImpressora;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lbAviso;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnExcluir;
        private System.Windows.Forms.Button btnTestarImpressora;
        private System.Windows.Forms.ComboBox cbImpressoras;



        #endregion

        /// <summary>
        /// Owns the timer and binding source, and Dispose releases it when disposing is true.
        /// </summary>
        private IContainer components;
    }
}
