/*
 * Eight return kinds numbered 0 to 7 in declared order, with EnvioLote as the default.
 */
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public enum TipoRetorno
    {
        EnvioLote,
        ConsultaLote,
        ConsultaNota,
        NotaAutorizada,
        NotaDenegada,
        NotaComErro,
        Cancelamento,
        CartaCorrecao
    }
}
