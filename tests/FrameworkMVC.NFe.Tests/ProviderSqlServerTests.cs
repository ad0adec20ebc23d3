using System.Data.SqlClient;
using FrameworkMVC.Repositorio;
using Xunit;

namespace FrameworkMVC.NFe.Tests
{
    public class ProviderSqlServerTests
    {
        private const string Conexao = "Data Source=127.0.0.1,1433;Initial Catalog=FrameworkMVC;User ID=sa;Password=sa";

        /// <summary>
        /// Fora de uma requisição web o provider guarda a própria conexão e transação: o insert desfeito não fica no banco.
        /// </summary>
        [Fact]
        public void ForaDaRequisicaoATransacaoEDesfeita()
        {
            var provider = new ProviderSqlServer(true, Conexao);
            provider.BeginTransaction();
            var comando = provider.GetCommand();
            comando.CommandText = "INSERT INTO tbCategoria (Descricao) VALUES ('Fora da requisição')";
            comando.ExecuteNonQuery();
            provider.RollbackTransaction();

            using (var cn = new SqlConnection(Conexao))
            {
                cn.Open();
                Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM tbCategoria WHERE Descricao = 'Fora da requisição'", cn).ExecuteScalar());
            }
        }
    }
}
