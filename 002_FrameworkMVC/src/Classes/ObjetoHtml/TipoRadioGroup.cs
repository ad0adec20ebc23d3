/*
 * Two radio group layouts; Horizontal is 0 and the default, Vertical is 1.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public enum TipoRadioGroup
    {
        Horizontal,
        Vertical
    }
}
