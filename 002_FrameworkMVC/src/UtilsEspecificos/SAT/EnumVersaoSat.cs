/*
 * Two SAT versions: Versao006 is 0 and the default, Versao007 is 1.
 */
namespace FrameworkMVC.UtilsEspecificos.SAT
{
    public enum EnumVersaoSat
    {
        Versao006,
        Versao007
    }
}
