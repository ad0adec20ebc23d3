/*
 * Two NFe versions: Versao200 is 0 and the default, Versao310 is 1.
 */
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public enum EnumVersaoNfe
    {
        Versao200,
        Versao310
    }
}
