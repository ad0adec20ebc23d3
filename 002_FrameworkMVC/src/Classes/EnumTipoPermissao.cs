/*
 * Three permission kinds numbered 0 to 2, with Acao as the default.
 */
using System.Web;

namespace FrameworkMVC.Classes
{
    public enum EnumTipoPermissao
    {
        Acao,
        Permissao,
        AcaoCrud
    }
}
