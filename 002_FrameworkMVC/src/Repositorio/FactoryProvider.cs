/*
 * Hands out ProviderSqlServer instances: one overload passes the transaction flag and connection
 * string through, the other builds a provider with no transaction and an empty connection string.
 */
using System.Web;

namespace FrameworkMVC.Repositorio
{
    public class FactoryProvider
    {
        public static ProviderSqlServer GetProvider(bool flagUtilizaTransacao, string connectionString)
        {
            return new ProviderSqlServer(flagUtilizaTransacao, connectionString);    
        }

        public static ProviderSqlServer GetProvider()
        {
            return new ProviderSqlServer(false, string.Empty);
        }
    }
}
