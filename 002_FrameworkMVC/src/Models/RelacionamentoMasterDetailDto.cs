namespace FrameworkMVC.Models
{
    /// <summary>
    /// Relacionamento master/detail (Formulario.FormularioMasterDetail) enviado para a página.
    /// </summary>
    public class RelacionamentoMasterDetailDto
    {
        public string IdFormularioPai { get; set; }

        public string IdFormularioDetail { get; set; }

        public string ParametroPai { get; set; }

        public string ParametroDetail { get; set; }
    }
}
