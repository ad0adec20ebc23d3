/*
 * Declares the device commands as virtual methods that each return a native pointer to the reply
 * text. Each method here returns new IntPtr(), which equals IntPtr.Zero, so a subclass that does
 * not override a command hands a zero pointer to FactoryComSAT.getMensagemPTR. The
 * MarshalAs(LPStr) attributes describe the strings as ANSI null-terminated character pointers,
 * which take effect only where such a signature is used for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace CentralSAT.SAT.Comunicadores.PadraoSAT
{
    public abstract class DllPadraoSAT
    {

        /// <summary>
        /// Takes only the session number, with no activation code.
        /// </summary>
        public virtual IntPtr XConsultarSAT(
            int sessao)
        {
            return new IntPtr();
        }

        public virtual IntPtr XTesteFimAFim(int numeroSessao,
                [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
                [MarshalAs(UnmanagedType.LPStr)]String dadosVenda)
        {
            return new IntPtr();
        }

        public virtual IntPtr XConsultarStatusOperacional(
            int numeroSessao,
                [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao)
        {
            return new IntPtr();
        }

        /// <summary>
        /// FactoryComSAT fills CNPJvalue with the two joined CNPJs and assinaturaCNPJs with the
        /// configured application name.
        /// </summary>
        public virtual IntPtr XAssociarAssinatura(
                int numeroSessao,
                [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
                [MarshalAs(UnmanagedType.LPStr)]String CNPJvalue,
                [MarshalAs(UnmanagedType.LPStr)]String assinaturaCNPJs)
        {
            return new IntPtr();
        }

        public virtual IntPtr XEnviarDadosVenda(
            int numeroSessao,
                [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
                [MarshalAs(UnmanagedType.LPStr)]String dadosVenda)
        {
            return new IntPtr();
        }

        public virtual IntPtr XCancelarUltimaVenda(int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
            [MarshalAs(UnmanagedType.LPStr)]String chave,
            [MarshalAs(UnmanagedType.LPStr)]String dadosCancelamento)
        {
            return new IntPtr();
        }

        /// <summary>
        /// numeroSessaoAConsultar receives UltimaSessao from FactoryComSAT, which never sends 0
        /// here.
        /// </summary>
        public virtual IntPtr XConsultarNumeroSessao(int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
                int numeroSessaoAConsultar)
        {
            return new IntPtr();
        }

        public virtual IntPtr XExtrairLogs(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao)
        {
            return new IntPtr();
        }

        public virtual IntPtr XConfiguraRede(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
            [MarshalAs(UnmanagedType.LPStr)]String dadosConf)
        {
            return new IntPtr();
        }

        /// <summary>
        /// SubComando comes before the activation code and cUF after the CNPJ; FactoryComSAT passes
        /// them in this order.
        /// </summary>
        public virtual IntPtr XAtivaSAT(
            int numeroSessao,  
            int SubComando,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
            [MarshalAs(UnmanagedType.LPStr)]String CNPJ,
            int cUF)
        {
            return new IntPtr();
        }

        public virtual IntPtr XBloquearSAT(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao)
        {
            return new IntPtr();
        }

        public virtual IntPtr XDesbloquearSAT(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao)
        {
            return new IntPtr();
        }

        public virtual IntPtr XAtualizarSoftwareSAT(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao)
        {
            return new IntPtr();
        }


        /// <summary>
        /// Opcao sits between the current activation code and the two new-code strings, which
        /// FactoryComSAT forwards unchanged.
        /// </summary>
        public virtual IntPtr XTrocarCodigoDeAtivacao(
            int numeroSessao,
            [MarshalAs(UnmanagedType.LPStr)]String codigoDeAtivacao,
            int Opcao,
            [MarshalAs(UnmanagedType.LPStr)]String NovoCodigo,
            [MarshalAs(UnmanagedType.LPStr)]String ConfNovoCodigo)
        {
            return new IntPtr();
        }
    }
}
