namespace BrilaNex.Objetos
{
    /// <summary>
    /// A user of the ERP, as listed for the printer assignment.
    /// </summary>
    public class ObUsuario
    {
        public int IdUsuario { get; set; }
        public int IdEmpresa { get; set; }
        public string Nome { get; set; }
        public string Apelido { get; set; }
        public string Descricao { get; set; }
    }
}
