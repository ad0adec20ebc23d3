namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Objeto selecionado na tela de exportação de metadados.
    /// </summary>
    public class Exportacao
    {
        public string Id { get; set; }

        public TipoExportacao Tipo { get; set; }
    }
}
