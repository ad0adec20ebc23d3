namespace FrameworkMVC.Relatorios.Models
{
    /// <summary>
    /// One named query of a dynamic report; Nome identifies it to the links between queries.
    /// </summary>
    public class ComandoSelect
    {
        #region Campos

        private string _Nome;
        private string _Sql;

        #endregion
        #region Propriedades

        /// <summary>
        /// Nome do comando (Sql)
        /// </summary>
        public string Nome
        {
            get { return _Nome; }
            set { _Nome = value; }
        }

        /// <summary>
        /// Comando sql que será utilizado para obter as informações do relatório
        /// </summary>
        public string Sql
        {
            get { return _Sql; }
            set { _Sql = value; }
        }

        #endregion
    }
}
