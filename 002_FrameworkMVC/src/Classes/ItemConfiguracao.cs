namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Item (chave e valor) da lista de configurações de um Resource (XmlConfiguracao).
    /// </summary>
    public class ItemConfiguracao
    {
        public string Chave { get; set; }

        public string Valor { get; set; }
    }
}
