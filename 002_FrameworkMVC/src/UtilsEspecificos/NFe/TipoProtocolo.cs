/*
 * Protocol kinds are fixed at 1 to 5, so the default value 0 names no member.
 */
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public enum TipoProtocolo
    {
        Autorizacao = 1,
        Denegacao = 2,
        Cancelamento = 3,
        Inutilizacao = 4,
        CartaCorrecao = 5
    }
}
