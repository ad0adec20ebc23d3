/*
 * Drives the system update screen: login, choosing the target database and progress polling. State
 * is shared between requests through ConfigurationApplication (the Autenticado flag and the
 * current connection) and ConfiguracaoVersaoSistema (the target connection string and the
 * AtualizarBancoCliente flag). LoginAtualizacaoSistema clears the flags, and
 * ValidaLoginAtualizacao sets Autenticado only for an administrator. The remaining actions check
 * that flag before acting. GetStatusAtualizacao reports the update service's progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Code;
using FrameworkMVC.Services;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// The session is required because authentication is kept in it. Output caching is disabled so
    /// every progress poll gets a fresh value.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.Required)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    public class AtualizacaoController : AsyncBaseController
    {      
        public ActionResult Atualizacao()
        {
            bool loginConfigurado = ConfigurationApplication.Autenticado;
            if (!loginConfigurado)
            {
                return RedirectToAction("LoginAtualizacaoSistema");
            }

            return View("Atualizacao");
        }

        public ActionResult LoginAtualizacaoSistema(string conexao)
        {
            // Opening the login page always drops authentication and the client-database flag, so
            // a new login is needed. The conexao argument is only passed on to the view.
            ConfigurationApplication.Autenticado = false;
            ConfiguracaoVersaoSistema.AtualizarBancoCliente = false;
            this.ViewBag.Conexao = conexao;

            return View("LoginAtualizacao");
        }        
        
        public ActionResult ValidaLoginAtualizacao(FormCollection formCollection)
        {
            string grupoComando = formCollection["GrupoComando"];
            string nomeComando = formCollection["NomeComando"];            

            string msgError;
            // The login schema is checked first, and a failure raises a session exception carrying
            // the repository's message.
            bool isSchemaEmUso = new RepoAcesso().ValidarSchemaBancoLogin(out msgError);
            if (!isSchemaEmUso)
            {
                throw new IxviniaWebSessionException(msgError);
            }            

            RepoFactory factory = new RepoFactory();

            //Salva a conexão do cliente
            string connectionString = ConfiguracaoVersaoSistema.Conexao ?? NHibernateHelper.GetConnectionStringHibernate();

            // The connection string stored by AtualizacaoCliente takes precedence over the default
            // NHibernate one. NHibernate is configured with it before the command lookup.
            NHibernateHelper.Configure(connectionString);

            //Obtém o comando de acesso ao sistema
            ComandoServer comandoServer = factory.NewRepoMetodosServer().GetComando(grupoComando, nomeComando);
            // Throws when no command matches the posted GrupoComando and NomeComando.
            IxviniaWebException.LancarSeNulo(comandoServer, string.Format("Falha no login: Não foi possível encontrar o comandoServer: '{0}', '{1}'", grupoComando, nomeComando), null, "ConfiguracaoController.RealizarLogin");

            //Monta o executor do comando 
            ExecutorComandoBase executor = new ExecutorComandoBase(comandoServer, connectionString);

            // Every posted field, including GrupoComando and NomeComando, becomes a name=value
            // parameter with "login_" removed. For example, login_senha=x becomes senha=x.
            List<string> parametros = new List<string>();
            foreach (var nomePropriedade in formCollection.AllKeys)
            {
                parametros.Add(string.Format("{0}={1}", nomePropriedade.Replace("login_", ""), formCollection[nomePropriedade]));
            }

            //Executa comando do login
            System.Data.DataTable resultado = executor.ExecuteSelect(parametros.ToArray());

            // Only the first row is read, and a DBNull FlagAdministrador counts as false. Success
            // returns the URL of the Atualizacao action as JSON. A non-administrator or an empty
            // result raises an exception.
            if (resultado != null && resultado.Rows.Count > 0)
            {
                //Valida se o usuário é administrador
                bool flagAdm = resultado.Rows[0]["FlagAdministrador"] != DBNull.Value ? Convert.ToBoolean(resultado.Rows[0]["FlagAdministrador"]) : false;
                if (flagAdm)
                {
                    ConfigurationApplication.Autenticado = true;

                    string action = Url.Action("Atualizacao", "Atualizacao");
                    return Json(action, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    throw new ApplicationException("Usuário não está autorizado a realizar atualização");
                }
            }
            else
            {
                //Usuáro ou senha incorretos
                throw new ApplicationException("Usuário ou senha inválidos");
            }
            
        }        

        public ActionResult GetStatusAtualizacao()
        {
            // Integer percentage of scripts executed. For example, 7 of 20 gives 700/20 = 35. When
            // there are no scripts the divisor becomes 1, so the result is the executed count
            // times 100.
            int status = ((ServiceAtualizacao.QuantidadeExecutado * 100) / ((ServiceAtualizacao.QuantidadeScripts == 0 ? 1 : ServiceAtualizacao.QuantidadeScripts)));            
            return Json(status, JsonRequestBehavior.AllowGet);
        }

        //Redireciona Para atualizar Sistema Cliente
        public ActionResult AtualizacaoCliente(int idConexao)
        {
            if (!ConfigurationApplication.Autenticado)
                return RedirectToAction("LoginAtualizacaoSistema");

            RepoFactory repoFactory = new RepoFactory();
            ConexaoBanco conexaoBanco = repoFactory.NewRepoConexao().ObterPorId(idConexao);
            // Throws if no connection has this id. Otherwise its connection string becomes the
            // update target, and AtualizarBancoCliente tells the update service to work on the
            // client database.
            IxviniaWebException.LancarSeNulo(conexaoBanco, "Falha na atualização: Não foi possível obter a conexão Id:" + idConexao, null, "AtualizacaoController.AtualizacaoCliente");
            ConfiguracaoVersaoSistema.Conexao = conexaoBanco.ConnectionString();
            ConfigurationApplication.Autenticado = true;
            ConfiguracaoVersaoSistema.AtualizarBancoCliente = true;  //Define para atualizar banco cliente

            return RedirectToAction("Atualizacao");
        }

        //Define conexão para atualizar banco de dados e atualiza o banco, cliente realizado por ajax
        public ActionResult SetarConexaoParaAtualizacao(int idConexao)
        {
            if (!ConfigurationApplication.Autenticado)
            {
                // Unauthenticated callers get false instead of a redirect, since this action is
                // called by ajax.
                return Json(false, JsonRequestBehavior.AllowGet);
            }

            RepoFactory repoFactory = new RepoFactory();
            ConexaoBanco conexaoBanco = repoFactory.NewRepoConexao().ObterPorId(idConexao);                        
            ConfigurationApplication.ConexaoBancoAtual = conexaoBanco;
            // Sets the current connection and issues a persistent forms authentication cookie for
            // the fixed user name "Usuario".
            System.Web.Security.FormsAuthentication.SetAuthCookie("Usuario", true);

            return Json(true, JsonRequestBehavior.AllowGet);
        }
    }
}
