/*
 * Five parameter kinds numbered 0 to 4, so Comum is the default value.
 */
namespace FrameworkMVC.Classes.Consulta
{
    public enum TipoComplexoParametroEnum
    {
        Comum, ComboBox, Pesquisa, ListaFixa, ListaDinamica
    }
}
