/*
 * Referenced document kinds are fixed at 0 to 3, so NFeModelo55 is the default.
 */
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public enum TipoRefDocumento
    {
        NFeModelo55 = 0,
        NFModelo1 = 1,
        NFProdutorRural = 2,
        CupomFiscal = 3
    }
}
