namespace BrilaNex.Objetos
{
    /// <summary>
    /// An installed printer, as listed for the printer assignment.
    /// </summary>
    public class ObImpressora
    {
        public string Id { get; set; }
        public string Descricao { get; set; }
    }
}
