/*
 * Logs a user action on a form only when the GravarLogUsuario system parameter is on. It builds a
 * LogUsuario for the current user, flattens the form's field values into one string and saves it
 * through RepoLogUsuario in its own NHibernate session.
 */
using System.Linq;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.ServiceLog.Factory;
using FrameworkMVC.ServiceLog.Modelo;
using FrameworkMVC.ServiceLog.Repositorio;

namespace FrameworkMVC.ServiceLog
{
    /// <summary>
    /// Grava o log das ações do usuário nos formulários quando GravarLogUsuario está ligado.
    /// </summary>
    public class ProcessadorLogUsuario
    {
        public void ProcessarLog(FormularioValues formularioValues, LogUsuario.ETipoLog tipoLog)
        {
            if (!MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                return;

            var log = FactoryLog.NovoLogUsuario(ConfigurationApplication.UsuarioAtual.IdUsuario, tipoLog);
            log.IdFormulario = formularioValues.Formulario.Id;
            // Turns the field pairs into one string: fields Nome "A" and Qtd 2 give
            // "Nome=A#Qtd=2". Nothing escapes a '#' or '=' inside a value.
            log.Valores = string.Join("#", formularioValues.ValoresCampos.Select(x => x.Key + "=" + x.Value));

            // The session is opened for this single save and disposed right after it.
            using (var session = NHibernateHelper.GetSessionFactory().OpenSession())
            {
                new RepoLogUsuario(session).Salvar(log);
            }
        }
    }
}
