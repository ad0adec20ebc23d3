using System;

namespace FrameworkMVC.ServiceLog.Modelo
{
    /// <summary>
    /// Registro de uso da aplicação, gravado em segundo plano pelo ProcessadorLog.
    /// </summary>
    public class LogAplicacao
    {
        public virtual int Id { get; set; }

        public virtual int Usuario { get; set; }

        public virtual DateTime DataHora { get; set; }

        protected LogAplicacao()
        {
        }

        public LogAplicacao(int usuario, DateTime dataHora)
        {
            Usuario = usuario;
            DataHora = dataHora;
        }
    }
}
