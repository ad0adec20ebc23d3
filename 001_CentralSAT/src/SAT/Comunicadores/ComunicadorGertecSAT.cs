/*
 * Binds the functions of a native SAT library, loaded from a relative path, and exposes each one
 * through an override of FactoryComSAT so callers can drive this device through the base type.
 * Each extern uses the Cdecl convention and exact entry-point names. Each override passes its
 * arguments straight through and returns the native IntPtr unchanged. No state is kept here beyond
 * the log given to the base constructor, and only the activation wrapper writes to it. The library
 * is loaded on the first call to any of these functions, so a missing file or entry point surfaces
 * then as DllNotFoundException or EntryPointNotFoundException, not at construction.
 */
namespace CentralSAT.SAT.Comunicadores {
    using System;
    using System.Runtime.InteropServices;
    using CentralSAT.Suporte;
   /// <summary>
   /// All 14 extern declarations are static, so every instance calls into the same loaded copy of
   /// the library.
   /// </summary>
   public class ComunicadorGertecSAT: FactoryComSAT {
       
       /// <summary>
       /// The path is relative, so the library is found only when the process runs where that path
       /// leads to it. ExactSpelling makes the runtime look up the name exactly as written, with no
       /// A or W suffix variant. Cdecl must match how the library exports the function, or the
       /// stack is left unbalanced after each call.
       /// </summary>
       [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr ConsultarSAT(int sessao);
         [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr TesteFimAFim(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
         [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr ConsultarStatusOperacional(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr AssociarAssinatura(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJvalue, [MarshalAs(UnmanagedType.LPStr)] string assinaturaCNPJs);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr EnviarDadosVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr CancelarUltimaVenda(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string chave, [MarshalAs(UnmanagedType.LPStr)] string dadosCancelamento);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ConsultarNumeroSessao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int numeroSessaoAConsultar);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ExtrairLogs(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ConfigurarInterfaceDeRede(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosVenda);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr AtivarSAT(int numeroSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr BloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr DesbloquearSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr AtualizarSoftwareSAT(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao);
        [DllImport("..\\Sistema\\Gertec\\DllSAT\\GERSAT.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr TrocarCodigoDeAtivacao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int Opcao, [MarshalAs(UnmanagedType.LPStr)] string NovoCodigo, [MarshalAs(UnmanagedType.LPStr)] string ConfNovoCodigo);
        
        /// <summary>
        /// Only hands the log to the base class and loads nothing, so construction succeeds even if
        /// the library file is absent.
        /// </summary>
        public ComunicadorGertecSAT(LogFile log)
            : base(log) {
        }

        /// <summary>
        /// Every override has this shape: forward the arguments unchanged and return the IntPtr the
        /// library gave back. This class neither reads nor frees that pointer, so turning it into
        /// text and handling errors are left to the caller.
        /// </summary>
        public override IntPtr XConsultarSAT(int sessao) {
            return ConsultarSAT(sessao);
        }

        /// <summary>
        /// MarshalAs on a managed override has no effect at runtime; the ANSI conversion happens at
        /// the extern it calls.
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

        public override IntPtr XEnviarDadosVenda(int numeroSessao,[MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao,[MarshalAs(UnmanagedType.LPStr)] string dadosVenda) {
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
        /// The public name differs from the native one; dadosConf goes by position into the
        /// extern's third argument.
        /// </summary>
        public override IntPtr XConfiguraRede(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string dadosConf) {
            return ConfigurarInterfaceDeRede(numeroSessao, codigoDeAtivacao, dadosConf);
        }

        /// <summary>
        /// The marker line is written before the native call, so it appears in the log even if the
        /// call throws or never returns. This is the only override in the class that writes to the
        /// log.
        /// </summary>
        public override IntPtr XAtivaSAT(int numeroSessao, int SubComando, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, [MarshalAs(UnmanagedType.LPStr)] string CNPJ, int cUF) {
            log.write("ATIVA SAT GERTEC============================================");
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
        /// No check is made here that the two new-code strings are equal, and Opcao goes to the
        /// library untouched.
        /// </summary>
        public override IntPtr XTrocarCodigoDeAtivacao(int numeroSessao, [MarshalAs(UnmanagedType.LPStr)] string codigoDeAtivacao, int Opcao, [MarshalAs(UnmanagedType.LPStr)] string NovoCodigo, [MarshalAs(UnmanagedType.LPStr)] string ConfNovoCodigo) {
            return TrocarCodigoDeAtivacao(numeroSessao, codigoDeAtivacao, Opcao, NovoCodigo, ConfNovoCodigo);
        }

    }
}
