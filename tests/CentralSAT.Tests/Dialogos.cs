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
        public static T Fechando<T>(Func<T> acao)
        {
            using (new System.Threading.Timer(_ => Fecha(), null, 200, 200))
                return acao();
        }

        private static void Fecha()
        {
            try
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    f.BeginInvoke(new Action(f.Close));
            }
            catch (Exception) { }
        }
    }
}
