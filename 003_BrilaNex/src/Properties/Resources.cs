using System.Drawing;

namespace BrilaNex.Properties
{
    /// <summary>
    /// Images of the screens' buttons. The original pictures are not part of the sources: each
    /// is a plain placeholder of the button's size, a blank square with a frame so the button can
    /// be found.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap arrow_left_green1 { get { return Marcador(32); } }
        internal static Bitmap printer_add { get { return Marcador(32); } }
        internal static Bitmap export1 { get { return Marcador(24); } }
        internal static Bitmap printer { get { return Marcador(24); } }
        internal static Bitmap printer_view { get { return Marcador(24); } }
        internal static Bitmap delete24 { get { return Marcador(24); } }
        internal static Bitmap disk_blue24 { get { return Marcador(24); } }

        private static Bitmap Marcador(int tamanho)
        {
            var imagem = new Bitmap(tamanho, tamanho);
            using (var g = Graphics.FromImage(imagem))
                g.DrawRectangle(Pens.DimGray, 0, 0, tamanho - 1, tamanho - 1);
            return imagem;
        }
    }
}
