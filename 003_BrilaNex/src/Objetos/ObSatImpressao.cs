namespace BrilaNex.Objetos
{
    /// <summary>
    /// A row of SatImpressao (the printer of a user in a company) and what to do with it.
    /// </summary>
    public class ObSatImpressao
    {
        public const int INSERT = 0;
        public const int UPDATE = 1;
        public const int DELETE = 2;

        public int CodUsuario;
        public int IdEmpresa;
        public string Impressora;
        public string NomeUsuario;
        public int Operacao;
    }
}
