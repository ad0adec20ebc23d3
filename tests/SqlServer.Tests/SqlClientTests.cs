/*
 * Exercises the database through System.Data.SqlClient, calling it the way the project's data code
 * does. The tests cover parameterized inserts with SCOPE_IDENTITY, typed reader getters, how
 * SqlDataAdapter names columns, a case-insensitive collation, rollback, and error numbers. xUnit
 * builds a new instance per test, so the constructor's CREATE TABLE guard runs before every test.
 * Insere expects an already open connection. Nothing deletes Produto rows, so tests read back by
 * the id they got or by newest first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace SqlServer.Tests
{
    // The stand-in through System.Data.SqlClient, as the project's DAOs and executors call it.
    [Collection("StandIn")]
    public class SqlClientTests
    {
        private readonly StandInFixture fx;

        public SqlClientTests(StandInFixture fixture)
        {
            fx = fixture;
            // The INFORMATION_SCHEMA check makes the create idempotent across tests and runs.
            fx.Executa(" if not exists (select * from INFORMATION_SCHEMA.columns where table_name = 'Produto') " +
                       " CREATE TABLE [dbo].[Produto]( [IdProduto] [int] IDENTITY(1,1) NOT NULL, [Nome] [varchar](100) NULL, " +
                       " [Preco] [numeric](12, 2) NULL, [Ativo] [bit] NOT NULL, [Cadastro] [datetime] NULL, " +
                       " CONSTRAINT [PK_Produto] PRIMARY KEY CLUSTERED ([IdProduto] ASC)) ON [PRIMARY]");
        }

        /// <summary>
        /// Returns the new id from SCOPE_IDENTITY in the same batch, cast to int. A transaction
        /// passed in must belong to cn, and null runs without one.
        /// </summary>
        private int Insere(SqlConnection cn, string nome, decimal preco, SqlTransaction tr = null)
        {
            var cmd = new SqlCommand("INSERT INTO Produto (Nome, Preco, Ativo, Cadastro) VALUES (@Nome, @Preco, @Ativo, @Cadastro); " +
                                     "SELECT CAST(SCOPE_IDENTITY() as int)", cn, tr);
            cmd.Parameters.AddWithValue("@Nome", nome);
            cmd.Parameters.AddWithValue("@Preco", preco);
            cmd.Parameters.AddWithValue("@Ativo", true);
            // A fixed timestamp lets readers compare the stored value exactly.
            cmd.Parameters.AddWithValue("@Cadastro", new DateTime(2024, 3, 5, 14, 30, 0));
            return (int)cmd.ExecuteScalar();
        }

        [Fact]
        public void InsertReturnsScopeIdentityAndStoresTheParameters()
        {
            using (var cn = new SqlConnection(fx.ConnectionString))
            {
                cn.Open();
                // The apostrophe and accented letters pass through parameters with no escaping.
                int primeiro = Insere(cn, "Caneta", 3.5m), segundo = Insere(cn, "Lápis d'água", 1.25m);
                // Consecutive identity values hold only if no other insert lands between the two
                // calls.
                Assert.Equal(primeiro + 1, segundo);
                var cmd = new SqlCommand("SELECT Nome, Preco, Ativo, Cadastro FROM dbo.Produto WHERE IdProduto = @Id", cn);
                cmd.Parameters.AddWithValue("@Id", segundo);
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("Lápis d'água", r.GetString(r.GetOrdinal("Nome")));
                    // Ordinal 1 is Preco because it follows the select list order.
                    Assert.Equal(1.25m, r.GetDecimal(1));
                    Assert.True(r.GetBoolean(2));
                    Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), r.GetDateTime(3));
                }
            }
        }

        [Fact]
        public void FillReturnsColumnsAsTheQuerySpellsThem()
        {
            using (var cn = new SqlConnection(fx.ConnectionString))
            {
                cn.Open();
                Insere(cn, "Borracha", 2m);
                // Mixes a bracketed name, an alias with AS and an alias without AS. Style 103
                // formats the date as dd/mm/yyyy. The lowercase prefix borr only finds Borracha if
                // the column's collation compares without case.
                var da = new SqlDataAdapter("SELECT TOP 1 [IdProduto], Nome, ISNULL(Preco, 0) as ValorUnitario, CONVERT(varchar(10), Cadastro, 103) DataCadastro " +
                                            "FROM Produto WITH (NOLOCK) WHERE Nome LIKE @Nome + '%' ORDER BY IdProduto DESC", cn);
                da.SelectCommand.Parameters.AddWithValue("@Nome", "borr");
                var dt = new DataTable();
                da.Fill(dt);
                Assert.Single(dt.Rows);
                Assert.Equal(new[] { "IdProduto", "Nome", "ValorUnitario", "DataCadastro" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName, dt.Columns[3].ColumnName });
                // ISNULL yields Preco as a decimal, and 2m equals the stored 2.00 because decimal
                // equality ignores scale.
                Assert.Equal(2m, dt.Rows[0]["ValorUnitario"]);
                Assert.Equal("05/03/2024", dt.Rows[0]["DataCadastro"]);
            }
        }

        [Fact]
        public void CaseInsensitiveCollationComparesWithoutCase()
        {
            // The Tag column declares Latin1_General_CI_AS explicitly, so the test does not rest
            // on the database default.
            fx.Executa("IF OBJECT_ID('dbo.TipoObjeto') IS NULL CREATE TABLE TipoObjeto (Id int NOT NULL PRIMARY KEY, Tag varchar(50) COLLATE Latin1_General_CI_AS NOT NULL)");
            // Clearing the table lets the fixed Id 1 be inserted again on every run.
            fx.Executa("DELETE FROM TipoObjeto");
            fx.Executa("INSERT INTO TipoObjeto (Id, Tag) VALUES (1, 'BtnNovo')");
            using (var cn = new SqlConnection(fx.ConnectionString))
            {
                cn.Open();
                var cmd = new SqlCommand("SELECT Tag FROM TipoObjeto WHERE Tag IN (@a, 'BtnGravar')", cn);
                cmd.Parameters.AddWithValue("@a", "btnNovo");
                // The parameter btnNovo matches the stored BtnNovo, and the result keeps the
                // stored spelling.
                Assert.Equal("BtnNovo", cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRow()
        {
            using (var cn = new SqlConnection(fx.ConnectionString))
            {
                cn.Open();
                // While tr is open, commands on cn must be given tr. That is why the first count
                // passes it.
                var tr = cn.BeginTransaction(IsolationLevel.ReadCommitted);
                int id = Insere(cn, "Desfeito", 9m, tr);
                Assert.Equal(1, (int)new SqlCommand("SELECT COUNT(*) FROM Produto WHERE IdProduto = " + id, cn, tr).ExecuteScalar());
                tr.Rollback();
                // After the rollback the row is gone even to a command outside any transaction.
                Assert.Equal(0, (int)new SqlCommand("SELECT COUNT(*) FROM Produto WHERE IdProduto = " + id, cn).ExecuteScalar());
            }
        }

        [Fact]
        public void SqlErrorRaisesSqlExceptionAndTheConnectionGoesOn()
        {
            using (var cn = new SqlConnection(fx.ConnectionString))
            {
                cn.Open();
                var e = Assert.Throws<SqlException>(() => new SqlCommand("SELECT * FROM TabelaQueNaoExiste", cn).ExecuteReader());
                // 208 is SQL Server's number for an invalid object name.
                Assert.Equal(208, e.Number);
                // Contains compares case-sensitively, so the message must spell the name in
                // lowercase.
                Assert.Contains("tabelaquenaoexiste", e.Message);
                // The same connection still answers after the failed command.
                Assert.Equal(1, new SqlCommand("SELECT 1", cn).ExecuteScalar());
            }
        }
    }
}
