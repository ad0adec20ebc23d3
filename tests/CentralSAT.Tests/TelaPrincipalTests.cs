using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrilaNex;
using BrilaNex.Interface;
using CentralSAT.Interface;
using CentralSAT.Objetos;
using CentralSAT.Relatorio;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // The windows the worker threads open while the main window runs on its own thread, as Program.Main runs it:
    // under Mono they are shown by the main window's thread (CentralSAT.TelaPrincipal, the DevExpress stand-in's preview).
    public class TelaPrincipalTests
    {
        // Receipts with the print preview on: two receipts previewed at once while the log view scrolls, each printed from its preview.
        [Fact]
        public void DuasVisualizacoesImprimemComOLogSendoEscrito()
        {
            IntegracaoSATTests.Recarrega();
            IntegracaoSATTests.Inicia();
            IntegracaoSATTests.Consulta("UPDATE SatConfiguracoes SET Configuracao = REPLACE(Configuracao, '\"VerificaImpressao\":false', '\"VerificaImpressao\":true') WHERE Nome = 'SAT'");
            ComTelaPrincipal(tela =>
            {
                new Thread(() => { for (int i = 0; i < 600; i++) { ObLogExecucao.AddMessage("linha " + i); Thread.Sleep(10); } }) { IsBackground = true }.Start();
                Thread.Sleep(2000);
                new RelatorioRep().teste();
                new RelatorioRep().teste();
                Form[] previas = null;
                Assert.True(Espera(() => (previas = Abertas().Where(f => f.Text.StartsWith("Visualização")).ToArray()).Length == 2), "previas");
                Thread.Sleep(2000);
                foreach (Form previa in previas)
                    previa.BeginInvoke(new Action(() => previa.Controls.OfType<Button>().Single().PerformClick()));
                Assert.True(Espera(() => Directory.Exists(IntegracaoSATTests.spool) && Directory.GetFiles(IntegracaoSATTests.spool).Length == 2), "spool");
            });
        }

        // with the database out of reach, the main window's coupon list, ThreadSAT and ThreadInterSAT ask at once whether
        // to check the settings; Yes opens FormConfiguracoes. Every one of those windows is the main window's thread's.
        [Fact]
        public void BancoInacessivelLevaAsConfiguracoes()
        {
            IntegracaoSATTests.Recarrega();
            Parametros.EnderecoBanco = "127.0.0.1,1499";
            bool configuracoes = false, naTela = true;
            Thread principal = null;
            // The user answers Yes to every question and leaves FormConfiguracoes with Cancelar.
            using (new System.Threading.Timer(_ =>
            {
                try
                {
                    foreach (Form f in Abertas().Where(f => f.Modal))
                        f.BeginInvoke(new Action(() =>
                        {
                            naTela &= Thread.CurrentThread == principal;
                            configuracoes |= f is FormConfiguracoes;
                            f.DialogResult = f is FormConfiguracoes ? DialogResult.Cancel : DialogResult.Yes;
                        }));
                }
                catch (Exception) { }
            }, null, 200, 200))
            try
            {
                ComTelaPrincipal(tela =>
                {
                    principal = tela;
                    var passos = new[] { new Thread(Program.PassoSAT), new Thread(Program.PassoInterSAT) };
                    foreach (Thread passo in passos) passo.Start();
                    Assert.True(passos.All(p => p.Join(60000)), "passos");
                });
            }
            finally
            {
                Parametros.FalhaConexaoWebApi = false;
            }
            Assert.True(configuracoes, "configuracoes");
            Assert.True(naTela, "naTela");
        }

        private static void ComTelaPrincipal(Action<Thread> acao)
        {
            var aberta = new ManualResetEvent(false);
            FormBrilaNex principal = null;
            var tela = new Thread(() => { principal = new FormBrilaNex(); principal.Shown += delegate { aberta.Set(); }; Application.Run(principal); }) { IsBackground = true };
            tela.SetApartmentState(ApartmentState.STA);
            tela.Start();
            Assert.True(aberta.WaitOne(20000), "aberta");
            try { acao(tela); }
            finally
            {
                // The main window still answers: it closes, once the dialogs over it are gone.
                for (int i = 0; i < 40 && !tela.Join(500); i++)
                    try { principal.BeginInvoke(new Action(principal.Close)); } catch (InvalidOperationException) { }
            }
            Assert.False(tela.IsAlive, "fechou");
        }

        private static Form[] Abertas()
        {
            return Application.OpenForms.Cast<Form>().ToArray();
        }

        private static bool Espera(Func<bool> condicao)
        {
            for (int i = 0; i < 200 && !condicao(); i++) Thread.Sleep(100);
            return condicao();
        }
    }
}
