/*
 * Two form kinds: Principal is 0 and the default, Detail is 1.
 */
namespace FrameworkMVC.Classes
{
    public enum EnumTipoFormulario
    {
        Principal,
        Detail
    }
}
