/*
 * Holds result types for NF-e operations: EnvioRetDto carries the outcome of sending a batch, and
 * the other classes only hold named integer status codes. The same number means different things
 * across classes; for example, 136 is StatusCanceladoForaPrazo in CancelamentoRetDto but
 * StatusRegistradoNaoVinculado in CartaCorrecaoRetDto, so the class that matches the operation
 * must be used.
 */
using System;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public class EnvioRetDto
    {
        #region Enums

        /// <summary>
        /// Members start at 1, so a new EnvioRetDto's Status is 0, which matches neither member
        /// until it is assigned.
        /// </summary>
        public enum StatusEnvioLote { Enviado = 1, NaoEnviado = 2};

        #endregion
        
        #region Propriedades
        private StatusEnvioLote status;
        public StatusEnvioLote Status
        {
            get { return status; }
            set { status = value; }
        }

        private string mensagem;
        public string Mensagem
        {
            get { return mensagem; }
            set { mensagem = value; }
        }
        
        private string numeroRecibo;
        public string NumeroRecibo
        {
            get { return numeroRecibo; }
            set { numeroRecibo = value; }
        }

        private string xmlNota;
        public string XmlNota
        {
            get { return xmlNota; }
            set { xmlNota = value; }
        }
        #endregion

        /// <summary>
        /// Strings start empty rather than null, so readers can use them before any result is
        /// filled in.
        /// </summary>
        public EnvioRetDto()
        {
            Mensagem = String.Empty;
            NumeroRecibo = String.Empty;
            XmlNota = String.Empty;
        }
    }

    public class CancelamentoRetDto
    {
	    public const int StatusCancelado = 135;
	    public const int StatusCanceladoForaPrazo = 136;
	    public const int StatusCanceladoEventoForaPrazo = 151;
	    public const int CancelamentoHomologadoForaPrazo = 155;
    }

    public class CartaCorrecaoRetDto
    {
	    public const int StatusRegistradoVinculado = 135;
	    public const int StatusRegistradoNaoVinculado = 136;
        public const int StatusLoteEventoProcessado = 128;
    }
    
    public class DistribuicaoRetDto
    {
	    public const int StatusNenhumDocumentoLocalizado = 137;
	    public const int StatusDocumentoLocalizado = 138;
    }

    /// <summary>
    /// Same codes and names as CartaCorrecaoRetDto.
    /// </summary>
    public class ManifestacaoRetDto
    {
	    public const int StatusRegistradoVinculado = 135;
	    public const int StatusRegistradoNaoVinculado = 136;
	    public const int StatusLoteEventoProcessado = 128;
    }

    public class DownloadNFeRetDto
    {
        public const int StatusDocumentoLocalizado = 138;
        public const int StatusDownloadProcessado = 139;
        public const int StatusDownloadDisponibilizado = 140;
    }
}
