using System;
using System.Windows.Forms;

namespace CentralSAT
{
    /// <summary>
    /// Under Mono, Windows Forms shares one X connection and one libgdiplus among all threads:
    /// windows that several threads run at once crash in libgdiplus or wait forever on each
    /// other's X events. A window that another thread opens is shown by the thread that owns the
    /// main window (the first open form), while the caller waits for it, as it would wait for a
    /// window of its own thread on Windows.
    /// </summary>
    public static class TelaPrincipal
    {
        public static T Mostra<T>(Func<T> tela)
        {
            Form principal = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            return principal != null && principal.InvokeRequired ? (T)principal.Invoke(tela) : tela();
        }

        public static void Mostra(Action tela)
        {
            Mostra<object>(() => { tela(); return null; });
        }
    }

    /// <summary>
    /// The message boxes of CentralSAT's classes, which the worker threads open: this namespace
    /// comes before their using of System.Windows.Forms, so they are shown through TelaPrincipal.
    /// </summary>
    internal static class MessageBox
    {
        public static DialogResult Show(string texto)
        {
            return TelaPrincipal.Mostra(() => System.Windows.Forms.MessageBox.Show(texto));
        }

        public static DialogResult Show(string texto, string titulo)
        {
            return TelaPrincipal.Mostra(() => System.Windows.Forms.MessageBox.Show(texto, titulo));
        }

        public static DialogResult Show(string texto, string titulo, MessageBoxButtons botoes, MessageBoxIcon icone)
        {
            return TelaPrincipal.Mostra(() => System.Windows.Forms.MessageBox.Show(texto, titulo, botoes, icone));
        }
    }
}
