/*
 * Executor that only stores a connection string and transaction flag for inherited ExecutorBase
 * behavior.
 */
namespace FrameworkMVC.Repositorio
{
   public class ExecutorConsultaSimples : ExecutorBase
    {
       public ExecutorConsultaSimples(string connectionString, bool flagUtilizaTransacao = false)
        {
            ConnectionString = connectionString;
            FlagUtilizaTransacao = flagUtilizaTransacao;
        }
    }
}
