/*
 * Binds the same fourteen functions from a second native SAT library, this one loaded from a fixed
 * absolute path, and exposes them through the same FactoryComSAT overrides as the other
 * communicator, so either can be chosen behind the base type. Each override forwards its arguments
 * untouched and returns the library's IntPtr as it came back. Apart from the log given to the base
 * constructor, no state is held, and nothing in this class writes to that log. The library is
 * loaded on the first native call, not when an instance is built, so a missing file or function
 * surfaces as an exception from that first call.
 */
using System;
using System.Runtime.InteropServices;
using CentralSAT.Suporte;

namespace CentralSAT.SAT.Comunicadores {
    /// <summary>
    /// The externs are static, so all instances share one loaded copy of the library.
    /// </summary>
    public class ComunicadorTancaSAT : FactoryComSAT {
        /// <summary>
        /// The absolute path ties this class to one install location. ExactSpelling is not set, so
        /// with the default Ansi character set the runtime may also try the name with an A suffix
        /// when the plain name is not exported. Cdecl has to match the library's exports, or each
        /// call leaves the stack unbalanced.
        /// </summary>
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr ConsultarSAT(int sessao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr TesteFimAFim(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr ConsultarStatusOperacional(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr AssociarAssinatura(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJvalue, [MarshalAs(UnmanagedType.LPStr)] string assinaturaCNPJs);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr EnviarDadosVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr CancelarUltimaVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string chave, [MarshalAs(UnmanagedType.LPStr)] string dadosCancelamento);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ConsultarNumeroSessao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int numeroSessaoAConsultar);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ExtrairLogs(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ConfigurarInterfaceDeRede(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
        /// <summary>
        /// This import is private and its strings carry MarshalAs, so the only way in from outside
        /// is XAtivaSAT.
        /// </summary>
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr AtivarSAT(int numeroSessao, int SubComando, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJ, int cUF);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr BloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr DesbloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr AtualizarSoftwareSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport(@"C:\Servicos\CentralSATConf\Sistema\Tanca\SAT.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr TrocarCodigoDeAtivacao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int Opcao, [MarshalAs(UnmanagedType.LPStr)] string NovoCodigo, [MarshalAs(UnmanagedType.LPStr)] string ConfNovoCodigo);

        /// <summary>
        /// Passes the log to the base class and nothing more; no library is touched, so an instance
        /// can be built even when the file at the fixed path is missing.
        /// </summary>
        public ComunicadorTancaSAT(LogFile log)
            : base(log) {
        }

        /// <summary>
        /// Every override here forwards its arguments as given and returns the library's pointer
        /// without reading or freeing it. Decoding the result and reacting to errors are the
        /// caller's job.
        /// </summary>
        public override IntPtr XConsultarSAT(int sessao) {
            return ConsultarSAT(sessao);
        }

        /// <summary>
        /// The MarshalAs attributes on this managed override change nothing at runtime; conversion
        /// to ANSI happens at the extern it calls.
        /// </summary>
        public override IntPtr XTesteFimAFim(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda) {
            return TesteFimAFim(numeroSessao, codigoDeAtivacao, dadosVenda);
        }

        public override IntPtr XConsultarStatusOperacional(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao) {
            return ConsultarStatusOperacional(numeroSessao, codigoDeAtivacao);
        }

        public override IntPtr XAssociarAssinatura(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJvalue, [MarshalAs(UnmanagedType.LPStr)] string assinaturaCNPJs) {
            return AssociarAssinatura(numeroSessao, codigoDeAtivacao, CNPJvalue, assinaturaCNPJs);
        }

        /// <summary>
        /// No size check or encoding step happens here, so whatever text the caller built is
        /// exactly what the library receives.
        /// </summary>
        public override IntPtr XEnviarDadosVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda) {
            return EnviarDadosVenda(numeroSessao, codigoDeAtivacao, dadosVenda);
        }

        public override IntPtr XCancelarUltimaVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string chave, [MarshalAs(UnmanagedType.LPStr)] string dadosCancelamento) {
            return CancelarUltimaVenda(numeroSessao, codigoDeAtivacao, chave, dadosCancelamento);
        }

        public override IntPtr XConsultarNumeroSessao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int numeroSessaoAConsultar) {
            return ConsultarNumeroSessao(numeroSessao, codigoDeAtivacao, numeroSessaoAConsultar);
        }

        public override IntPtr XExtrairLogs(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao) {
            return ExtrairLogs(numeroSessao, codigoDeAtivacao);
        }

        /// <summary>
        /// The override's name differs from the native one; dadosConf is passed by position as the
        /// extern's third argument.
        /// </summary>
        public override IntPtr XConfiguraRede(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosConf) {
            return ConfigurarInterfaceDeRede(numeroSessao, codigoDeAtivacao, dadosConf);
        }

        /// <summary>
        /// Unlike the other communicator's version, nothing is logged before activation; the call
        /// goes straight to the library.
        /// </summary>
        public override IntPtr XAtivaSAT(int numeroSessao, int SubComando, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJ, int cUF) {
            return AtivarSAT(numeroSessao, SubComando, codigoDeAtivacao, CNPJ, cUF);
        }

        public override IntPtr XBloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao) {
            return BloquearSAT(numeroSessao, codigoDeAtivacao);
        }

        public override IntPtr XDesbloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao) {
            return DesbloquearSAT(numeroSessao, codigoDeAtivacao);
        }

        public override IntPtr XAtualizarSoftwareSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao) {
            return AtualizarSoftwareSAT(numeroSessao, codigoDeAtivacao);
        }

        /// <summary>
        /// The two new-code strings are not compared here, and Opcao is forwarded as given, so any
        /// rejection comes back only in the returned result.
        /// </summary>
        public override IntPtr XTrocarCodigoDeAtivacao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int Opcao, [MarshalAs(UnmanagedType.LPStr)] string NovoCodigo, [MarshalAs(UnmanagedType.LPStr)] string ConfNovoCodigo) {
            return TrocarCodigoDeAtivacao(numeroSessao, codigoDeAtivacao, Opcao, NovoCodigo, ConfNovoCodigo);
        }

    }
}
