/*
 * Five values; CppNaoDefinido is 0, so unassigned fields of this type read as it.
 */
using System.Web;

namespace FrameworkMVC.Services
{
    public enum ECpp
    {
        CppNaoDefinido,
        Cpp10,
        Cpp12,
        Cpp17,
        Cpp20
    }
}
