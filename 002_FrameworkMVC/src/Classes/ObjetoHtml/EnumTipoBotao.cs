/*
 * Eight button kinds numbered 0 to 7 in order, with Novo as the default.
 */
using System.Web;

namespace FrameworkMVC.Classes.ObjetoHtml
{
    public enum EnumTipoBotao
    {
        Novo,
        Cancelar,
        Gravar,
        Excluir,
        Selecionar,
        Submit,
        GravarDuplicar,
        GravarNovo
    }
}
