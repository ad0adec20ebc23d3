using System;

namespace FrameworkMVC.ServiceLog.Modelo
{
    /// <summary>
    /// Registro de uma inclusão, alteração ou exclusão feita pelo usuário em um formulário.
    /// </summary>
    public class LogUsuario
    {
        public enum ETipoLog
        {
            Inclusao = 0,
            Alteracao = 1,
            Exclusao = 2
        }

        public virtual int Id { get; set; }

        public virtual int Usuario { get; set; }

        public virtual ETipoLog TipoLog { get; set; }

        public virtual DateTime DataHora { get; set; }

        public virtual string IdFormulario { get; set; }

        /// <summary>
        /// Valores do registro no formato Campo=Valor#Campo=Valor.
        /// </summary>
        public virtual string Valores { get; set; }

        protected LogUsuario()
        {
        }

        public LogUsuario(int usuario, ETipoLog tipoLog)
        {
            Usuario = usuario;
            TipoLog = tipoLog;
            DataHora = DateTime.Now;
        }
    }
}
