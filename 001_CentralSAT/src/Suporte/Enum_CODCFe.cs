namespace CentralSAT.Suporte
{
    /// <summary>
    /// Function code handed to Operacoes.execNovaTentativa: DEFAULT retries through ExecutarFP.
    /// </summary>
    public static class Enum_CODCFe
    {
        public const int DEFAULT = 3;
    }
}
