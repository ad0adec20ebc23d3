using CentralSAT.Suporte;
using BrilaNex.Interface;
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CentralSAT.Relatorio;
using CentralSAT.Objetos;
using CentralSAT.SAT;
using BrilaNex.DataBase.CupomFiscal;

namespace BrilaNex
{
    static class Program
    {
        private static Thread ThreadSAT;
        private static Thread ThreadInterSAT;

        // Under Mono, Windows Forms draws through Xlib; the worker threads open message boxes and the
        // alert window too, so Xlib must be made thread-safe before its first use.
        [DllImport("libX11")]
        private static extern int XInitThreads();

        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                XInitThreads();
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

            ThreadSAT = new Thread(ExecutaSAT) { IsBackground = true, Name = "ThreadSAT" };
            ThreadInterSAT = new Thread(ExecutaInterSAT) { IsBackground = true, Name = "ThreadInterSAT" };

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The threads start once the main window is up: the windows they open are shown by its
            // thread (CentralSAT.TelaPrincipal).
            FormBrilaNex principal = new FormBrilaNex();
            principal.Shown += delegate { ThreadSAT.Start(); ThreadInterSAT.Start(); };
            Application.Run(principal);

            // Runs only after the main window closes and the message loop ends.
            new RelatorioRep().teste();
        }

        /// <summary>
        /// Device worker: carries out every open SatTransacoes request of the company on the SAT,
        /// records the answer and prints the receipt when the operation asks for it.
        /// </summary>
        private static void ExecutaSAT()
        {
            while (true)
            {
                PassoSAT();
                Thread.Sleep(TempoEspera());
            }
        }

        /// <summary>
        /// One pass of the device worker over the open requests.
        /// </summary>
        internal static void PassoSAT()
        {
            ObGestor gestor = new ObGestor();
            try
            {
                if (gestor.inicializar())
                {
                    gestor.DefineConfiguracaoEmitente();
                    var rf = CentralSAT.DataBase.RequisicaoFactory.getInstancia(gestor);
                    if (rf.getRequisicoesAbertas(gestor))
                    {
                        foreach (ObRequisicao requisicao in rf.listaRequisicoes)
                        {
                            gestor.obRequisicao = requisicao;
                            // A sale or cancel whose invoice left the ERP is marked excluded (5);
                            // one already done for the same control is marked failed (3).
                            if (requisicao.Operacao == "1" || requisicao.Operacao == "2")
                            {
                                if (!rf.VerificaControleExistente(requisicao))
                                {
                                    rf.defineStatusExcluidoGestao(gestor, requisicao);
                                    continue;
                                }
                                if (rf.VerificaControleJaEnviado(requisicao))
                                {
                                    rf.defineStatusErroGestao(gestor, requisicao);
                                    continue;
                                }
                            }
                            new GerenteSAT(gestor).TrataOperacao();
                            rf.registraResultados(gestor);
                            if (requisicao.ImprimirCupom)
                                new RelatorioRep().iniciaProcesso(gestor, 1);
                            gestor.SetMensagemAlert("[FIM]", -1);
                        }
                    }
                    gestor.finalizar();
                }
            }
            catch (Exception ex)
            {
                if (gestor.log != null)
                    gestor.log.write("[ThreadSAT] FALHA-EXCECAO: ", ex);
            }
        }

        /// <summary>
        /// Integration loop: turns the next pending ERP invoice (sale or cancel) of the company
        /// into a SAT request and waits for the device worker to answer it.
        /// </summary>
        private static void ExecutaInterSAT()
        {
            while (true)
            {
                PassoInterSAT();
                Thread.Sleep(TempoEspera());
            }
        }

        /// <summary>
        /// One pass of the integration: at most one invoice.
        /// </summary>
        internal static void PassoInterSAT()
        {
            ObGestor gestor = new ObGestor();
            try
            {
                if (gestor.inicializar())
                {
                    gestor.DefineConfiguracaoEmitente();
                    CupomFiscalFactory.getInstancia(gestor).Iniciaconsulta(Parametros.IdEmpresa);
                    gestor.finalizar();
                }
            }
            catch (Exception ex)
            {
                if (gestor.log != null)
                    gestor.log.write("[ThreadInterSAT] FALHA-EXCECAO: ", ex);
            }
        }

        /// <summary>
        /// Pause between passes: TempoEspera of the SAT settings, in milliseconds.
        /// </summary>
        private static int TempoEspera()
        {
            try
            {
                int tempo = Funcoes.GetValueInt(Parametros.ConfiguracaoSAT.TempoEspera);
                return tempo > 0 ? tempo : 1000;
            }
            catch (Exception)
            {
                return 1000;
            }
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
