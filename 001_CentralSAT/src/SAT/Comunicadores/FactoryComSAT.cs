/*
 * Wraps each device command as a method that returns a bool. Each method calls the matching X*
 * method inherited from DllPadraoSAT with the session number and, for most commands, the
 * configured activation code. It turns the returned pointer into text with getMensagemPTR and
 * passes that text to retornoSAT.decodificaRetorno. A call returns true only when decoding reports
 * success; any exception is logged and becomes false. getInstancia picks a concrete subclass from
 * a numeric system id, and the constructor reads the activation code and application name from
 * configuration.
 */
using System;
using System.Text;
using CentralSAT.Suporte;
using CentralSAT.SAT.Comunicadores.PadraoSAT;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace CentralSAT.SAT.Comunicadores
{
    public abstract class FactoryComSAT : DllPadraoSAT
    {
        /// <summary>
        /// Created once per instance and handed every reply, so all commands on the same instance
        /// work on this one object; callers that need more than the bool read it after a call.
        /// </summary>
        public RetornoSAT retornoSAT;
        protected LogFile log;

        /// <summary>
        /// The constructor replaces this initial value with the configured activation code, which
        /// is sent with every command except getConsultarSAT.
        /// </summary>
        private string NumeroAtivacao = "12345678";
        /// <summary>
        /// Also replaced from configuration; only getAssociarAssinatura uses it.
        /// </summary>
        private string nomeAplicativo = "APLICATIVO TESTE SAT";

        /// <summary>
        /// Configuration is read here once, so a later configuration change reaches only instances
        /// created afterwards.
        /// </summary>
        protected FactoryComSAT(LogFile log)
        {
            NumeroAtivacao = Convert.ToString(Parametros.ConfiguracaoSAT.NumeroAtivacao);
            nomeAplicativo = Parametros.ConfiguracaoSAT.NomeAplicativo;
            retornoSAT = new RetornoSAT();
            this.log = log;
        }

        /// <summary>
        /// The ids getInstancia accepts; any other value gets no instance.
        /// </summary>
        public enum CodSistema
        {
            SISTEMA_TANCA = 1,
            SISTEMA_GERTEC = 2
        }
        /// <summary>
        /// For id 1 or 2, logs which subclass was chosen and returns a new instance of it. Any
        /// other id is logged and yields null, so callers must check the result: getInstancia(3,
        /// log) writes the message with 3 and returns null.
        /// </summary>
        public static FactoryComSAT getInstancia(int idSistema, LogFile log)
        {
            switch (idSistema)
            {
                case (int)CodSistema.SISTEMA_TANCA: log.write("UTILIZANDO SISTEMA [TANCA]"); return new ComunicadorTancaSAT(log);
                case (int)CodSistema.SISTEMA_GERTEC: log.write("UTILIZANDO SISTEMA [GERTEC]"); return new ComunicadorGertecSAT(log);
                default: log.write("SISTEMA NAO REGISTRADO: " + idSistema); return null;
            }
        }
        /// <summary>
        /// Joins the two CNPJs with no separator ("11" and "22" become "1122") and sends them in
        /// the third argument, with the configured application name in the fourth. The outcome goes
        /// through a local but matches the other commands: true only if decoding succeeds.
        /// </summary>
        public virtual bool getAssociarAssinatura(int NumSessao, string CnpjSH, string CnpjCli)
        {
            bool resp = false;
            try
            {
                string vtEntrada = CnpjSH+CnpjCli;
                IntPtr data = XAssociarAssinatura(NumSessao, NumeroAtivacao, vtEntrada, nomeAplicativo);
                if(retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    resp = true;
                }
            }
            catch(Exception ex)
            {
                log.write("Falha [AssociarAssinatura]", ex);
            }
            return resp;
        }

        public virtual bool getStatusOperacional(int NumSessao)
        {
            try
            {
                IntPtr data = XConsultarStatusOperacional(NumSessao, NumeroAtivacao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getStatusOperacional]", ex);
            }
            return false;
        }

        public virtual bool getTesteFimAFim(int NumSessao, string XMLEnvio)
        {
            try
            {
                IntPtr data = XTesteFimAFim(NumSessao, NumeroAtivacao, XMLEnvio);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getTesteFimAFim]", ex);
            }
            return false;
        }

        /// <summary>
        /// The only command sent without the activation code, just the session number.
        /// </summary>
        public virtual bool getConsultarSAT(int NumSessao)
        {
            try
            {
                IntPtr data = XConsultarSAT(NumSessao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getConsultarSAT]", ex);
            }
            return false;
        }

        /// <summary>
        /// Passes the sale XML through as given. A false result can come from an exception or from
        /// a reply that decodificaRetorno rejected, and only the log tells them apart.
        /// </summary>
        public virtual bool getEnviarDadosVenda(int NumSessao, string XmlCupom)
        {
            try
            {
                IntPtr data = XEnviarDadosVenda(NumSessao, NumeroAtivacao, XmlCupom);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getEnviarDadosVenda]", ex);
            }
            return false;
        }

        /// <summary>
        /// chave goes as the third argument, between the activation code and the cancellation XML.
        /// </summary>
        public virtual bool getCancelarUltimaVenda(int NumSessao, string chave, string XmlCancelamento)
        {
            try
            {
                IntPtr data = XCancelarUltimaVenda(NumSessao, NumeroAtivacao, chave, XmlCancelamento);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getCancelarUltimaVenda]", ex);
            }
            return false;
        }

        
        /// <summary>
        /// An UltimaSessao of 0 means no earlier session: the method logs and returns false without
        /// calling the device. Any nonzero value, negatives included, is forwarded.
        /// </summary>
        public virtual bool getConsultarNumeroSessao(int NumSessao, int UltimaSessao)
        {
            if (UltimaSessao == 0)
            {
                log.write("Ainda não existe ultima sessao. Envie uma venda primeiro");
                return false;
            }

            try
            {
                IntPtr data = XConsultarNumeroSessao(NumSessao, NumeroAtivacao, UltimaSessao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getConsultarNumeroSessao]", ex);
            }
            return false;
        }

        public virtual bool getExtrairLogs(int NumSessao)
        {
            try
            {
                IntPtr data = XExtrairLogs(NumSessao, NumeroAtivacao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getExtrairLogs]", ex);
            }
            return false;
        }

        public virtual bool getConfiguracaoRede(int NumSessao, string XmlConfiguração)
        {
            try
            {
                IntPtr data = XConfiguraRede(NumSessao, NumeroAtivacao, XmlConfiguração);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getConfiguracaoRede]", ex);
            }
            return false;
        }

        /// <summary>
        /// SubComando and cUF are forwarded as given, with no range check here.
        /// </summary>
        public virtual bool getAtivaSAT(int numeroSessao, int SubComando, string CNPJ, int cUF)
        {
            try
            {
                IntPtr data = XAtivaSAT(numeroSessao, SubComando, NumeroAtivacao, CNPJ, cUF);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getAtivaSAT]", ex);
            }
            return false;
        }

        public virtual bool getBloquearSAT(int numeroSessao)
        {
            try
            {
                IntPtr data = XBloquearSAT(numeroSessao, NumeroAtivacao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getBloquearSAT]", ex);
            }
            return false;
        }

        public virtual bool getDesbloquearSAT(int numeroSessao)
        {
            try
            {
                IntPtr data = XDesbloquearSAT(numeroSessao, NumeroAtivacao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getDesbloquearSAT]", ex);
            }
            return false;
        }

        public virtual bool getAtualizarSoftwareSAT(int numeroSessao)
        {
            try
            {
                IntPtr data = XAtualizarSoftwareSAT(numeroSessao, NumeroAtivacao);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getAtualizarSoftwareSAT]", ex);
            }
            return false;
        }

        /// <summary>
        /// Opcao and both new-code strings are forwarded untouched, with no comparison between them
        /// here. NumeroAtivacao keeps its configured value after the call, whatever the result.
        /// </summary>
        public virtual bool getTrocarCodigoDeAtivacao(int numeroSessao, int Opcao, string NovoCodigo, string ConfNovoCodigo)
        {
            try
            {
                IntPtr data = XTrocarCodigoDeAtivacao(numeroSessao, NumeroAtivacao, Opcao, NovoCodigo, ConfNovoCodigo);
                if (retornoSAT.decodificaRetorno(getMensagemPTR(data), log))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.write("Falha [getTrocarCodigoDeAtivacao]", ex);
            }
            return false;
        }

        /// <summary>
        /// PtrToStringAnsi reads up to the first zero byte and supplies the length. That many bytes
        /// plus 10 are copied so the terminating zero falls inside the buffer, then the bytes are
        /// decoded as UTF-8 and cut at the first zero. If any step throws, the error is logged and
        /// the ANSI text is returned instead.
        /// </summary>
        private string getMensagemPTR(IntPtr ptr)
        {
            // A zero pointer, which the base class methods return, gives null here; resp.Length
            // then throws inside the try, and the catch logs it and returns null.
            string resp = Marshal.PtrToStringAnsi(ptr);
            try
            {

                int size = (resp.Length + 10);
                byte[] bt = new byte[size];
                Marshal.Copy(ptr, bt, 0, size);
                // If the decoded text holds no zero, IndexOf gives -1, Substring throws, and the
                // catch falls back to the ANSI text.
                string TxResp = System.Text.Encoding.UTF8.GetString(bt);
                // Cuts at the first zero: "ABC\0" followed by padding gives "ABC".
                TxResp = TxResp.Substring(0, TxResp.IndexOf('\0'));
                return TxResp;
            }
            catch (Exception ex)
            {
                log.write("[FactoryComSAT - getMensagemPTR]: [" + ex.Message + "] "+ex.StackTrace);
            }
            return resp;
        }

    }
}
