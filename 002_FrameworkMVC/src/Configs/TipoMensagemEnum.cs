/*
 * Two message kinds: Aviso is 0 and the default, Erro is 1.
 */
using System.Web;

namespace FrameworkMVC.Configs
{
    public enum TipoMensagemEnum
    {
        Aviso,
        Erro
    }
}
