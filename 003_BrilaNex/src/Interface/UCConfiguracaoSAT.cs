/*
 * Lets the operator choose the SAT's network settings and send them as a queued request. The two
 * combo handlers keep the address and proxy boxes enabled only when their choice needs them, and
 * clear them otherwise. On load, if no stored RedeSAT configuration comes back, DHCP and no proxy
 * are preselected. The send button copies the boxes into an ObConfiguracaoRedeSAT, turns it into
 * XML with GerenteXML, inserts it through RequisicaoFactory as a CONFIGURA_REDE request and polls
 * for its answer. The single ObGestor made in the constructor is passed to every database, XML and
 * request call.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using CentralSAT.Objetos;
using CentralSAT.SAT.Operacoes;
using CentralSAT.Suporte;
using BrilaNex.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using CentralSAT.DataBase.Ixvinia2003;
using BrilaNex.DataBase.CupomFiscal;

namespace BrilaNex.Interface
{
    public partial class UCConfiguracaoSAT : UserControl
    {
        /// <summary>
        /// Created and initialized once per control; every factory call below receives this same
        /// instance, so it must be ready before VerificaDadosBanco runs.
        /// </summary>
        private ObGestor gestor;
        public UCConfiguracaoSAT()
        {
            // The controls have to exist before VerificaDadosBanco sets their selection and
            // Enabled state.
            InitializeComponent();

            gestor = new ObGestor();
            gestor.inicializar();

            VerificaDadosBanco();
        }

        private void VerificaDadosBanco()
        {
            try
            {
                // An empty stored result makes the form fall back to DHCP with no proxy; any other
                // result leaves both combos unselected and all boxes enabled as the designer built
                // them.
                if (ConfiguracaoFactory.getInstancia(gestor).getConfiguracao(1, "RedeSAT", gestor).Length == 0)
                {
                    // Moving from no selection to index 0 raises cbInterface_SelectedIndexChanged,
                    // which also disables and clears the address boxes.
                    cbInterface.SelectedIndex = 0;

                    mtxtIP.Enabled = false;
                    mtxtGateway.Enabled = false;
                    mtxtDNSPrimario.Enabled = false;
                    mtxtDNSSecundario.Enabled = false;
                    mtxtMascaraRede.Enabled = false;

                    cbProxy.SelectedIndex = 0;

                    mtxtIpProxy.Enabled = false;
                    txtSenhaProxy.Enabled = false;
                    txtUsuarioProxy.Enabled = false;
                    mtxtPortaProxy.Enabled = false;

                }
            }
            catch (Exception)
            {
                // Any exception from the lookup is reduced to this message, and the controls keep
                // whatever state they had when it was thrown.
                MessageBox.Show("Falha na consulta da configuração","Atenção");
            }

        }

        private void cbInterface_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is DHCP: the address boxes are emptied as well as disabled, so switching
            // back to IP FIXO (index 1) starts from blank boxes.
            if (cbInterface.SelectedIndex == 0)
            {
                mtxtIP.Enabled = false;
                mtxtGateway.Enabled = false;
                mtxtDNSPrimario.Enabled = false;
                mtxtDNSSecundario.Enabled = false;
                mtxtMascaraRede.Enabled = false;

                mtxtIP.Text = "";
                mtxtGateway.Text = "";
                mtxtDNSPrimario.Text = "";
                mtxtDNSSecundario.Text = "";
                mtxtMascaraRede.Text = "";
            }
            else
            {
                mtxtIP.Enabled = true;
                mtxtGateway.Enabled = true;
                mtxtDNSPrimario.Enabled = true;
                mtxtDNSSecundario.Enabled = true;
                mtxtMascaraRede.Enabled = true;
            }
        }

        private void cbProxy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only index 1, COM CONFIGURAÇÃO, takes an address, port and credentials; NENHUM and
            // TRANSPARENTE clear and lock the four boxes.
            if (cbProxy.SelectedIndex == 1)
            {
                mtxtIpProxy.Enabled = true;
                txtSenhaProxy.Enabled = true;
                txtUsuarioProxy.Enabled = true;
                mtxtPortaProxy.Enabled = true;
            }
            else
            {
                mtxtIpProxy.Text = "";
                txtSenhaProxy.Text = "";
                txtUsuarioProxy.Text = "";
                mtxtPortaProxy.Text = "";

                mtxtIpProxy.Enabled = false;
                txtSenhaProxy.Enabled = false;
                txtUsuarioProxy.Enabled = false;
                mtxtPortaProxy.Enabled = false;
            }
        }

        private void btnEnviar_Click(object sender, EventArgs e)
        {
            txtStatus.Text = "Iniciando Processo...";

            // Kept off until the end of the method because the wait loop calls
            // Application.DoEvents, which would otherwise let a second click start another send in
            // the middle of this one.
            btnEnviar.Enabled = false;

            // This run of blanks and commas is removed first from each address, so a box whose
            // text is only that run plus blanks ends up empty once spaces are stripped, and its
            // property on ob stays unset.
            string caracteresRetirada = "   ,   ,   ,";
            this.txtStatus.Text = "";

            ObConfiguracaoRedeSAT ob = new ObConfiguracaoRedeSAT();

            // The SAT names the chosen entry "DHCP" or "IPFIX" (fixed IP).
            string tipoInterface = cbInterface.SelectedIndex == 1 ? "IPFIX" : "DHCP";
            ob.tipoLan = tipoInterface;

            if (cbInterface.SelectedIndex == 1)
            {
                string enderecoIP = mtxtIP.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");
                string gateway = mtxtGateway.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");
                string dnsPrimario = mtxtDNSPrimario.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");
                string dnsSecundario = mtxtDNSSecundario.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");
                string mascaraRede = mtxtMascaraRede.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");

                if (enderecoIP.Length > 0)
                    ob.lanIP = enderecoIP;

                if (gateway.Length > 0)
                    ob.lanGW = gateway;

                if (dnsPrimario.Length > 0)
                    ob.lanDNS1 = dnsPrimario;

                if (dnsSecundario.Length > 0)
                    ob.lanDNS2 = dnsSecundario;
                if (mascaraRede.Length > 0)
                    ob.lanMask = mascaraRede;
            }

            // The combo index itself is sent as the proxy mode, so "0", "1" or "2" follows the
            // order of the cbProxy items; reordering them changes what gets sent.
            string proxy = (cbProxy.SelectedIndex).ToString();
            if (proxy == "1")
            {
                string enderecoIPProxy = mtxtIpProxy.Text.Replace(caracteresRetirada, "").Replace(",", ".").Replace(" ", "");
                string senhaProxy = txtSenhaProxy.Text;
                string usuarioProxy = txtUsuarioProxy.Text;
                // Port, user and password are copied without the address cleanup; only an empty
                // text leaves them unset.
                string portaProxy = mtxtPortaProxy.Text;

                if (enderecoIPProxy.Length > 0)
                    ob.proxy_ip = enderecoIPProxy;

                if (senhaProxy.Length > 0)
                    ob.proxy_senha = senhaProxy;

                if (usuarioProxy.Length > 0)
                    ob.proxy_user = usuarioProxy;

                if (portaProxy.Length > 0)
                    ob.proxy_porta = portaProxy;
            }

            ob.proxy = proxy;

            string xmlConfiguracaoRede;
            // Builds the request XML from ob and its runtime type, passing gestor.log along.
            xmlConfiguracaoRede = GerenteXML.geraXML(ob, ob.GetType(), gestor.log);

            ObRequisicao req = new ObRequisicao();
            req.XmlRequisicao = xmlConfiguracaoRede;

            // The operation code is stored as the decimal text of the CONFIGURA_REDE enum value.
            req.Operacao = Convert.ToInt32(Operacoes.CodOp.CONFIGURA_REDE).ToString();

            RequisicaoFactory rf = RequisicaoFactory.getInstancia(gestor);
           
            // When the insertion returns false, nothing is polled or shown and the method goes
            // straight to re-enabling the button.
            if (rf.InsereRequisicao(req, new ObNotaFiscal(), gestor))
            {
                // The new row's id is copied into req before polling, since this same req object
                // goes to every VerificaRetornoRequisicao call and is read afterwards for status
                // and messages.
                req.Identificador = Convert.ToString(rf.LastInsertedId);

                this.txtStatus.Text += "\r\nAguardando Resposta...[" + rf.LastInsertedId + "]";

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                bool recebido = false;

                // Polls at most about twenty seconds: each pass waits five seconds, so the check
                // runs up to four times, and the first check only comes after the first wait. On
                // timeout the request stays queued; nothing here removes it.
                while (!recebido && stopWatch.ElapsedMilliseconds < 20000)
                {
                    // The five seconds pass in short sleeps with DoEvents between them, so the
                    // panel keeps answering while it waits.
                    for (int espera = 0; espera < 50; espera++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    recebido = rf.VerificaRetornoRequisicao(req, gestor);
                }

                stopWatch.Stop();

                if (!recebido)
                {
                    this.txtStatus.Text += "\r\nEstourou tempo de espera de resposta[" + stopWatch.Elapsed + "]... Tente Novamente";
                }
                else
                {
                    // Status "3" is the only value treated as failure; any other status on an
                    // answered request is reported as success.
                    if (req.Status == "3")
                    {
                        MessageBox.Show(req.CodigoRetorno + " - " + req.MensagemRetorno, "Atenção: FALHA");

                        this.txtStatus.Text += "\r\nFALHA NA OPERAÇÃO";
                    }
                    else
                    {
                        MessageBox.Show(req.CodigoRetorno + " - " + req.MensagemRetorno, "Atenção: SUCESSO");

                        this.txtStatus.Text += "\r\nSUCESSO NA OPERAÇÃO";
                    }

                    // The three code and message pairs are appended in both outcomes: the
                    // request's own return, the SEFAZ return and the next-step pair.
                    this.txtStatus.Text += "\r\n" + req.CodigoRetorno + " - " + req.MensagemRetorno;
                    this.txtStatus.Text += "\r\n" + req.CodigoRetornoSEFAZ + " - " + req.MensagemRetornoSEFAZ;
                    this.txtStatus.Text += "\r\n" + req.CodigoProximaEtapa + " - " + req.MensagemProximaEtapa;
                }
            }

            // Reached on every path that does not throw, whether the request timed out, was
            // answered or was never inserted.
            btnEnviar.Enabled = true;
        }
    }
}
