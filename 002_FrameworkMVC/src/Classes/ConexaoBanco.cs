using System.Data.SqlClient;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Banco de dados do cliente escolhido no login (SQL Server).
    /// </summary>
    public class ConexaoBanco
    {
        public virtual int Id { get; set; }

        public virtual string Nome { get; set; }

        public virtual string Servidor { get; set; }

        public virtual string BancoDados { get; set; }

        public virtual string Usuario { get; set; }

        public virtual string Senha { get; set; }

        /// <summary>
        /// String de conexão SQL Server montada com os dados da conexão.
        /// </summary>
        public virtual string ConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Servidor,
                InitialCatalog = BancoDados,
                UserID = Usuario,
                Password = Senha
            };
            return builder.ConnectionString;
        }
    }
}
