/*
 * SequenciaPorEmpresa is the only member, so it equals 0 and every default value.
 */
namespace FrameworkMVC.Classes
{
    public enum EMascaraEspecifica
    {
        SequenciaPorEmpresa
    }
}
