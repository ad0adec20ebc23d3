/*
 * Runs the program's integration and device loops in web mode against the database that this class
 * reloads for each test, where every query passes through the Fiscal API. The constructor starts
 * the API, loads the seed script into Banco, then switches Parametros to TipoSistema 2 with the
 * test token. Dispose reloads Parametros and clears FalhaConexaoWebApi, so the other test classes
 * find their own settings again. One test issues and then cancels a coupon. The other shows that a
 * rejected token blocks later starts.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // BrilaNex's two loops in web mode (TipoSistema 2): every query goes through the Fiscal API stand-in
    // (stubs/FiscalApi) to the schema and seed of 003_BrilaNex/Banco/IxviniaWeb.sql, loaded afresh for each test into the
    // database that the stand-in gives the token BRILANEX-WEB-TESTES.
    public class IntegracaoWebTests : IDisposable
    {
        private const string Banco = "BrilaNexWebTestes";

        public IntegracaoWebTests()
        {
            // new Parametros() reads the program's settings from this folder, so the folder must
            // be set first.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            new Parametros();
            ObGestor.ExecutaVerificacaoconf = true;
            // The flag is static and a rejected token leaves it true, which would keep this test
            // class's ObGestor off the API.
            Parametros.FalhaConexaoWebApi = false;
            IntegracaoSATTests.Executa("stubs/FiscalApi/start.sh");
            IntegracaoSATTests.Executa("stubs/SqlServer/start.sh script=003_BrilaNex/Banco/IxviniaWeb.sql database=" + Banco);
            // Both values are set after new Parametros(), which would otherwise replace them with
            // the file's values.
            Parametros.TipoSistema = 2;
            Parametros.TokenAcessoSAT = "BRILANEX-WEB-TESTES";
        }

        public void Dispose()
        {
            new Parametros();
            Parametros.FalhaConexaoWebApi = false;
        }

        private static DataTable Consulta(string sql, params object[] valores)
        {
            return IntegracaoSATTests.ConsultaEm(Banco, sql, valores);
        }

        [Fact]
        public void VendaECancelamentoPeloIxviniaWeb()
        {
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            gestor.finalizar();
            // The REPLACE works on every settings row, turning off the print preview and the alert
            // window so that neither holds up the loops.
            Consulta("UPDATE SatConfiguracoes SET Configuracao = REPLACE(REPLACE(Configuracao, '\"VerificaImpressao\":true', '\"VerificaImpressao\":false'), '\"AlertaExecucao\":true', '\"AlertaExecucao\":false')");

            IntegracaoSATTests.Processa();
            var sat = Consulta("SELECT Operacao, Status, CodigoRetorno, NumeroCupom, XmlRequisicao FROM SatTransacoes").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 1, 2, "06000" }, sat.ItemArray.Take(3));
            // the customer's delivery address (tbEnderecoEntidade type 2) goes into the coupon
            Assert.Contains("<entrega><xLgr>RUA AUGUSTA, 1500</xLgr><nro>1</nro><xCpl>FUNDOS</xCpl><xBairro>CONSOLAÇÃO</xBairro><xMun>SÃO PAULO</xMun><UF>SP</UF></entrega>", (string)sat["XmlRequisicao"]);
            // The coupon's two payments keep their seeded amounts, 10.80 with code 01 and 20.00
            // with code 03.
            Assert.Contains("<MP><cMP>01</cMP><vMP>10.80</vMP></MP><MP><cMP>03</cMP><vMP>20.00</vMP></MP>", (string)sat["XmlRequisicao"]);
            var cupom = Consulta("SELECT StatusImpCupom, NumCupom, Especie, ChaveAcesso FROM fiCupomFiscal WHERE IdNotaFiscal = 1001").Rows[0];
            Assert.Equal(new object[] { 1, sat["NumeroCupom"], "SAT" }, cupom.ItemArray.Take(3));
            Assert.Matches("^35[0-9]{4}1420016600016659900004019[0-9]{13}$", (string)cupom["ChaveAcesso"]);
            Assert.Equal(new object[] { 4, "59", cupom["ChaveAcesso"] }, Consulta("SELECT NFeStatusNota, Modelo, NFeChaveAcesso FROM fiNotaFiscal WHERE IdNotaFiscal = 1001").Rows[0].ItemArray);

            // In web mode the cancellation is asked for with status 3 on the coupon row. The pass
            // turns that into 4 on the coupon and 6 on the invoice.
            Consulta("UPDATE fiCupomFiscal SET StatusImpCupom = 3 WHERE IdNotaFiscal = 1001");
            IntegracaoSATTests.Processa();
            Assert.Equal(new object[] { 2, 2, "07000" }, Consulta("SELECT Operacao, Status, CodigoRetorno FROM SatTransacoes WHERE Operacao = 2").Rows[0].ItemArray);
            Assert.Equal(4, Consulta("SELECT StatusImpCupom FROM fiCupomFiscal WHERE IdNotaFiscal = 1001").Rows[0][0]);
            Assert.Equal(6, Consulta("SELECT NFeStatusNota FROM fiNotaFiscal WHERE IdNotaFiscal = 1001").Rows[0][0]);
        }

        [Fact]
        public void TokenRecusadoPeloIxviniaWeb()
        {
            Parametros.TokenAcessoSAT = "TOKEN-ERRADO";
            var gestor = new ObGestor();
            // the program's message (answered OK), then the settings window
            Assert.False(Dialogos.Fechando(() => gestor.inicializar(), DialogResult.OK));
            Assert.True(Parametros.FalhaConexaoWebApi);
            Assert.Contains("Você não possui autorização para acessar o IXVINIA Web", Parametros.MensagemFalhaConexaoWebApi);
            Assert.Contains("Token: TOKEN-ERRADO", Parametros.MensagemFalhaConexaoWebApi);
            gestor.finalizar();
            // until the program restarts nothing more is asked of the API: a screen opened then gets no rows
            var tela = new ObGestor();
            // FalhaConexaoWebApi is still true from the failed start, so this start fails without
            // calling the API.
            Assert.False(tela.inicializar());
            Assert.Equal(0, tela.ExecuteQuery1("SELECT Identificador FROM SatTransacoes").Rows.Count);
            tela.finalizar();
            // The failed start wrote no settings rows to the database.
            Assert.Equal(0, Consulta("SELECT COUNT(*) FROM SatConfiguracoes").Rows[0][0]);
        }
    }
}
