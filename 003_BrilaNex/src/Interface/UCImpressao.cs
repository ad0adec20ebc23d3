/*
 * Looks up one stored fiscal coupon transaction by its control code, shows it in a one-row grid,
 * and lets the user print it, export its request or response XML, copy its control code or mark it
 * for resending. The Load handler creates and initializes the ObGestor that all queries, the print
 * run and the return to the main screen share. A nonzero coupon passed to the constructor starts
 * the lookup at once; otherwise Enter in the code box does. buscaCupom reads the row into dnDados
 * and uses its Status to set the message and which buttons are enabled or visible, handing Status
 * 3 to buscaCupomFalha. The later actions all read dnDados, and their buttons start disabled or
 * hidden and are turned on only after dnDados has been filled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CentralSAT;
using CentralSAT.Objetos;
using CentralSAT.Relatorio;
using CentralSAT.Suporte;
using System.IO;

namespace BrilaNex.Interface
{
    public class UCImpressao : UserControl
    {
        /// <summary>
        /// Created and initialized in the Load handler and finalized by the back button. It runs
        /// every SQL statement here, writes the log and drives the print run, so nothing that uses
        /// it may run before Load.
        /// </summary>
        ObGestor gestor;

        /// <summary>
        /// Rebuilt by each MontaDataGrid call with a single row and bound as the grid's data
        /// source.
        /// </summary>
        DataTable dtInformacoes;
        /// <summary>
        /// Last transaction row read by buscaCupom or buscaCupomFalha, held as an anonymous object
        /// and reached through dynamic binding, so a misspelled member fails only at run time. The
        /// print, XML, copy and resend handlers all read it.
        /// </summary>
        dynamic dnDados;
        /// <summary>
        /// cupomEnviado: when nonzero, Load puts it in the code box and searches at once. idCupom:
        /// when above zero, the query also matches Identificador, picking one transaction among
        /// several with the same control code.
        /// </summary>
        int cupomEnviado, idCupom;
       

        /// <summary>
        /// Ticks counted since the last message. defineAviso resets it, and timerAlerta hides the
        /// message once it reaches 4.
        /// </summary>
        int tempAlerta;

        #region Gerado pelo Visual Studio

        /// <summary>
        /// Owns the two timers, which the Dispose override releases through it.
        /// </summary>
        private IContainer components = null;

        private Panel panel1;
        private PictureBox pictureBox1;
        private Label lbTitulo;
        private Button btnVoltar;
        private Label label1;
        private MaskedTextBox mtxtNumeroCupom;
        private Button btnImprimir;
        private Label lbAviso;
        private Timer timerAlerta;
        private Button btnBuscar;
        private DataGridView dgDados;
        private Timer timerImpressao;
        private Button btnXmlEnvio;
        private Button btnXMLResposta;
        private SaveFileDialog saveFileDialogXML;
        private Button btnCopiarControle;
        #endregion

        /// <summary>
        /// Pass 0 as cupom to open with an empty box and both action buttons disabled. The
        /// constructor only stores the values; the lookup waits for Load because gestor does not
        /// exist yet.
        /// </summary>
        public UCImpressao(Int32 cupom, int id)
        {
            InitializeComponent();
            cupomEnviado = cupom;
            idCupom = id;

            btnBuscar.BackColor = Parametros.isWebApi() ? System.Drawing.SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;
            btnImprimir.BackColor = Parametros.isWebApi() ? System.Drawing.SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;
        }

        /// <summary>
        /// Finalizes gestor, then replaces this control with a fresh UCPrincipal on the parent
        /// form, which must be a FormBrilaNex or the cast throws. The title picks one of three
        /// labels from web mode and database type. The Size set last decides the result: a 700x400
        /// main screen leaves the form at 715x430, even though Height was first set to +50.
        /// </summary>
        private void btnVoltar_Click(object sender, EventArgs e)
        {
            gestor.finalizar();

            UCPrincipal uc = new UCPrincipal();
            FormBrilaNex formInter = (FormBrilaNex)this.Parent;
            formInter.Controls.Clear();
            formInter.Controls.Add(uc);

            uc.BackColor = Parametros.isWebApi() ? System.Drawing.SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;

            uc.lbTituloLog.Text = "Log de Execução: " + (Parametros.isWebApi() ? "Ixvinia Web" : (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "Ixvinia 2003" : "Ixvinia 2003 Fb"));

            uc.Show();
            formInter.Width = uc.Width + 15;
            formInter.Height = uc.Height + 50;
            formInter.MaximumSize = new Size(uc.Width + 15, uc.Height + 30);
            formInter.Size = new Size(uc.Width + 15, uc.Height + 30);
        }

        /// <summary>
        /// gestor must exist before buscaCupom queries, so it is created first. btnBuscar is
        /// switched off on both paths; only a lookup that finds a failed transaction turns it on.
        /// </summary>
        private void UCConfiguracao_Load(object sender, EventArgs e)
        {
            gestor = new ObGestor();
            gestor.inicializar();

            mtxtNumeroCupom.Focus();

            if (cupomEnviado != 0)
            {
                mtxtNumeroCupom.Text = "" + cupomEnviado;

                btnBuscar.Enabled = false;

                buscaCupom();
            }
            else
            {
                btnBuscar.Enabled = false;
                btnImprimir.Enabled = false;
            }
        }

        /// <summary>
        /// Same screen swap as the back button, but it leaves gestor open.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            UCPrincipal uc = new UCPrincipal();
            FormBrilaNex form = (FormBrilaNex)this.Parent;
            form.Controls.Clear();
            form.Controls.Add(uc);

            uc.BackColor = Parametros.isWebApi() ? System.Drawing.SystemColors.ActiveCaption : SystemColors.GradientActiveCaption;

            uc.lbTituloLog.Text = "Log de Execução: " + (Parametros.isWebApi() ? "Ixvinia Web" : (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "Ixvinia 2003" : "Ixvinia 2003 Fb"));

            uc.Show();
            form.Width = uc.Width + 15;
            form.Height = uc.Height + 50;
            form.MaximumSize = new Size(uc.Width + 15, uc.Height + 30);
            form.Size = new Size(uc.Width + 15, uc.Height + 30);
        }

        /// <summary>
        /// The print button does not print here. It starts timerImpressao, whose tick does the work
        /// once.
        /// </summary>
        private void btnSalvar_Click(object sender, EventArgs e)
        {
            timerImpressao.Enabled = true;
        }

        /// <summary>
        /// With the 5000 ms interval, the count goes from 1 to 4 over four ticks and the fifth tick
        /// hides the message, so a message stays about 25 seconds. A new message resets the count
        /// but not the timer's current interval.
        /// </summary>
        private void timerAlerta_Tick(object sender, EventArgs e)
        {
            if (tempAlerta >= 4)
            {
                lbAviso.Visible = false;
                timerAlerta.Enabled = false;
            }
            else
            {
                tempAlerta++;
            }
        }

        /// <summary>
        /// Needs dnDados filled. A fresh table is built on each call, so the grid never holds more
        /// than one row. Operacao 1 shows as Emissão and any other value as Cancelamento. The grid
        /// is made visible here, so callers that call defineAviso with false must do so first or
        /// the grid ends up hidden.
        /// </summary>
        public void MontaDataGrid()
        {
            dtInformacoes = new DataTable();
            dtInformacoes.TableName = "Cupom Fiscal";

            dtInformacoes.Columns.Add("Id");
            dtInformacoes.Columns.Add("Número Cupom");
            dtInformacoes.Columns.Add("Código Controle");
            dtInformacoes.Columns.Add("Número Sessao");
            dtInformacoes.Columns.Add("Operação");
            dtInformacoes.Columns.Add("Data Emissão");
            dtInformacoes.Columns.Add("Código Retorno");
            dtInformacoes.Columns.Add("Mensagem Retorno");

            var status = dnDados.Operacao == 1 ? "Emissão" : "Cancelamento";

            dtInformacoes.Rows.Add(dnDados.Identificador, dnDados.NumeroCupom, dnDados.CodControle, dnDados.NumeroSessao, status, dnDados.DataHoraResposta, dnDados.CodigoRetorno, dnDados.MensagemRetorno);

            dgDados.DataSource = dtInformacoes;
            dgDados.Visible = true;
        }

        /// <summary>
        /// Resend button (btnBuscar). It is enabled only when a lookup found a failed transaction.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DefinirParaReenviar();
        }

        /// <summary>
        /// Works from the code box text, so the constructor path and the Enter key share it.
        /// Without idCupom, only CodControle and IdEmpresa narrow the rows, and the first row
        /// returned is used.
        /// </summary>
        private void buscaCupom()
        {
            // Trimming makes a box holding only blanks count as empty.
            mtxtNumeroCupom.Text = mtxtNumeroCupom.Text.Trim();

            if (mtxtNumeroCupom.Text.Length == 0)
            {
                defineAviso("É necessário preencher o código de controle", false);
                btnImprimir.Enabled = false;
                return;
            }

            string sql = "SELECT Identificador, NumeroCupom, CodControle, NumeroSessao, Operacao, Status, CodigoRetorno, MensagemRetorno, DataHoraResposta, XmlResposta, XmlRequisicao ";

            if (idCupom > 0)
            {
                sql += "FROM SatTransacoes WHERE CodControle='" + mtxtNumeroCupom.Text + "' AND Identificador='" + idCupom + "' AND IdEmpresa=" + Parametros.IdEmpresa;
            }
            else
            {
                sql += "FROM SatTransacoes WHERE CodControle='" + mtxtNumeroCupom.Text + "' AND (Status=2 OR Status!=2) AND IdEmpresa=" + Parametros.IdEmpresa;
            }

            DataTable dt = gestor.ExecuteQuery1(sql);

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                dnDados = new
                {
                    Identificador = Funcoes.GetValueInt(row["Identificador"]),
                    NumeroCupom = Funcoes.GetValueInt(row["NumeroCupom"]),
                    CodControle = Funcoes.GetValueInt(row["CodControle"]),
                    NumeroSessao = Funcoes.GetValueInt(row["NumeroSessao"]),
                    Operacao = Funcoes.GetValueInt(row["Operacao"]),
                    Status = Funcoes.GetValueInt(row["Status"]),
                    CodigoRetorno = Funcoes.GetValueString(row["CodigoRetorno"]),
                    MensagemRetorno = Funcoes.GetValueString(row["MensagemRetorno"]),
                    DataHoraResposta = Funcoes.GetValueString(row["DataHoraResposta"]),
                    XmlResposta = Convert.ToString(row["XmlResposta"]),
                    XmlRequisicao = Convert.ToString(row["XmlRequisicao"])
                };

                // Only operations 1 and 2 are handled. For any other value dnDados is replaced,
                // but the message, grid and buttons keep their previous state.
                if (dnDados.Operacao == 1 || dnDados.Operacao == 2)
                {
                    // Status 2 is the success case: green message, grid shown and printing
                    // enabled.
                    if (dnDados.Status == 2)
                    {
                        defineAviso("Cupom Fiscal Encontrado!", true);

                        MontaDataGrid();

                        btnImprimir.Enabled = true;
                        btnBuscar.Enabled = false;
                        btnXmlEnvio.Visible = true;
                        btnXMLResposta.Visible = true;
                        btnCopiarControle.Visible = true;
                    }
                    else if (dnDados.Status == 3)
                    {
                        // Status 3 marks this attempt as failed; buscaCupomFalha checks whether
                        // another attempt with the same code succeeded.
                        btnXmlEnvio.Visible = true;
                        btnXMLResposta.Visible = false;
                        btnCopiarControle.Visible = true;

                        buscaCupomFalha();
                    }
                    else if (dnDados.Status == 4)
                    {
                        // Status 4 gives a red message, yet printing stays enabled, because the
                        // message says the send worked but the management record was not updated.
                        defineAviso("Cupom Fiscal Encontrado\r\nEnviado com sucesso, porem não atualizado no IXVINIA!", false);

                        MontaDataGrid();

                        btnImprimir.Enabled = true;
                        btnBuscar.Enabled = false;
                        btnXmlEnvio.Visible = true;
                        btnXMLResposta.Visible = true;
                        btnCopiarControle.Visible = true;
                    }
                    else if (dnDados.Status == 5)
                    {
                        // Status 5 shows the grid but blocks printing, since the message says the
                        // control was deleted from the management system.
                        defineAviso("Este cupom não pode se enviado ou impresso.\r\nO controle foi excluido do sistema de gestão!", false);

                        MontaDataGrid();

                        btnImprimir.Enabled = false;
                        btnBuscar.Enabled = false;
                        btnXmlEnvio.Visible = true;
                        btnXMLResposta.Visible = true;
                        btnCopiarControle.Visible = true;
                    }
                    else
                    {
                        // For any other status, the red message hides the grid, printing is
                        // blocked and the resend button is enabled.
                        defineAviso("Este Cupom esta com falha e não pode ser impresso!", false);

                        btnImprimir.Enabled = false;
                        btnBuscar.Enabled = true;
                        btnXmlEnvio.Visible = true;
                        btnXMLResposta.Visible = true;
                        btnCopiarControle.Visible = true;
                    }
                }

            }
            else
            {
                // When nothing is found, every action is disabled or hidden, though dnDados keeps
                // the previous lookup's row.
                defineAviso("Cupom Fiscal não encontrado!", false);

                btnImprimir.Enabled = false;
                btnBuscar.Enabled = false;
                btnXmlEnvio.Visible = false;
                btnXMLResposta.Visible = false;
                btnCopiarControle.Visible = false;
            }
        }

        /// <summary>
        /// Called only for Status 3, with dnDados holding that failed row. It looks for a Status 2
        /// or 4 row with the same CodControle; if one exists, dnDados is replaced by it and
        /// printing is allowed. Otherwise dnDados stays the failed row, the grid shows it and the
        /// resend button is enabled. btnCopiarControle keeps the visibility buscaCupom set.
        /// </summary>
        private void buscaCupomFalha()
        {
            string sql = "SELECT Identificador, NumeroCupom, CodControle, NumeroSessao, Operacao, Status, CodigoRetorno, MensagemRetorno, DataHoraResposta, XmlResposta, XmlRequisicao FROM SatTransacoes WHERE CodControle='" + dnDados.CodControle + "' AND IdEmpresa=" + Parametros.IdEmpresa + " AND (Status=2 OR Status=4)";

            DataTable dt = gestor.ExecuteQuery1(sql);

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                dnDados = new
                {
                    Identificador = Funcoes.GetValueInt(row["Identificador"]),
                    NumeroCupom = Funcoes.GetValueInt(row["NumeroCupom"]),
                    CodControle = Funcoes.GetValueInt(row["CodControle"]),
                    NumeroSessao = Funcoes.GetValueInt(row["NumeroSessao"]),
                    Operacao = Funcoes.GetValueInt(row["Operacao"]),
                    Status = Funcoes.GetValueInt(row["Status"]),
                    CodigoRetorno = Funcoes.GetValueInt(row["CodigoRetorno"]),
                    MensagemRetorno = Funcoes.GetValueString(row["MensagemRetorno"]),
                    DataHoraResposta = Funcoes.GetValueString(row["DataHoraResposta"]),
                    XmlResposta = Convert.ToString(row["XmlResposta"]),
                    XmlRequisicao = Convert.ToString(row["XmlRequisicao"])
                };


                defineAviso("Este Cupom foi enviado com sucesso em [" + dnDados.DataHoraResposta + "]!", true);


                MontaDataGrid();

                btnImprimir.Enabled = true;
                btnBuscar.Enabled = false;
                btnXmlEnvio.Visible = true;
                btnXMLResposta.Visible = true;
            }
            else
            {
                defineAviso("Este Cupom esta com falha, você pode tentar enviar novamente!", false);

                MontaDataGrid();

                btnImprimir.Enabled = false;
                btnBuscar.Enabled = true;
            }
        }

        /// <summary>
        /// Sets StatusImpCupom to 0 for this control code, in NotasFiscais outside web mode or in
        /// fiCupomFiscal in web mode, where the key column is idnotafiscal. The query result is
        /// ignored, and nothing is sent from here. Disabling btnBuscar blocks a second click until
        /// another lookup enables it.
        /// </summary>
        private void DefinirParaReenviar()
        {
            string sql = "";

            if(!Parametros.isWebApi())
            {
                sql = "UPDATE NotasFiscais SET StatusImpCupom=0 WHERE CodControle='" + dnDados.CodControle + "' AND Empresa=" + Parametros.IdEmpresa;
            }
            else
            {
                sql = "UPDATE fiCupomFiscal SET StatusImpCupom=0 WHERE idnotafiscal='" + dnDados.CodControle + "' AND IdEmpresa=" + Parametros.IdEmpresa;
            }

            gestor.ExecuteQuery1(sql);

            gestor.log.write("PREPARANDO PARA REENVIAR PELO USUARIO: " + dnDados.CodControle);

            defineAviso("Este Cupom será reprocessado em breve", true);

            btnBuscar.Enabled = false;
        }

        /// <summary>
        /// A false sucesso paints the message dark red and hides the grid; true paints it dark
        /// green and leaves the grid alone. Either way tempAlerta is reset and timerAlerta started,
        /// so each message gets its full display time.
        /// </summary>
        private void defineAviso(string msg, bool sucesso)
        {
            lbAviso.Text = msg;
            tempAlerta = 0;

            if (sucesso == false)
            {
                lbAviso.ForeColor = System.Drawing.Color.DarkRed;
                dgDados.Visible = false;
            }
            else
            {
                lbAviso.ForeColor = System.Drawing.Color.DarkGreen;
            }

            lbAviso.Visible = true;
            timerAlerta.Enabled = true;
        }

        /// <summary>
        /// Enter is the only way to start a search typed by the user. It is read on KeyDown, which
        /// every runtime raises for a masked box; Mono's raises no KeyPress.
        /// </summary>
        private void mtxtNumeroCupom_KeyPress(object sender, KeyEventArgs e)
        {
            // Runs the lookup even while btnBuscar is disabled, since that button is the resend
            // action, not a search.
            if (e.KeyCode == Keys.Enter)
            {
                buscaCupom();
            }
        }

        /// <summary>
        /// Disabling the timer first makes each print click produce a single run, which starts
        /// after the default timer interval on the UI thread. The request carries the operation as
        /// text and the stored response XML. gestor holds the request before
        /// DefineConfiguracaoEmitente and RelatorioRep.iniciaProcesso run with it, and the run ends
        /// with the [FIM] alert and -1.
        /// </summary>
        private void timerImpressao_Tick(object sender, EventArgs e)
        {
            timerImpressao.Enabled = false;

            ObRequisicao obRequisicao = new ObRequisicao();
            obRequisicao.Operacao = Convert.ToString(dnDados.Operacao);
            obRequisicao.XmlResposta = dnDados.XmlResposta;
            
            gestor.obRequisicao = obRequisicao;

            gestor.DefineConfiguracaoEmitente();

            RelatorioRep relatorioRep = new RelatorioRep();
            relatorioRep.iniciaProcesso(gestor, 1);

            gestor.SetMensagemAlert("[FIM]", -1);
        }

        /// <summary>
        /// Exports the request XML and is wired to btnXmlEnvio. With NumeroCupom 57 the suggested
        /// name is XmlEnvio_Cupom57, and DefaultExt adds .xml. FileMode.Create overwrites an
        /// existing file. Cancelling the dialog copies the XML to the clipboard instead.
        /// </summary>
        private void btnConfigurarImpressora_Click(object sender, EventArgs e)
        {
            saveFileDialogXML.Title = "Salvar Arquivo XML de Envio";
            saveFileDialogXML.Filter = "XML File|*.xml";
            saveFileDialogXML.FilterIndex = 0;
            saveFileDialogXML.FileName = "XmlEnvio_Cupom"+ dnDados.NumeroCupom;

            saveFileDialogXML.DefaultExt = ".xml";
            saveFileDialogXML.RestoreDirectory = true;

            if (saveFileDialogXML.ShowDialog() == DialogResult.OK)
            {
                StreamWriter fs = new StreamWriter(new FileStream(saveFileDialogXML.FileName, FileMode.Create));
                fs.Write(dnDados.XmlRequisicao);
                fs.Close();
            }
            else
            {
                MessageBox.Show("Operação cancelada \r\n Xml enviado para área de transferência", "Xml de Envio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Clipboard.SetText(Convert.ToString(dnDados.XmlRequisicao));
            }
        }

        /// <summary>
        /// Same as the request export, but for the stored response XML, suggested as
        /// XmlResposta_Cupom plus the coupon number.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            saveFileDialogXML.Title = "Salvar Arquivo XML de Resposta";
            saveFileDialogXML.Filter = "XML File|*.xml";
            saveFileDialogXML.FilterIndex = 0;
            saveFileDialogXML.FileName = "XmlResposta_Cupom" + dnDados.NumeroCupom;

            saveFileDialogXML.DefaultExt = ".xml";
            saveFileDialogXML.RestoreDirectory = true;

            if (saveFileDialogXML.ShowDialog() == DialogResult.OK)
            {
                StreamWriter fs = new StreamWriter(new FileStream(saveFileDialogXML.FileName, FileMode.Create));
                fs.Write(dnDados.XmlResposta);
                fs.Close();
            }
            else
            {
                MessageBox.Show("Operação cancelada \r\n Xml enviado para área de transferência", "Xml de Resposta", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Clipboard.SetText(Convert.ToString(dnDados.XmlResposta));
            }
        }

        /// <summary>
        /// Copies CodControle as read through GetValueInt, converted back to text.
        /// </summary>
        private void button1_Click_2(object sender, EventArgs e)
        {
            Clipboard.SetText(Convert.ToString(dnDados.CodControle));
        }

        #region Código gerado pelo Visual Studio

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handler names differ from their controls: btnBuscar runs button1_Click (resend),
        /// btnImprimir runs btnSalvar_Click (print), btnXmlEnvio runs
        /// btnConfigurarImpressora_Click, btnXMLResposta runs button1_Click_1, btnCopiarControle
        /// runs button1_Click_2, the code box's KeyDown runs mtxtNumeroCupom_KeyPress and Load runs
        /// UCConfiguracao_Load. The code box uses an eight-digit mask with a blank prompt, and
        /// timerAlerta ticks every 5000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnVoltar = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbTitulo = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.mtxtNumeroCupom = new System.Windows.Forms.MaskedTextBox();
            this.lbAviso = new System.Windows.Forms.Label();
            this.timerAlerta = new System.Windows.Forms.Timer(this.components);
            this.btnBuscar = new System.Windows.Forms.Button();
            this.btnImprimir = new System.Windows.Forms.Button();
            this.dgDados = new System.Windows.Forms.DataGridView();
            this.timerImpressao = new System.Windows.Forms.Timer(this.components);
            this.btnXmlEnvio = new System.Windows.Forms.Button();
            this.btnXMLResposta = new System.Windows.Forms.Button();
            this.saveFileDialogXML = new System.Windows.Forms.SaveFileDialog();
            this.btnCopiarControle = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDados)).BeginInit();
            this.SuspendLayout();
            // panel1
            this.panel1.BackColor = System.Drawing.Color.RoyalBlue;
            this.panel1.Controls.Add(this.btnVoltar);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lbTitulo);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(740, 46);
            this.panel1.TabIndex = 3;
            // btnVoltar
            this.btnVoltar.FlatAppearance.BorderSize = 0;
            this.btnVoltar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnVoltar.Image = global::BrilaNex.Properties.Resources.arrow_left_green1;
            this.btnVoltar.Location = new System.Drawing.Point(694, 7);
            this.btnVoltar.Name = "btnVoltar";
            this.btnVoltar.Size = new System.Drawing.Size(40, 33);
            this.btnVoltar.TabIndex = 5;
            this.btnVoltar.UseVisualStyleBackColor = true;
            this.btnVoltar.Click += new System.EventHandler(this.btnVoltar_Click);
            // pictureBox1
            this.pictureBox1.Image = global::BrilaNex.Properties.Resources.printer_add;
            this.pictureBox1.Location = new System.Drawing.Point(9, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(34, 38);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // lbTitulo
            this.lbTitulo.AutoSize = true;
            this.lbTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitulo.ForeColor = System.Drawing.Color.White;
            this.lbTitulo.Location = new System.Drawing.Point(42, 11);
            this.lbTitulo.Name = "lbTitulo";
            this.lbTitulo.Size = new System.Drawing.Size(120, 25);
            this.lbTitulo.TabIndex = 3;
            this.lbTitulo.Text = "Impressão";
            // label1
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.RoyalBlue;
            this.label1.Location = new System.Drawing.Point(9, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 18);
            this.label1.TabIndex = 4;
            this.label1.Text = "Código de Controle:";
            // mtxtNumeroCupom
            this.mtxtNumeroCupom.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mtxtNumeroCupom.Location = new System.Drawing.Point(174, 59);
            this.mtxtNumeroCupom.Mask = "00000000";
            this.mtxtNumeroCupom.Name = "mtxtNumeroCupom";
            this.mtxtNumeroCupom.PromptChar = ' ';
            this.mtxtNumeroCupom.Size = new System.Drawing.Size(100, 24);
            this.mtxtNumeroCupom.TabIndex = 5;
            this.mtxtNumeroCupom.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mtxtNumeroCupom_KeyPress);
            // lbAviso
            this.lbAviso.AutoSize = true;
            this.lbAviso.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbAviso.ForeColor = System.Drawing.Color.DarkGreen;
            this.lbAviso.Location = new System.Drawing.Point(9, 330);
            this.lbAviso.Name = "lbAviso";
            this.lbAviso.Size = new System.Drawing.Size(52, 18);
            this.lbAviso.TabIndex = 15;
            this.lbAviso.Text = "label5";
            this.lbAviso.Visible = false;
            // timerAlerta
            this.timerAlerta.Interval = 5000;
            this.timerAlerta.Tick += new System.EventHandler(this.timerAlerta_Tick);
            // btnBuscar
            this.btnBuscar.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.btnBuscar.Enabled = false;
            this.btnBuscar.FlatAppearance.BorderSize = 0;
            this.btnBuscar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBuscar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBuscar.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnBuscar.Image = BrilaNex.Properties.Resources.export1;
            this.btnBuscar.Location = new System.Drawing.Point(656, 301);
            this.btnBuscar.Name = "btnBuscar";
            this.btnBuscar.Size = new System.Drawing.Size(65, 65);
            this.btnBuscar.TabIndex = 16;
            this.btnBuscar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnBuscar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnBuscar.UseVisualStyleBackColor = false;
            this.btnBuscar.Click += new System.EventHandler(this.button1_Click);
            // btnImprimir
            this.btnImprimir.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.btnImprimir.Enabled = false;
            this.btnImprimir.FlatAppearance.BorderSize = 0;
            this.btnImprimir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImprimir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnImprimir.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnImprimir.Image = BrilaNex.Properties.Resources.printer;
            this.btnImprimir.Location = new System.Drawing.Point(585, 301);
            this.btnImprimir.Name = "btnImprimir";
            this.btnImprimir.Size = new System.Drawing.Size(65, 65);
            this.btnImprimir.TabIndex = 12;
            this.btnImprimir.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnImprimir.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnImprimir.UseVisualStyleBackColor = false;
            this.btnImprimir.Click += new System.EventHandler(this.btnSalvar_Click);
            // dgDados
            this.dgDados.AllowUserToAddRows = false;
            this.dgDados.AllowUserToDeleteRows = false;
            this.dgDados.BackgroundColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.dgDados.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgDados.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgDados.Location = new System.Drawing.Point(12, 141);
            this.dgDados.Name = "dgDados";
            this.dgDados.ReadOnly = true;
            this.dgDados.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dgDados.Size = new System.Drawing.Size(709, 78);
            this.dgDados.TabIndex = 17;
            this.dgDados.Visible = false;
            // timerImpressao
            this.timerImpressao.Tick += new System.EventHandler(this.timerImpressao_Tick);
            // btnXmlEnvio
            this.btnXmlEnvio.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnXmlEnvio.FlatAppearance.BorderSize = 0;
            this.btnXmlEnvio.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnXmlEnvio.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnXmlEnvio.ForeColor = System.Drawing.SystemColors.Window;
            this.btnXmlEnvio.Location = new System.Drawing.Point(12, 270);
            this.btnXmlEnvio.Name = "btnXmlEnvio";
            this.btnXmlEnvio.Size = new System.Drawing.Size(122, 23);
            this.btnXmlEnvio.TabIndex = 22;
            this.btnXmlEnvio.Text = "XML de Envio";
            this.btnXmlEnvio.UseVisualStyleBackColor = false;
            this.btnXmlEnvio.Visible = false;
            this.btnXmlEnvio.Click += new System.EventHandler(this.btnConfigurarImpressora_Click);
            // btnXMLResposta
            this.btnXMLResposta.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnXMLResposta.FlatAppearance.BorderSize = 0;
            this.btnXMLResposta.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnXMLResposta.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnXMLResposta.ForeColor = System.Drawing.SystemColors.Window;
            this.btnXMLResposta.Location = new System.Drawing.Point(140, 270);
            this.btnXMLResposta.Name = "btnXMLResposta";
            this.btnXMLResposta.Size = new System.Drawing.Size(122, 23);
            this.btnXMLResposta.TabIndex = 23;
            this.btnXMLResposta.Text = "XML de Resposta";
            this.btnXMLResposta.UseVisualStyleBackColor = false;
            this.btnXMLResposta.Visible = false;
            this.btnXMLResposta.Click += new System.EventHandler(this.button1_Click_1);
            // saveFileDialogXML
            this.saveFileDialogXML.DefaultExt = "xml";
            // btnCopiarControle
            this.btnCopiarControle.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnCopiarControle.FlatAppearance.BorderSize = 0;
            this.btnCopiarControle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCopiarControle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCopiarControle.ForeColor = System.Drawing.SystemColors.Window;
            this.btnCopiarControle.Location = new System.Drawing.Point(268, 270);
            this.btnCopiarControle.Name = "btnCopiarControle";
            this.btnCopiarControle.Size = new System.Drawing.Size(122, 23);
            this.btnCopiarControle.TabIndex = 24;
            this.btnCopiarControle.Text = "Copiar Controle";
            this.btnCopiarControle.UseVisualStyleBackColor = false;
            this.btnCopiarControle.Visible = false;
            this.btnCopiarControle.Click += new System.EventHandler(this.button1_Click_2);
            // UCImpressao
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.Controls.Add(this.btnCopiarControle);
            this.Controls.Add(this.btnXMLResposta);
            this.Controls.Add(this.btnXmlEnvio);
            this.Controls.Add(this.dgDados);
            this.Controls.Add(this.btnBuscar);
            this.Controls.Add(this.lbAviso);
            this.Controls.Add(this.btnImprimir);
            this.Controls.Add(this.mtxtNumeroCupom);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new System.Drawing.Size(740, 384);
            this.MinimumSize = new System.Drawing.Size(740, 384);
            this.Name = "UCImpressao";
            this.Size = new System.Drawing.Size(740, 384);
            this.Load += new System.EventHandler(this.UCConfiguracao_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDados)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
