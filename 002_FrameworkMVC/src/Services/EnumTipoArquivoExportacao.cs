/*
 * Lowercase member names make ToString yield texts such as "pdf" or "xlsx".
 */
using System.Web;

namespace FrameworkMVC.Services
{
    public enum EnumTipoArquivoExportacao
    {
        csv,
        html,
        image,
        mht,
        pdf,
        rtf,
        text,
        xls,
        xlsx
    }
}
