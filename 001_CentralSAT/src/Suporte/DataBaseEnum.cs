namespace CentralSAT.Suporte
{
    /// <summary>
    /// Database kinds that Parametros.TipoBanco holds.
    /// </summary>
    public static class DataBaseEnum
    {
        public enum TipoBancoDados { MSSQL = 0, FIREBIRD = 1 }
    }
}
