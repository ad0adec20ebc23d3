using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrilaNex.Interface;
using Xunit;

namespace CentralSAT.Tests
{
    // UCImpressao on the coupon the program's own passes issue for the seeded invoice 1001.
    public class UCImpressaoTests
    {
        public UCImpressaoTests()
        {
            IntegracaoSATTests.Recarrega();
        }

        [Fact]
        public void AchaReimprimeExportaEReenviaOCupom()
        {
            IntegracaoSATTests.Inicia();
            IntegracaoSATTests.Processa();
            var sat = IntegracaoSATTests.Consulta("SELECT XmlRequisicao, XmlResposta FROM SatTransacoes").Rows[0];
            var tela = Tela.Abre(new UCImpressao(0, 0));
            Tela.Chama(tela, "UCConfiguracao_Load", null, EventArgs.Empty);
            var aviso = Tela.Campo<Label>(tela, "lbAviso");

            Busca(tela, "9999");
            Assert.Equal("Cupom Fiscal não encontrado!", aviso.Text);
            Busca(tela, "1001");
            Assert.Equal("Cupom Fiscal Encontrado!", aviso.Text);

            // Imprimir: a second receipt of the same coupon goes to the spool.
            Tela.Chama(tela, "timerImpressao_Tick", null, EventArgs.Empty);
            string chave = (string)IntegracaoSATTests.Consulta("SELECT ChaveAcessoSat FROM NotasFiscais WHERE CodControle = 1001").Rows[0][0];
            for (int i = 0; i < 40 && Directory.GetFiles(IntegracaoSATTests.spool).Length < 2; i++) Thread.Sleep(250);
            Assert.All(Directory.GetFiles(IntegracaoSATTests.spool), f => Assert.Contains("CodigoBarras=" + chave, File.ReadAllText(f)));
            Assert.Equal(2, Directory.GetFiles(IntegracaoSATTests.spool).Length);

            // XML de Envio and XML de Resposta with the save dialog cancelled: each goes to the clipboard.
            Dialogos.Fechando(() => { Tela.Chama(tela, "btnConfigurarImpressora_Click", null, EventArgs.Empty); return 0; });
            Assert.Equal(sat["XmlRequisicao"], Clipboard.GetText());
            Dialogos.Fechando(() => { Tela.Chama(tela, "button1_Click_1", null, EventArgs.Empty); return 0; });
            Assert.Equal(sat["XmlResposta"], Clipboard.GetText());

            // The SAT refused the sale: the attempt failed and the invoice waits, in process, until the user resends it.
            IntegracaoSATTests.Consulta("UPDATE SatTransacoes SET Status = 3");
            IntegracaoSATTests.Consulta("UPDATE NotasFiscais SET StatusImpCupom = 2 WHERE CodControle = 1001");
            Busca(tela, "1001");
            Assert.Equal("Este Cupom esta com falha, você pode tentar enviar novamente!", aviso.Text);
            Tela.Chama(tela, "button1_Click", null, EventArgs.Empty);
            Assert.Equal(0, IntegracaoSATTests.Consulta("SELECT StatusImpCupom FROM NotasFiscais WHERE CodControle = 1001").Rows[0][0]);
        }

        // The code typed in the field and Enter.
        private static void Busca(UCImpressao tela, string codigo)
        {
            Tela.Campo<MaskedTextBox>(tela, "mtxtNumeroCupom").Text = codigo;
            Tela.Chama(tela, "mtxtNumeroCupom_KeyPress", null, new KeyEventArgs(Keys.Enter));
        }
    }

    // A screen as the program shows it, in the main window in place of the one before; its handlers are called
    // as its controls call them (the window is not shown, so Dialogos closes only the dialogs the screen opens).
    internal static class Tela
    {
        public static T Abre<T>(T tela) where T : UserControl
        {
            var form = new FormBrilaNex();
            form.Controls.Clear();
            form.Controls.Add(tela);
            return tela;
        }

        public static void Chama(object alvo, string metodo, params object[] argumentos)
        {
            alvo.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(alvo, argumentos);
        }

        public static T Campo<T>(object alvo, string nome)
        {
            return (T)alvo.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(alvo);
        }
    }
}
