/*
 * Checks the alert window's lifecycle and the main screen's log. An ObGestor is started, messages
 * are sent through SetMensagemAlert, and the window's opening and closing are polled for. Only
 * after finalizar is the screen's log timer fired by hand and its text read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrilaNex.Interface;
using CentralSAT.Interface;
using CentralSAT.Objetos;
using Xunit;

namespace CentralSAT.Tests
{
    // with the default SAT settings (AlertaExecucao on) a job's messages open the alert window, "[FIM]" closes
    // it, and the main screen shows them in its execution log.
    public class UCPrincipalTests
    {
        [Fact]
        public void AlertaAbreEFechaEOLogApareceNaTelaPrincipal()
        {
            IntegracaoSATTests.Recarrega();
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            // The main screen is the first control of a new main window, which is never shown.
            var principal = (UCPrincipal)new FormBrilaNex().Controls[0];
            gestor.SetMensagemAlert("OPERACAO: TESTE ALERTA", 5);
            Assert.True(Espera(() => Application.OpenForms.OfType<FormAlertaExec>().Any()));
            gestor.SetMensagemAlert("[FIM]", -1);
            // The close is awaited on both WDAlert.ligado and the open forms, since neither
            // changes at once.
            Assert.True(Espera(() => !WDAlert.ligado && !Application.OpenForms.OfType<FormAlertaExec>().Any()));
            gestor.finalizar();

            Tela.Chama(principal, "timerLog_Tick", null, EventArgs.Empty);
            string log = Tela.Campo<TextBox>(principal, "txtLog").Text;
            Assert.Contains("> OPERACAO: TESTE ALERTA\r\n", log);
            Assert.Contains("> [FIM]\r\n", log);
        }

        private static bool Espera(Func<bool> condicao)
        {
            // Polls every 50 ms up to 100 times, about five seconds, then checks the condition
            // once more.
            for (int i = 0; i < 100 && !condicao(); i++) Thread.Sleep(50);
            return condicao();
        }
    }
}
