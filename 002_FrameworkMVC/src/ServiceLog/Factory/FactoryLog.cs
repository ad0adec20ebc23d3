/*
 * Static helpers that build LogAplicacao and LogUsuario entries by passing their arguments
 * straight to the constructors.
 */
using System;
using FrameworkMVC.ServiceLog.Modelo;

namespace FrameworkMVC.ServiceLog.Factory
{
    public class FactoryLog
    {
        public static LogAplicacao NovoLogAplicacao(int usuario, DateTime dataHora)
        {
            return new LogAplicacao(usuario, dataHora);
        }

        public static LogUsuario NovoLogUsuario(int usuario, LogUsuario.ETipoLog tipoLog)
        {
            return new LogUsuario(usuario, tipoLog);
        }
    }
}
