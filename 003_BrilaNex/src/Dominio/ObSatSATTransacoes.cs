namespace BrilaNex.Dominio
{
    /// <summary>
    /// Values of SatTransacoes.Status.
    /// </summary>
    public class ObSatSATTransacoes
    {
        public enum StatusEnum { REQUERIU_EMISSAO_CUPOM = 0, IMPRIMIU_CUPOM = 2 }
    }
}
