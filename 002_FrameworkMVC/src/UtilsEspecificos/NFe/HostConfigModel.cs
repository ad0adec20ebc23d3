/*
 * Plain settings record with IdEmpresa, certificate name, TipoAmbiente, host address, NumCnpj,
 * TipoSistema and the FlagBuscaPdfHost switch; it has no behavior.
 */
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public class HostConfigModel
    {
        public int IdEmpresa { get; set; }
        public string NomeCertificado { get; set; }
        public int TipoAmbiente { get; set; }
        public string EnderecoHost { get; set; }
        public string NumCnpj { get; set; }
        public string TipoSistema { get; set; }
        public bool FlagBuscaPdfHost { get; set; }

    }
}
