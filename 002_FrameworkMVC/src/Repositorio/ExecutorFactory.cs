/*
 * Builds the executor objects that run queries and commands, and picks a connection string for
 * each. When the source object's TipoPesquisa is BancoFramework, the connection string comes from
 * NHibernateHelper. For any other value, it comes from the current logged-on database in
 * ConfigurationApplication. Every overload except NewExecutor(bool) makes this same choice; they
 * differ only in the object passed in and the executor type created.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Code;
using System;

namespace FrameworkMVC.Repositorio
{
    public class ExecutorFactory
    {
        /// <summary>
        /// Cria um novo Executor, opcionalmente utilizando transação.
        /// </summary>
        /// <param name="utilizaTransacao"></param>
        /// <returns></returns>
        public Executor NewExecutor(bool utilizaTransacao = false)
        {
            // No connection string is chosen here; the executor receives only the transaction
            // flag, which defaults to false.
            return new Executor(utilizaTransacao);
        }

        /// <summary>
        /// Cria um novo Executor para o Formulário informado.
        /// </summary>
        /// <param name="formularioValues"></param>
        /// <returns></returns>
        public Executor NewExecutor(ref FormularioValues formularioValues)
        {
            // The null check runs before Formulario is read.
            IxviniaWebException.LancarSeNulo(formularioValues, "Formulário não pode ser nulo ao criar um novo executor", formularioValues, "");
            string strConexao = String.Empty;

            // Only BancoFramework uses the framework database; any other search type falls through
            // to the current connection.
            if (formularioValues.Formulario.TipoPesquisa == Classes.Formulario.ETipoPesquisa.BancoFramework)
            {
                strConexao = NHibernateHelper.GetConnectionString();
            }
            else
            {
                // ConexaoBancoAtual is checked before ConnectionString() is called on it; the
                // message tells the user to log on again.
                IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente", null, "");
                strConexao = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            }


            // formularioValues is passed by ref, so the executor's constructor can assign to the
            // caller's variable.
            return new Executor(ref formularioValues, strConexao);
        }

        /// <summary>
        /// Cria um novo Executor para o Campo de pesquisa informado.
        /// </summary>
        /// <param name="campo"></param>
        /// <returns></returns>
        public Executor NewExecutor(CampoFormularioPesquisa campo)
        {
            IxviniaWebException.LancarSeNulo(campo, "Campo Formulário Pesquisa não pode ser nulo ao criar um novo executor", campo, "");
            string strConexao = String.Empty;

            if (campo.TipoPesquisa == Classes.Formulario.ETipoPesquisa.BancoFramework)
            {
                strConexao = NHibernateHelper.GetConnectionString();
            }
            else
            {
                IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente", null, "");
                strConexao = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            }

            // There is no form here, so a null local is passed by ref to reuse the form-based
            // constructor; only the connection string comes from the field.
            FormularioValues formularioValues = null;
            return new Executor(ref formularioValues, strConexao);
        }

        /// <summary>
        /// Cria um novo Executor para a Consulta informada.
        /// </summary>
        /// <param name="consulta"></param>
        /// <returns></returns>
        public ExecutorSqlConsultas NewExecutorConsulta(ConsultaSimples consulta)
        {
            IxviniaWebException.LancarSeNulo(consulta, "Consulta não pode ser nula ao criar um novo executor", consulta, "");
            string strConexao = String.Empty;

            if (consulta.TipoPesquisa == Classes.Formulario.ETipoPesquisa.BancoFramework)
            {
                strConexao = NHibernateHelper.GetConnectionString();
            }
            else
            {
                IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente", null, "");
                strConexao = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            }

            // Unlike the other overloads, this one returns an ExecutorSqlConsultas bound to the
            // query and its chosen connection.
            return new ExecutorSqlConsultas(consulta, strConexao);
        }

        /// <summary>
        /// Cria um novo Executor para o Comando Server informado.
        /// </summary>
        /// <param name="metodoServer"></param>
        /// <returns></returns>
        public ExecutorComandoBase NewExecutorComandoServer(Classes.ComandoServer.ComandoServer metodoServer)
        {
            IxviniaWebException.LancarSeNulo(metodoServer, "MetodoServer não pode ser nulo ao criar um novo executor", metodoServer, "");
            string strConexao = String.Empty;

            if (metodoServer.TipoPesquisa == Classes.Formulario.ETipoPesquisa.BancoFramework)
            {
                strConexao = NHibernateHelper.GetConnectionString();
            }
            else
            {
                IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente", null, "");
                strConexao = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            }

            // Both command overloads create ExecutorComandoBase; they differ only in the command
            // object handed to it.
            return new ExecutorComandoBase(metodoServer, strConexao);
        }

        /// <summary>
        /// Cria um novo Executor para o Comando de Formulário informado.
        /// </summary>
        /// <param name="comandoFormulario"></param>
        /// <returns></returns>
        public ExecutorComandoBase NewExecutorComandoFormulario(Classes.ComandoServer.ComandoFormulario comandoFormulario)
        {
            // No null check comes before this, so a null comandoFormulario throws
            // NullReferenceException when TipoPesquisa is read.
            string strConexao = String.Empty;

            if (comandoFormulario.TipoPesquisa == Classes.Formulario.ETipoPesquisa.BancoFramework)
            {
                strConexao = NHibernateHelper.GetConnectionString();
            }
            else
            {
                IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente", null, "");
                strConexao = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            }

            return new ExecutorComandoBase(comandoFormulario, strConexao);
        }
    }
}
