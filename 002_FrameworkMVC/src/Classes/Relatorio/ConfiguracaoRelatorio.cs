/*
 * Abstract contract for a report's configuration: each subclass supplies the SQL command text and
 * its own list of report images.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using FrameworkMVC.Relatorios.Models;

namespace FrameworkMVC.Classes.Relatorio
{
    public abstract class ConfiguracaoRelatorio
    {
        public abstract string GetComandoSql();
        public abstract List<ImagemRelatorio> GetImagensPersonalizadas();
    }
}
