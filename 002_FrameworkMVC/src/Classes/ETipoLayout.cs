/*
 * Padrao is the only member, numbered 0, so every default value equals it.
 */
namespace FrameworkMVC.Classes
{
    public enum ETipoLayout
    {
        Padrao
    }
}
