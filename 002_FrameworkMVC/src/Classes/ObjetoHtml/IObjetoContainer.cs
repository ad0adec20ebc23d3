/*
 * Exposes a Posicionamento and AddLinha, which accepts any number of components and returns a
 * Posicionamento.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public interface IObjetoContainer
    {
        Posicionamento Posicionamento { get; set; }
        Posicionamento AddLinha(params object[] componentes);
    }
}
