/*
 * Cadastro is 0 and Pesquisa 1; Inline is pinned to 3, so Offline becomes 4.
 */
using System.Web;

namespace FrameworkMVC.Classes
{
    public enum TipoFormulario
    {
        Cadastro,
        Pesquisa,
        Inline = 3,
        Offline
    }
}
