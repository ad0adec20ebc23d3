/*
 * Two component kinds: ComponenteHtml is 0 and the default, Campo is 1.
 */
using static FrameworkMVC.Classes.Permissao;

namespace FrameworkMVC.Classes
{
    public enum TipoComponente
    {
        ComponenteHtml,
        Campo
    }
}
