using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CentralSAT.Tests
{
    // The program shows MessageBoxes (warnings, failures) from the thread that does the work; on an X display
    // they are closed here while the action runs, as a user clicking OK, so that a test never waits for a click.
    internal static class Dialogos
    {
        // resposta: the button a modal dialog is answered with (Yes to a question, OK to a print dialog).
        public static T Fechando<T>(Func<T> acao, DialogResult resposta = DialogResult.Cancel)
        {
            using (new System.Threading.Timer(_ => Fecha(resposta), null, 200, 200))
                return acao();
        }

        private static void Fecha(DialogResult resposta)
        {
            try
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    f.BeginInvoke(new Action(() => { if (f.Modal) f.DialogResult = resposta; else f.Close(); }));
            }
            catch (Exception) { }
        }
    }
}
