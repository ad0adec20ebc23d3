using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrilaNex;
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // BrilaNex's two loops (Program.PassoInterSAT and Program.PassoSAT) on the schema and seed of
    // 003_BrilaNex/Banco/Ixvinia2003.sql, loaded afresh for each test through the SQL Server stand-in,
    // and the SAT device stand-in.
    public class IntegracaoSATTests
    {
        private const string Banco = "BrilaNexTestes";
        internal static readonly string spool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spool");

        public IntegracaoSATTests()
        {
            Recarrega();
        }

        internal static void Recarrega()
        {
            // As the program starts: from its folder, with its Parametros.ini (here on a database of the tests).
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            new Parametros();
            Parametros.InicialBanco = Banco;
            ObGestor.ExecutaVerificacaoconf = true;
            SqlConnection.ClearAllPools();
            Executa("stubs/SqlServer/start.sh script=003_BrilaNex/Banco/Ixvinia2003.sql database=" + Banco);
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        // A script of the repository (bash, from its root), as the Makefile runs it.
        internal static void Executa(string comando)
        {
            var raiz = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(raiz.FullName, "Sistema.slnx"))) raiz = raiz.Parent;
            var carga = Process.Start(new ProcessStartInfo("bash", comando)
                { WorkingDirectory = raiz.FullName, UseShellExecute = false, RedirectStandardOutput = true });
            carga.StandardOutput.ReadToEnd();
            carga.WaitForExit();
            Assert.Equal(0, carga.ExitCode);
        }

        internal static DataTable Consulta(string sql, params object[] valores)
        {
            return ConsultaEm(Banco, sql, valores);
        }

        internal static DataTable ConsultaEm(string banco, string sql, object[] valores)
        {
            using (var cn = new SqlConnection("Data Source=" + Parametros.EnderecoBanco + ";Initial Catalog=" + banco + ";User ID=sa;Password=sa;Pooling=false"))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        // The SAT settings and tables as the program's first pass makes them; then the user turns off the print preview and the alert window.
        internal static void Inicia()
        {
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            gestor.finalizar();
            Consulta("UPDATE SatConfiguracoes SET Configuracao = @p0 WHERE Nome = 'SAT' AND IdEmpresa = @p1",
                "{\"NumeroAtivacao\":\"12345678\",\"TempoEspera\":\"1000\",\"SistemaComunicador\":2,\"BancoIntegracao\":\"IXVINIA2003\",\"VerificaImpressao\":false," +
                "\"AlertaExecucao\":false,\"CNPJ_SH\":\"12345678000195\",\"NomeAplicativo\":\"SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT\",\"UF\":35}", Parametros.IdEmpresa);
        }

        // One pass of the integration on its own thread while the device worker passes, as ThreadInterSAT and ThreadSAT do.
        internal static void Processa()
        {
            Assert.True(Dialogos.Fechando(() =>
            {
                var integracao = new Thread(Program.PassoInterSAT);
                integracao.Start();
                for (int i = 0; i < 60 && !integracao.Join(500); i++) Program.PassoSAT();
                return integracao.Join(0);
            }));
        }

        // The receipt printed to the spool, once the print thread has written it.
        private static string Extrato()
        {
            for (int i = 0; i < 40 && !(Directory.Exists(spool) && Directory.GetFiles(spool).Length > 0); i++) Thread.Sleep(250);
            return File.ReadAllText(Directory.GetFiles(spool).Single());
        }

        private static DataRow Nota()
        {
            return Consulta("SELECT StatusImpCupom, Especie, Modelo, NumCupom, NumEquipamentoCF, ChaveAcessoSat FROM NotasFiscais WHERE Empresa = @p0 AND CodControle = @p1", 1, 1001).Rows[0];
        }

        [Fact]
        public void CarregaConfiguracoesECriaTabelasSat()
        {
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            gestor.DefineConfiguracaoEmitente();
            Assert.Equal(2, Parametros.ConfiguracaoSAT.SistemaComunicador);
            Assert.Equal("111111111111", gestor.ConfiguracaoEmitente.IE);
            gestor.finalizar();
            Assert.Contains("\"CNPJ_CLI\":\"14200166000166\"", (string)Consulta("SELECT Configuracao FROM SatConfiguracoes WHERE Nome = 'EMITENTE'").Rows[0][0]);
            Assert.Equal(0, Consulta("SELECT COUNT(*) FROM SatTransacoes").Rows[0][0]);
            Assert.Equal(0, Consulta("SELECT COUNT(*) FROM SatImpressao").Rows[0][0]);

            // Emptied issuer settings are written again from the system issuer.
            Consulta("UPDATE SatConfiguracoes SET Configuracao = '' WHERE Nome = 'EMITENTE'");
            var vazio = new ObGestor();
            Assert.True(vazio.inicializar());
            vazio.DefineConfiguracaoEmitente();
            vazio.finalizar();
            Assert.Contains("\"CNPJ_CLI\":\"14200166000166\"", (string)Consulta("SELECT Configuracao FROM SatConfiguracoes WHERE Nome = 'EMITENTE'").Rows[0][0]);

            // A company with no issuer is warned of once, and the start goes on.
            Parametros.IdEmpresa = 99;
            var semEmitente = new ObGestor();
            Assert.True(Dialogos.Fechando(() => System.Threading.Tasks.Task.Run(() => semEmitente.inicializar()).Wait(20000)));
        }

        [Fact]
        public void FormasDePagamentoSemAssociacaoNaoGeramCupom()
        {
            Inicia();
            Consulta("UPDATE FormaPagamento SET FormaPagamentoSAT = 0");
            Processa();
            Assert.Equal(0, Consulta("SELECT COUNT(*) FROM SatTransacoes").Rows[0][0]);
        }

        [Fact]
        public void DescontoDoItemLevaOCentavoDoArredondamentoEOExtratoFecha()
        {
            Inicia();
            // 10 x 0.499 makes 4.99, less 1.00 off, plus 2.00 of expenses; at the price rounded to 0.50 the discount takes the cent more.
            Consulta("UPDATE MovEstoque SET ValorUnitario = 0.499, ValorTotal = 4.99 WHERE NumLancamento = 1");
            Consulta("UPDATE MovEstoqueImposto SET ValorDesconto = 1.00, ValorDespesas = 2.00 WHERE NumLancamento = 1");
            Consulta("UPDATE NotasFiscais SET ValorTotal = 31.79");
            Consulta("UPDATE Duplicatas SET ValorDuplicata = 11.79 WHERE NumDuplicata = 1");
            Processa();
            string xml = (string)Consulta("SELECT XmlRequisicao FROM SatTransacoes").Rows[0][0];
            Assert.Contains("<vDesc>1.01</vDesc>", xml);
            // the receipt's discount is net of the expenses: 30,80 - (-0,99) = 31,79
            string extrato = Extrato();
            Assert.Contains("valorTotal=31,79; valorDescontos=-0,99", extrato);
        }

        [Fact]
        public void NotaViraCupomEImprimeOExtrato()
        {
            Inicia();
            Processa();
            var sat = Consulta("SELECT Operacao, Status, CodigoRetorno, NumeroCupom FROM SatTransacoes").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 1, 2, "06000" }, sat.ItemArray.Take(3));
            var nota = Nota();
            Assert.Equal(new object[] { 1, "SAT", "59", sat["NumeroCupom"], "900004019" }, nota.ItemArray.Take(5));
            string chave = (string)nota["ChaveAcessoSat"];
            Assert.Matches("^35[0-9]{4}1420016600016659900004019[0-9]{13}$", chave);
            Assert.Equal(((int)sat["NumeroCupom"]).ToString("000000"), chave.Substring(31, 6));
            Assert.Equal(2, Consulta("SELECT COUNT(*) FROM Duplicatas WHERE NumCupom = @p0", sat["NumeroCupom"]).Rows[0][0]);

            string extrato = Extrato();
            foreach (string trecho in new[] { "CodigoBarras=" + chave, "PARAFUSO SEXTAVADO 1/4; Quantidade=10", "CHAVE DE FENDA 6MM; Quantidade=2",
                "valorTotal=30,80", "Dinheiro: R$ 10.80", "Cartão de Crédito: R$ 20.00" })
                Assert.Contains(trecho, extrato);
        }

        [Fact]
        public void CancelaOCupomPedidoPeloErp()
        {
            Inicia();
            Processa();
            Consulta("UPDATE NotasFiscais SET StatusImpCupom = @p0 WHERE Empresa = @p1 AND CodControle = @p2", 5, 1, 1001);
            Processa();
            Assert.Equal(new object[] { 2, 2, "07000" }, Consulta("SELECT Operacao, Status, CodigoRetorno FROM SatTransacoes WHERE Operacao = 2").Rows[0].ItemArray);
            Assert.Equal(6, Nota()["StatusImpCupom"]);
        }

        [Fact]
        public void RecuperaCupomEmitidoENaoGravadoNoErp()
        {
            Inicia();
            Processa();
            var emitida = Nota().ItemArray;
            // The program stopped after the SAT issued the coupon (Status 4) and before the invoice was updated.
            Consulta("UPDATE SatTransacoes SET Status = 4");
            Consulta("UPDATE NotasFiscais SET StatusImpCupom = 2, Especie = 'CF', NumCupom = NULL, ChaveAcessoSat = NULL");
            Dialogos.Fechando(() => { Program.PassoInterSAT(); return true; });
            Assert.Equal(2, Consulta("SELECT Status FROM SatTransacoes").Rows[0][0]);
            Assert.Equal(emitida, Nota().ItemArray);
        }
    }
}
