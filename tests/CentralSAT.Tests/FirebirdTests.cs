using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrilaNex;
using BrilaNex.DataBase.CupomFiscal;
using BrilaNex.Objetos;
using CentralSAT.DataBase.Ixvinia2003;
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace CentralSAT.Tests
{
    // the coupon jobs with TipoBanco=1, on the schema and seed of 003_BrilaNex/Banco/Ixvinia2003Fb.sql, loaded
    // afresh for each test into a database file of the tests on the Firebird server (003_BrilaNex/Banco/firebird.sh).
    public class FirebirdTests : IDisposable
    {
        private const string Banco = "/var/lib/firebird/3.0/data/BrilaNexTestes.fdb";

        public FirebirdTests()
        {
            // As the program starts, with the settings of a Firebird Parametros.ini.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            new Parametros();
            Parametros.TipoBanco = 1;
            Parametros.EnderecoBanco = "127.0.0.1";
            Parametros.InicialBanco = Banco;
            Parametros.UsuarioBanco = "BRILANEX";
            Parametros.SenhaBanco = "brilanex";
            IntegracaoSATTests.Executa("003_BrilaNex/Banco/firebird.sh " + Path.GetFileNameWithoutExtension(Banco));
            if (Directory.Exists(IntegracaoSATTests.spool)) Directory.Delete(IntegracaoSATTests.spool, true);
        }

        public void Dispose()
        {
            // The other tests' settings (Parametros.ini: SQL Server).
            new Parametros();
        }

        private static DataTable Consulta(string sql, params object[] valores)
        {
            using (var cn = new FbConnection("User=BRILANEX;Password=brilanex;Database=" + Banco + ";DataSource=127.0.0.1;Charset=UTF8;Pooling=false"))
            using (var cmd = new FbCommand(sql, cn))
            {
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                var dt = new DataTable();
                new FbDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        // The SAT settings and tables as the program's first pass makes them; then the user turns off the print preview and the alert window.
        private static void Inicia()
        {
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            gestor.finalizar();
            Consulta("UPDATE SatConfiguracoes SET Configuracao = REPLACE(REPLACE(Configuracao, @p0, @p1), @p2, @p3) WHERE Nome = 'SAT'",
                "\"VerificaImpressao\":true", "\"VerificaImpressao\":false", "\"AlertaExecucao\":true", "\"AlertaExecucao\":false");
        }

        private static DataRow Nota()
        {
            return Consulta("SELECT StatusImpCupom, Especie, Modelo, NumCupom, NumEquipamentoCF, ChaveAcessoSat FROM NotasFiscais WHERE Empresa = @p0 AND CodControle = @p1", 1, 1001).Rows[0];
        }

        // the seeded invoice becomes a coupon (Identificador from the database), its receipt goes to the
        // printer of the user who billed it, then the ERP asks for the cancellation.
        [Fact]
        public void VendaImpressaoECancelamento()
        {
            Inicia();
            Consulta("INSERT INTO SatImpressao (CodUsuario, Empresa, Impressora) VALUES (@p0, @p1, @p2)", 2, 1, "TERMICA_CAIXA");
            IntegracaoSATTests.Processa();
            var sat = Consulta("SELECT Identificador, Operacao, Status, CodigoRetorno, NumeroCupom FROM SatTransacoes").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 1, 1, 2, "06000" }, sat.ItemArray.Take(4));
            var nota = Nota();
            Assert.Equal(new object[] { 1, "SAT", "59", sat["NumeroCupom"], "900004019" }, nota.ItemArray.Take(5));
            Assert.Equal(2L, Consulta("SELECT COUNT(*) FROM Duplicatas WHERE NumCupom = @p0", sat["NumeroCupom"]).Rows[0][0]);

            for (int i = 0; i < 40 && !(Directory.Exists(IntegracaoSATTests.spool) && Directory.GetFiles(IntegracaoSATTests.spool).Length > 0); i++) Thread.Sleep(250);
            string extrato = File.ReadAllText(Directory.GetFiles(IntegracaoSATTests.spool, "TERMICA_CAIXA_*").Single());
            Assert.Contains("CodigoBarras=" + nota["ChaveAcessoSat"], extrato);
            Assert.Contains("Cliente:</b> OFICINA MECANICA ESTRELA LTDA", extrato);

            Consulta("UPDATE NotasFiscais SET StatusImpCupom = @p0 WHERE Empresa = @p1 AND CodControle = @p2", 5, 1, 1001);
            IntegracaoSATTests.Processa();
            Assert.Equal(new object[] { 2, 2, "07000" }, Consulta("SELECT Operacao, Status, CodigoRetorno FROM SatTransacoes WHERE Operacao = 2").Rows[0].ItemArray);
            Assert.Equal(6, Nota()["StatusImpCupom"]);
        }

        // the program stopped after the SAT issued the coupon (Status 4) and before the invoice was updated.
        [Fact]
        public void RecuperaCupomEmitidoENaoGravadoNoErp()
        {
            Inicia();
            IntegracaoSATTests.Processa();
            var emitida = Nota().ItemArray;
            Consulta("UPDATE SatTransacoes SET Status = 4");
            Consulta("UPDATE NotasFiscais SET StatusImpCupom = 2, Especie = 'CF', NumCupom = NULL, ChaveAcessoSat = NULL");
            Dialogos.Fechando(() => { Program.PassoInterSAT(); return true; });
            Assert.Equal(2, Consulta("SELECT Status FROM SatTransacoes").Rows[0][0]);
            Assert.Equal(emitida, Nota().ItemArray);
        }

        // UsuarioImpressaoDAO gives user 2 (MARIA) a printer, a second save finds the row (FIRST 1) and changes
        // it, and a delete removes it.
        [Fact]
        public void SalvaAlteraEExcluiAImpressoraDoUsuario()
        {
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            var dao = UsuarioImpressaoFactory.getInstancia(gestor);
            Assert.Equal("MARIA", dao.AdquireUsuarios()[2].Apelido);
            var lista = Dialogos.Fechando(() =>
            {
                dao.AlteraUsuarioImpressao(new ObSatImpressao { CodUsuario = 2, IdEmpresa = 1, Impressora = "TERMICA_CAIXA", Operacao = ObSatImpressao.INSERT });
                return dao.AlteraUsuarioImpressao(new ObSatImpressao { CodUsuario = 2, IdEmpresa = 1, Impressora = "LASER_ESCRITORIO", Operacao = ObSatImpressao.INSERT });
            });
            Assert.Equal("2|1|LASER_ESCRITORIO|MARIA", string.Join(";", lista.Select(s => s.CodUsuario + "|" + s.IdEmpresa + "|" + s.Impressora + "|" + s.NomeUsuario)));
            Assert.Empty(dao.AlteraUsuarioImpressao(new ObSatImpressao { CodUsuario = 2, IdEmpresa = 1, Operacao = ObSatImpressao.DELETE }));
            gestor.finalizar();
        }

        // an insert whose first attempt fails is tried again with the given text and one RETURNING clause.
        [Fact]
        public void InsertReturnIdRepeteComUmSoReturning()
        {
            var dao = new FactoryFireDAO(new LogFile(Parametros.EnderecoLog));
            // The first attempt meets a connection to a database file that does not exist.
            typeof(FactoryFireDAO).GetField("cn", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(dao, new FbConnection("User=BRILANEX;Password=brilanex;Database=/var/lib/firebird/3.0/data/NaoExiste.fdb;DataSource=127.0.0.1"));
            Assert.Equal(1, Dialogos.Fechando(() => dao.InsertReturnId("INSERT INTO SatTransacoes (Operacao, Status, IdEmpresa) VALUES (@Operacao, 0, 1)",
                new Dictionary<string, object> { { "Operacao", 3 } })));
            dao.fecharConexao();
        }
    }
}
