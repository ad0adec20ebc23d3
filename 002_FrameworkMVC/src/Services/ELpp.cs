/*
 * Three values; LppNaoDefinido is 0, so unassigned fields of this type read as it.
 */
using System.Web;

namespace FrameworkMVC.Services
{
    public enum ELpp
    {
        LppNaoDefinido,
        Lpp6,
        Lpp8
    }
}
