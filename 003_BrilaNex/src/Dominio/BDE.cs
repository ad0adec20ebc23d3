namespace BrilaNex.Dominio
{
    /// <summary>
    /// Values of NotasFiscais.STATUSIMPCUPOM.
    /// </summary>
    public static class BDE
    {
        public enum StatusImpNota { NAO_IMPRESSO = 0, LIMITE_PARAMETROS = 2, ERRO_INTERNO = 3 }
    }
}
