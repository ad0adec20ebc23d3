/*
 * Six printer models numbered 0 to 5, with ModoGrafico as the default.
 */
using System.Web;

namespace FrameworkMVC.Services
{
    public enum EModeloImpressora
    {
        ModoGrafico,
        Epson,
        Emilia,
        HpInkjet,
        HpLaserJet,
        Bematech
    }
}
