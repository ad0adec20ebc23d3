using System;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Every member is virtual so NHibernate can build lazy-loading proxies of this class; a
    /// non-virtual public member makes proxy creation fail.
    /// </summary>
    public class Usuario
    {
        /// <summary>Chave primária.</summary>
        public virtual int IdUsuario { get; set; }

        /// <summary>Nome.</summary>
        public virtual string Nome { get; set; }

        /// <summary>Apelido.</summary>
        public virtual string Apelido { get; set; }

        /// <summary>Se usuario no storeprocedure como Logon tem "L_" antes do nome do usuario muda essa flag para true</summary>
        public virtual bool FlagAdministrador { get; set; }

        /// <summary>Campo foi criado para guardar HashCode da variável response.Header.SessionID</summary>
        public virtual int SessaoUsuario { get; set; }

        /// <summary>Senha.</summary>
        public virtual string Senha { get; set; }

        /// <summary>E-mail.</summary>
        public virtual string Email { get; set; }

        /// <summary>Endereço do servidor de e-mail utilizado para enviar e-mail.</summary>
        public virtual string ServidorEmail { get; set; }

        /// <summary>Usuário utilizado para autenticação quando usar o servidor de e-mail de outro domínio.</summary>
        public virtual string AutentUsuario { get; set; }

        /// <summary>Senda para autenticação quando utilizado o servidor de e-mail de outro domínio.</summary>
        public virtual string AutentSenha { get; set; }

        /// <summary>Porta do servidor SMTP.</summary>
        public virtual int PortaEmail { get; set; }

        /// <summary>Flag para ativar criptografia SSL.</summary>
        public virtual bool FlagCriptografiaSSL { get; set; }

        /// <summary>Flag para ativar confirmação de leitura do e-mail enviado.</summary>
        public virtual bool FlagConfirmacaoLeitura { get; set; }

        /// <summary>Flag para ativar receber cópia do e-mail enviado no próprio e-mail.</summary>
        public virtual bool FlagReceberCopiaEmail { get; set; }

        /// <summary>Identificação do grupo de acesso para o usuário.</summary>
        public virtual int GrupoAcesso { get; set; }

        public Usuario()
        {
            // Next's upper bound is exclusive, so the value runs from 0 to 9998. Each call seeds a
            // new Random from the system clock, so objects created within the same clock tick get
            // the same number.
            this.SessaoUsuario = new Random().Next(0, 9999);
        }
    }
}
