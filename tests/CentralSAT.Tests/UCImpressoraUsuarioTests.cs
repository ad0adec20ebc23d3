/*
 * Exercises the per-user printer screen through its private handlers and checks the SatImpressao
 * table after each step. The steps save a new assignment, save a different printer over it,
 * test-print on it and delete it. Before every step after the first, row 0 is opened with a double
 * click, so the edit, the test and the delete all target the row just saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrilaNex.Interface;
using BrilaNex.Objetos;
using Xunit;

namespace CentralSAT.Tests
{
    // UCImpressoraUsuario gives user 2 (MARIA) of company 1 a printer, changes it, test-prints on it and removes it.
    public class UCImpressoraUsuarioTests
    {
        public UCImpressoraUsuarioTests()
        {
            IntegracaoSATTests.Recarrega();
        }

        [Fact]
        public void SalvaAlteraTestaEExcluiAImpressoraDoUsuario()
        {
            IntegracaoSATTests.Inicia();
            var tela = Tela.Abre(new UCImpressoraUsuario());
            Tela.Chama(tela, "UCConfiguracao_Load", null, EventArgs.Empty);
            // Index 2 picks the user the asserts expect to find as CodUsuario 2.
            Tela.Campo<ComboBox>(tela, "cbUsuario").SelectedIndex = 2;
            Escolhe(tela, "TERMICA_CAIXA");
            Tela.Chama(tela, "button1_Click", null, EventArgs.Empty);
            // One row, its columns joined with |: user 2, company 1, and the chosen printer.
            Assert.Equal("2|1|TERMICA_CAIXA", Impressoras());

            Tela.Chama(tela, "dgSatImpressao_CellDoubleClick", null, new DataGridViewCellEventArgs(0, 0));
            Escolhe(tela, "LASER_ESCRITORIO");
            // Saving after the double click updates the existing row: the table still holds one
            // row, now with the new printer.
            Tela.Chama(tela, "button1_Click", null, EventArgs.Empty);
            Assert.Equal("2|1|LASER_ESCRITORIO", Impressoras());

            // Testar impressão, confirmed with Yes: the sample receipt (C:\Servicos\cupom.txt) on the user's printer.
            Tela.Chama(tela, "dgSatImpressao_CellDoubleClick", null, new DataGridViewCellEventArgs(0, 0));
            // The test print asks for confirmation, which Dialogos.Fechando answers with Yes.
            Dialogos.Fechando(() => { Tela.Chama(tela, "btnTestarImpressora_Click", null, EventArgs.Empty); return 0; }, DialogResult.Yes);
            Assert.Equal("Sucesso no teste de impressão", Tela.Campo<Label>(tela, "lbAviso").Text);
            // The spool file name starts with the printer name; Single fails unless exactly one
            // file matches.
            Assert.Contains("NroCupom=", File.ReadAllText(Directory.GetFiles(IntegracaoSATTests.spool, "LASER_ESCRITORIO_*").Single()));

            Tela.Chama(tela, "dgSatImpressao_CellDoubleClick", null, new DataGridViewCellEventArgs(0, 0));
            Tela.Chama(tela, "btnExcluir_Click", null, EventArgs.Empty);
            // After the delete the query returns no rows, and joining no rows gives an empty
            // string.
            Assert.Equal("", Impressoras());
        }

        // The printer picked in the list of installed printers (a test machine need not have any installed).
        private static void Escolhe(UCImpressoraUsuario tela, string impressora)
        {
            // The private field is read by reflection, and its Impressora is set on the object the
            // screen then saves.
            Tela.Campo<ObSatImpressao>(tela, "objetoAtual").Impressora = impressora;
        }

        private static string Impressoras()
        {
            // Each row becomes its values joined by |, and the rows are joined by ;, so the table
            // compares as one string; row order follows the query, which has no ORDER BY.
            return string.Join(";", IntegracaoSATTests.Consulta("SELECT CodUsuario, Empresa, Impressora FROM SatImpressao").Rows.Cast<System.Data.DataRow>()
                .Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
