/*
 * Two cube report kinds: Sistema is 0 and the default, Dinamico is 1.
 */
using System.Web;

namespace FrameworkMVC.Classes.Relatorio
{
    public enum ETipoRelatorioCubo
    {
        Sistema,
        Dinamico
    }
}
