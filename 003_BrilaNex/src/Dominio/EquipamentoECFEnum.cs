namespace BrilaNex.Dominio
{
    /// <summary>
    /// Values of EquipamentoECF.TipoEquipamento.
    /// </summary>
    public static class EquipamentoECFEnum
    {
        public enum TipoEquipamento { SAT = 2 }
    }
}
