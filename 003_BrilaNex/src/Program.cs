using CentralSAT.Suporte;
using BrilaNex.Interface;
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using CentralSAT.Relatorio;

namespace BrilaNex
{
    static class Program
    {
        private static Thread ThreadSAT;
        private static Thread ThreadInterSAT;

        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (ExisteProcesso())
            {
                MessageBox.Show("Esse programa já está em execução.", "Informação Central SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Exit ends the process before the settings load or any window opens; return only
                // satisfies the compiler.
                Environment.Exit(0);
                return;
            }

            // Built only for its constructor's effect, before the main window that relies on the
            // settings.
            new Parametros();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormBrilaNex());

            // Runs only after the main window closes and the message loop ends.
            new RelatorioRep().teste();
        }

        private static bool ExisteProcesso()
        {
            // The current process is counted too, so more than one match means another copy is
            // already running.
            if (Process.GetProcessesByName("BrilaNex").Length > 1)
                return true;
            return false;
        }

        private static bool VerificaAcentos()
        {
            MessageBox.Show(Funcoes.RetirarCaracteresEspeciais("ANEL ESTRELA CUBO HELICE OM351/352/352A"));
            return true;
        }
    }
}
