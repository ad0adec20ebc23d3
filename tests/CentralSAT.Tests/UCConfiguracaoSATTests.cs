/*
 * Opens UCConfiguracao and fills the SAT panel's interface choice and five masked address fields.
 * It then clicks Enviar while a second thread keeps calling Program.PassoSAT to answer the
 * request. Afterwards it checks the operation 4 row in SatTransacoes and the text shown in
 * txtStatus.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using BrilaNex;
using BrilaNex.Interface;
using Xunit;

namespace CentralSAT.Tests
{
    // the SAT network panel of UCConfiguracao sends a fixed-IP configuration (operation 4) and shows the answer.
    public class UCConfiguracaoSATTests
    {
        public UCConfiguracaoSATTests()
        {
            // Each test starts on a freshly reloaded database, and Inicia then writes the SAT
            // settings the panel reads.
            IntegracaoSATTests.Recarrega();
        }

        [Fact]
        public void EnviaAConfiguracaoDeRedeAoSAT()
        {
            IntegracaoSATTests.Inicia();
            var tela = Tela.Campo<UCConfiguracaoSAT>(Tela.Abre(new UCConfiguracao()), "ucConfiguracaoSAT");
            Tela.Campo<ComboBox>(tela, "cbInterface").SelectedIndex = 1;
            foreach (string campo in new[] { "mtxtIP=192168001010", "mtxtMascaraRede=255255255000", "mtxtGateway=192168001001", "mtxtDNSPrimario=008008008008", "mtxtDNSSecundario=008008004004" })
                Tela.Campo<MaskedTextBox>(tela, campo.Split('=')[0]).Text = campo.Split('=')[1];

            // ThreadSAT answers the request while the panel waits for it.
            var fim = new ManualResetEvent(false);
            // The worker polls every 500 ms until fim is set, so it keeps answering until the
            // click handler has returned.
            var sat = new Thread(() => { while (!fim.WaitOne(500)) Program.PassoSAT(); });
            sat.Start();
            // the panel answers while it waits: a timer of its thread ticks at once
            var relogio = System.Diagnostics.Stopwatch.StartNew();
            TimeSpan atendida = TimeSpan.MaxValue;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The tick can only run if the click handler lets the UI thread process messages while
            // it waits. If it never ticks, atendida stays MaxValue and the 2-second check fails.
            timer.Tick += (s, e) => { timer.Stop(); atendida = relogio.Elapsed; };
            timer.Start();
            Dialogos.Fechando(() => { Tela.Chama(tela, "btnEnviar_Click", null, EventArgs.Empty); return 0; });
            fim.Set();
            sat.Join();
            Assert.True(atendida < TimeSpan.FromSeconds(2), atendida.ToString());

            var pedido = IntegracaoSATTests.Consulta("SELECT XmlRequisicao, Status, CodigoRetorno FROM SatTransacoes WHERE Operacao = 4").Rows[0];
            Assert.Equal("<config><tipoInter>ETHE</tipoInter><tipoLan>IPFIX</tipoLan><lanIP>192.168.001.010</lanIP><lanMask>255.255.255.000</lanMask>" +
                "<lanGW>192.168.001.001</lanGW><lanDNS1>008.008.008.008</lanDNS1><lanDNS2>008.008.004.004</lanDNS2><proxy>0</proxy></config>", pedido["XmlRequisicao"]);
            Assert.Equal(new object[] { 2, "12000" }, new[] { pedido["Status"], pedido["CodigoRetorno"] });
            Assert.Contains("SUCESSO NA OPERAÇÃO\r\n12000 - Rede Configurada com Sucesso", Tela.Campo<TextBox>(tela, "txtStatus").Text);
        }
    }
}
