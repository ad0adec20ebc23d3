namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Versão do sistema no formato Versao.SubVersao.Patch.
    /// </summary>
    public class VersaoSistema
    {
        public int Versao { get; set; }

        public int SubVersao { get; set; }

        public int Patch { get; set; }
    }
}
