using System.Drawing;

namespace BrilaNex.Properties
{
    /// <summary>
    /// Images of the screens' buttons. The original pictures are not part of the sources: each
    /// is a blank placeholder of the button's size.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap arrow_left_green1 { get { return new Bitmap(32, 32); } }
        internal static Bitmap printer_add { get { return new Bitmap(32, 32); } }
        internal static Bitmap export1 { get { return new Bitmap(24, 24); } }
        internal static Bitmap printer { get { return new Bitmap(24, 24); } }
        internal static Bitmap printer_view { get { return new Bitmap(24, 24); } }
        internal static Bitmap delete24 { get { return new Bitmap(24, 24); } }
        internal static Bitmap disk_blue24 { get { return new Bitmap(24, 24); } }
    }
}
