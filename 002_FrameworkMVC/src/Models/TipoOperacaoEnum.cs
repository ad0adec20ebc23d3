/*
 * Four operation kinds numbered 0 to 3, so Update is the default.
 */
using System.Web;

namespace FrameworkMVC.Models
{
    public enum TipoOperacaoEnum
    {
        Update,
        Insert,
        Select,
        Delete
    }
}
