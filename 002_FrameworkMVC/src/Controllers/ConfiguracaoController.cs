/*
 * Handles login, connection selection, session state, caching, saved object state and Excel export
 * for the MVC front end. The framework login runs SelecionarConexao or RealizarLoginFramework
 * first. They pick a connection string from Configs/ConfigConexao.xml, check the system version,
 * configure NHibernate and redirect to RenderLogin. SubmitDadosLogin then checks schema, version
 * and credentials and calls RealizarLogin, which stores the current connection, user and company
 * in ConfigurationApplication and issues the forms-authentication cookie. Most other actions read
 * or change that stored state, ServiceCache or a repository, and reply with JSON that allows GET
 * so client script can call them directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using DevExpress.Web.Mvc;
using DevExpress.Web.ASPxPivotGrid;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using FrameworkMVC.Configs;
using FrameworkMVC.Code;
using FrameworkMVC.Classes;
using FrameworkMVC.Models;
using FrameworkMVC.Classes.ComandoServer;
using AppFrameworkMVC;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Apart from GetEstadoObjetosFormulario and the void setters, actions answer with JSON, and
    /// several are marked AllowAnonymous because they run before a user exists.
    /// </summary>
    public class ConfiguracaoController : BaseController
    {
        [AllowAnonymous]
        public ActionResult RenderLogin()
        {
            // Clears any existing authentication cookie and refreshes the menu before sending the
            // browser to the form login, so the login page is reached unauthenticated.
            FormsAuthentication.SignOut();
            Configuracao.AtualizarMenu();
            return RedirectToAction("RenderLogin", "Formularios");
        }

        /// <summary>
        /// Checks run in a fixed order: database schema, system version, connection, credentials,
        /// then the dynamic password for prefixed accounts; any failure throws and nothing is
        /// stored.
        /// </summary>
        [AllowAnonymous]
        public JsonResult SubmitDadosLogin(FormCollection formCollection)
        {
            string errorMessageSchema = "";

            bool schemaOk = new RepoAcesso().ValidarSchemaBancoLogin(out errorMessageSchema);

            if (!schemaOk)
            {
                throw new IxviniaWebSessionException(errorMessageSchema);
            }

            // A failed version check with no message is reported as an expired session asking for
            // a page reload; otherwise the version message itself is thrown.
            if (!ConfiguracaoVersaoSistema.VersaoValida)
            {
                if (string.IsNullOrEmpty(ConfiguracaoVersaoSistema.Mensagem))
                    throw new IxviniaWebSessionException("Sessão expirada. O servidor necessita que a página seja atualizada. Por favor informe novamente os dados de login.");
                else
                    throw new IxviniaWebException(ConfiguracaoVersaoSistema.Mensagem);
            }

            // The connection id stays 0 unless multiple connections are enabled, in which case it
            // comes from login_IdConexao; a missing field converts to 0 and non-numeric text
            // throws FormatException.
            int idConexao = 0;

            if(MvcApplication.Configuracao.ParametrosSistema.MultiplasConexoes)
                idConexao = Convert.ToInt32(formCollection["login_IdConexao"]);

            RepoFactory repo = new RepoFactory();

            ConexaoBanco conexao = repo.NewRepoConexao().ObterPorId(idConexao);

            IxviniaWebException.LancarSeNulo(conexao, "Falha no login: Não foi possível obter a conexão Id:" + idConexao, null, "ConfiguracaoController.SubmitDadosLogin");

            string apelido = Convert.ToString(formCollection["login_Apelido"]);
            string senha = Convert.ToString(formCollection["login_Senha"]);

            // Convert.ToString on a string returns it unchanged, so an absent form field arrives
            // here as null.
            if (apelido == null || senha == null)
                throw new IxviniaWebException("Apelido e Senha não conferem !");

            // The bare reserved name is refused; that account may only log in as
            // name-collaborator, handled below.
            if (apelido.ToUpper() == "IXVINIA")
                throw new IxviniaWebException("Para utilizar o usuário IXVINIA, é necessário informar o usuário no padrão: ixvinia-nomedocolaborador");

            string usuarioIxvinia = "";
            string senhaDinamica = "";

            // Example: "ixvinia-abc" gives indexOf 7, the prefix matches case-insensitively,
            // usuarioIxvinia becomes "ABC" and that collaborator's dynamic password is fetched. A
            // dash at position 0 is ignored, and any other prefix resets usuarioIxvinia to empty.
            int indexOf = apelido.IndexOf("-");

            if (indexOf > 0)
            {
                usuarioIxvinia = apelido.Substring(0, indexOf);

                if (usuarioIxvinia.ToUpper() == "IXVINIA")
                {
                    int startIndex = indexOf + 1;
                    usuarioIxvinia = apelido.Substring(startIndex, apelido.Length - startIndex).ToUpper();

                    senhaDinamica = new RepoAcesso().GetSenhaDinamicaUsuario(usuarioIxvinia);
                }
                else
                    usuarioIxvinia = "";
            }

            // The full apelido is validated together with the collaborator name, which is empty
            // for ordinary users.
            DataTable ds = new RepoAcesso().ValidarLogin(apelido, senha, usuarioIxvinia);

            if(ds.Rows.Count == 0)
                throw new IxviniaWebException("Apelido e Senha não conferem !");

            // For prefixed accounts the typed password must also equal the dynamic password
            // exactly, using a case-sensitive comparison.
            if(usuarioIxvinia != "" && senhaDinamica != senha)
                throw new IxviniaWebException("A senha do usuário IXVINIA está incorreta! Verifique se a senha digitada é a mesma fornecida pelo site de chamados.");

            // Only the first returned row supplies the user and company; RealizarLogin's returned
            // JSON is discarded and only its side effects on session state and cookie matter here.
            RealizarLogin(Convert.ToInt32(ds.Rows[0]["IdUsuario"]), Convert.ToInt32(ds.Rows[0]["IdEmpresa"]), idConexao);

            return Json(ConvertToJson(ds), JsonRequestBehavior.AllowGet);
        }

        public JsonResult SubmitAlteracaoSenha(FormCollection formCollection)
        {
            string senhaAnterior = formCollection["senha_anterior"];
            string novaSenha = formCollection["nova_senha"];
            string confirmacaoSenha = formCollection["confirmacao_senha"];

            return null;
        }

        /// <summary>
        /// Also reachable as its own anonymous action, so it sets the session for whatever ids it
        /// receives without checking credentials.
        /// </summary>
        [AllowAnonymous]
        public ActionResult RealizarLogin(int idUsuario, int idEmpresa, int idConexao)
        {
            RepoFactory repo = new RepoFactory();

            ConexaoBanco conexao = repo.NewRepoConexao().ObterPorId(idConexao);
            // Both connection lookups use the same idConexao; the guarded one only stops the login
            // when no connection exists.
            IxviniaWebException.LancarSeNulo(conexao, "Falha no login: Não foi possível obter a conexão Id:" + idConexao, null, "ConfiguracaoController.RealizarLogin");

            Usuario usuario = repo.NewRepoGenerico().GetUsuario(idUsuario);
            Empresa empresa = repo.NewRepoGenerico().GetEmpresa(idEmpresa);
            ConexaoBanco con = repo.NewRepoConexao().ObterPorId(idConexao);
            
            ConfigurationApplication.ConexaoBancoAtual = con;
            ConfigurationApplication.UsuarioAtual = usuario;
            ConfigurationApplication.EmpresaAtual = empresa;

            // Menus are cached, so clearing them makes the next menu request rebuild for the newly
            // logged user.
            ServiceCache.LimparCacheMenus();           

            // The cookie is persistent and carries usuario.Nome; a user id that loads no user
            // fails here with a NullReferenceException.
            FormsAuthentication.SetAuthCookie(usuario.Nome, true);

            return Json(true, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// External login always uses connection id 1 and validates credentials through a
        /// configured server command instead of ValidarLogin.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public JsonResult LoginExterno(string usuario, string senha, string conexao, int idEmpresa, string grupoComando, string nomeComando)
        {
            int idConexao = 1;

            RepoFactory repo = new RepoFactory();
            ConexaoBanco conexaoAtual = repo.NewRepoConexao().ObterPorId(idConexao);
            IxviniaWebException.LancarSeNulo(conexaoAtual, "Falha no login: Não foi possível obter a conexão Id:" + idConexao, null, "ConfiguracaoController.SubmitDadosLogin");

            ComandoServer comando = repo.NewRepoMetodosServer().GetComando(grupoComando, nomeComando);
            IxviniaWebException.LancarSeNulo(comando, string.Format("Falha no login: Não foi possível encontrar o comandoServer: '{0}', '{1}'", grupoComando, nomeComando), null, "ConfiguracaoController.SubmitDadosLogin");
            // Commands typed BancoFramework run against NHibernate's connection string, all others
            // against the selected connection's own string.
            string connectionString =  comando.TipoPesquisa == Formulario.ETipoPesquisa.BancoFramework ? NHibernateHelper.GetConnectionString() : conexaoAtual.ConnectionString();
            ExecutorComandoBase executor = new ExecutorComandoBase(comando, connectionString);

            // Parameters are passed as "Name=value" strings, e.g. "IdConexao=1" and "IdEmpresa=3"
            // for idEmpresa 3.
            List<string> parametros = new List<string>();
            parametros.Add(string.Format("{0}={1}", "Apelido", usuario));
            parametros.Add(string.Format("{0}={1}", "IdConexao", idConexao));
            parametros.Add(string.Format("{0}={1}", "IdEmpresa", idEmpresa));
            parametros.Add(string.Format("{0}={1}", "Senha", senha));
            DataTable dt = executor.ExecuteSelect(parametros.ToArray());

            if (dt == null || dt.Rows.Count == 0)
                throw new IxviniaWebException("Apelido e Senha não conferem !");

            // Only the cookie is set here; ConfigurationApplication's user, company and connection
            // are left as they were.
            FormsAuthentication.SetAuthCookie(usuario, true);

            return Json(true, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// id is a connection name from the XML file; an unknown or empty name falls through to the
        /// LoginFramework view listing every configured connection.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public ActionResult SelecionarConexao(string id)
        {
            Dictionary<string, string> conexoes = ObterConexoes();

            string connectionString = VerificarConexao(conexoes, id);

            if (!string.IsNullOrEmpty(connectionString))
            {
                // A version mismatch sends the user to AtualizacaoSistema before NHibernate is
                // pointed at the new database.
                if (!ConfiguracaoVersaoSistema.VersaoSistemaEhValida(connectionString))
                {
                    return RedirectToAction("AtualizacaoSistema");
                }
                else
                {
                    NHibernateHelper.Configure(connectionString);
                    return RedirectToAction("RenderLogin");
                }
            }
            ViewBag.Conexoes = conexoes;
            return View("LoginFramework");
        }

        /// <summary>
        /// Returns null for an empty id or a name not in the dictionary; name matching uses the
        /// dictionary's default, case-sensitive comparer.
        /// </summary>
        private string VerificarConexao(Dictionary<string, string> conexoes, string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (conexoes.ContainsKey(id))
                {
                    return conexoes[id];
                }
            }

            return null;
        }

        [AllowAnonymous]
        public ActionResult RealizarLoginFramework(string login_IdConexao)
        {
            // Unlike SelecionarConexao, this accepts the connection string itself and only
            // proceeds when it equals one of the configured values.
            string conexao = ObterConexoes().ContainsValue(login_IdConexao) ? login_IdConexao : null;

            if (string.IsNullOrEmpty(conexao))
            {
                return RedirectToAction("SelecionarConexao");
            }
            else
            if (!ConfiguracaoVersaoSistema.VersaoSistemaEhValida(conexao))
            {
                return RedirectToAction("AtualizacaoSistema");
            }
            else
            {
                NHibernateHelper.Configure(conexao);
                return RedirectToAction("RenderLogin");
            }
        }

        public ActionResult GetEmpresaAtual()
        {
            Empresa empresa = ConfigurationApplication.EmpresaAtual;
            return Json(empresa, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetUsuarioAtual()
        {
            Usuario usuario = ConfigurationApplication.UsuarioAtual;
            return Json(usuario, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// dias shifts the server's local date, e.g. dias = -1 returns yesterday as dd/MM/yyyy.
        /// </summary>
        public ActionResult GetDataServidor(int dias)
        {
            string dt;

            DateTime data = DateTime.Now;

            data = data.AddDays(dias);

            dt = data.ToString("dd/MM/yyyy");

            return Json(dt, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetDataHoraServidor()
        {
            string dt = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            return Json(dt, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetMensagemPersonalizada(string codigo)
        {
            Mensagem msg = null;

            // If several messages share the code, the loop keeps the last one; with none, null is
            // serialized.
            foreach (var item in MvcApplication.Configuracao.MensagensFormatadas.Where(mensagem => mensagem.Codigo == codigo))
            {
                msg = item;
            }

            return Json(msg, JsonRequestBehavior.AllowGet);
        }

        public void SetUsuarioLogado(int idUsuario)
        {
            // Replaces the stored user only; the authentication cookie is not touched.
            Usuario usuario = new RepoFactory().NewRepoGenerico().GetUsuario(idUsuario);
            ConfigurationApplication.UsuarioAtual = usuario;
        }

        /// <summary>
        /// Runs the named server command with the client's parameters and copies email settings
        /// from the first row onto the stored user. A DBNull in PortaEmail or a flag column makes
        /// Convert throw, while DBNull strings become empty.
        /// </summary>
        [HttpPost]
        public ActionResult SetEmailUsuarioLogado(string grupoComando, string nomeComando, string[] parametros)
        {
            ComandoServer comando = new RepoFactory().NewRepoMetodosServer().GetComando(grupoComando, nomeComando);
            ExecutorComandoBase executorComando = new ExecutorFactory().NewExecutorComandoServer(comando);
            DataTable dt = executorComando.ExecuteSelect(parametros);

            if (dt.Rows.Count > 0)
            {
                ConfigurationApplication.UsuarioAtual.Email = Convert.ToString(dt.Rows[0]["Email"]);
                ConfigurationApplication.UsuarioAtual.ServidorEmail = Convert.ToString(dt.Rows[0]["ServidorEmail"]);
                ConfigurationApplication.UsuarioAtual.AutentUsuario = Convert.ToString(dt.Rows[0]["AutentUsuario"]);
                ConfigurationApplication.UsuarioAtual.AutentSenha = Convert.ToString(dt.Rows[0]["AutentSenha"]);
                ConfigurationApplication.UsuarioAtual.PortaEmail = Convert.ToInt32(dt.Rows[0]["PortaEmail"]);
                ConfigurationApplication.UsuarioAtual.FlagCriptografiaSSL = Convert.ToBoolean(dt.Rows[0]["FlagCriptografiaSSL"]);
                ConfigurationApplication.UsuarioAtual.FlagConfirmacaoLeitura = Convert.ToBoolean(dt.Rows[0]["FlagConfirmacaoLeitura"]);
                ConfigurationApplication.UsuarioAtual.FlagReceberCopiaEmail = Convert.ToBoolean(dt.Rows[0]["FlagReceberCopiaEmail"]);
            }

            // True only when email, server, authentication user and password are all non-empty;
            // with no rows returned this reflects the values already stored.
            return Json(!string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.Email) && !string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.ServidorEmail) && !string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.AutentUsuario) && !string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.AutentSenha), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same copy as the overload above, but reads the current user's row from tbUsuario, whose
        /// column names differ, e.g. HostSmtp maps to ServidorEmail and UtilizaSsl to
        /// FlagCriptografiaSSL.
        /// </summary>
        public void SetEmailUsuarioLogado()
        {
            try
            {
                Executor executor = new ExecutorFactory().NewExecutor(false);
                DataTable dtUsu = executor.Executar("select EmailDe, HostSmtp, UsuarioEmail, SenhaEmail, PortaSmtp, UtilizaSsl, FlagReceberCopiaEmail, FlagSolicitarConfirmacao from tbUsuario Where IdUsuario = " + ConfigurationApplication.UsuarioAtual.IdUsuario, null);

                if (dtUsu.Rows.Count > 0)
                {
                    ConfigurationApplication.UsuarioAtual.Email = Convert.ToString(dtUsu.Rows[0]["EmailDe"]);
                    ConfigurationApplication.UsuarioAtual.ServidorEmail = Convert.ToString(dtUsu.Rows[0]["HostSmtp"]);
                    ConfigurationApplication.UsuarioAtual.AutentUsuario = Convert.ToString(dtUsu.Rows[0]["UsuarioEmail"]);
                    ConfigurationApplication.UsuarioAtual.AutentSenha = Convert.ToString(dtUsu.Rows[0]["SenhaEmail"]);
                    ConfigurationApplication.UsuarioAtual.PortaEmail = Convert.ToInt32(dtUsu.Rows[0]["PortaSmtp"]);
                    ConfigurationApplication.UsuarioAtual.FlagCriptografiaSSL = Convert.ToBoolean(dtUsu.Rows[0]["UtilizaSsl"]);
                    ConfigurationApplication.UsuarioAtual.FlagReceberCopiaEmail = Convert.ToBoolean(dtUsu.Rows[0]["FlagReceberCopiaEmail"]);
                    ConfigurationApplication.UsuarioAtual.FlagConfirmacaoLeitura = Convert.ToBoolean(dtUsu.Rows[0]["FlagSolicitarConfirmacao"]);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Throws when no company has this id; on success the company is stored in
        /// ConfigurationApplication and also in Session["EmpresaAtual"].
        /// </summary>
        public void SetEmpresaAtual(int idEmpresa)
        {
            Empresa empresa = new RepoFactory().NewRepoGenerico().GetEmpresa(idEmpresa);

            IxviniaWebException.LancarSeNulo(empresa, "Não foi localizada nenhuma empresa com id:" + idEmpresa, null, null);

            ConfigurationApplication.EmpresaAtual = empresa;

            System.Web.HttpContext.Current.Session["EmpresaAtual"] = empresa;
        }

        [AllowAnonymous]
        public ActionResult VerificaVersao()
        {
            // Checks the version against the connection NHibernate is currently configured with.
            string connectionString = NHibernateHelper.GetConnectionStringHibernate();

            if (!ConfiguracaoVersaoSistema.VersaoSistemaEhValida(connectionString))
            {
                return RedirectToAction("AtualizacaoSistema");
            }

            return RedirectToAction("RenderLogin");
        }

        [AllowAnonymous]
        public ActionResult AtualizacaoSistema()
        {
            //Forçar login novamente
            ConfigurationApplication.Autenticado = false;
            
            // The view shows the version message and whether the database itself needs updating.
            ViewBag.Mensagem = ConfiguracaoVersaoSistema.Mensagem;
            ViewBag.AtualizarBanco = ConfiguracaoVersaoSistema.AtualizarBanco; 

            return View("AtualizacaoSistema");
        }


        /// <summary>
        /// Any failure to load the resource yields an empty stream with the guessed media type, so
        /// the client receives an empty body rather than an error.
        /// </summary>
        [HttpGet]
        public FileStreamResult GetEmbeddedResource(string resourceName)
        {
            try
            {
                Stream raw = ResourceHelper.GetEmbeddedResource(resourceName);

                return new FileStreamResult(raw, GetMediaType(resourceName));
            }
            catch (Exception)
            {
                return new FileStreamResult(new MemoryStream(), GetMediaType(resourceName));
            }
        }

        /// <summary>
        /// Matching is by suffix and case-sensitive, so "app.JS" falls through to "text".
        /// </summary>
        private string GetMediaType(string fileId)
        {
            if (fileId.EndsWith(".js"))
            {
                return "text/javascript";
            }
            else if (fileId.EndsWith(".css"))
            {
                return "text/css";
            }
            else if (fileId.EndsWith(".jpg"))
            {
                return "image/jpeg";
            }
            else if (fileId.EndsWith(".gif"))
            {
                return "image/gif";
            }
            else if (fileId.EndsWith(".png"))
            {
                return "image/png";
            }
            return "text";
        }

        /// <summary>
        /// Maps each configured connection name to its connection string; a missing file yields an
        /// empty dictionary.
        /// </summary>
        private Dictionary<string, string> ObterConexoes()
        {
            Dictionary<string, string> conexoes = new Dictionary<string, string>();

            XmlReader reader = null;

            try
            {
                // The empty default namespace lets the XML root element carry no namespace.
                XmlSerializer serializer = new XmlSerializer(typeof(ConfiguracaoConexao), "");
                string caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/ConfigConexao.xml");

                if (System.IO.File.Exists(caminho))
                {
                    reader = XmlReader.Create(caminho);

                    ConfiguracaoConexao config = serializer.Deserialize(reader) as ConfiguracaoConexao;

                    if (config != null)
                    {
                        foreach (var conexao in config.Conexoes)
                        {
                            // A duplicate Nome makes Add throw, which the catch below rethrows as
                            // an IxviniaWebException carrying the original message.
                            conexoes.Add(conexao.Nome, conexao.ConnectionString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new IxviniaWebException(
                    string.Format("Erro ao obter conexões do framework. {0}", ex.Message));
            }
            finally
            {
                // The reader is closed in finally so the XML file is released even when
                // deserialization fails.
                if (reader != null)
                    reader.Close();
            }

            return conexoes;
        }

        //Cache
        public ActionResult ClearCacheFormulario(string idFormulario)
        {
            // Removes one form from the cache so its next use reloads it.
            ServiceCache.ClearCacheFormulario(idFormulario);
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        public ActionResult ClearCacheConsulta(string idConsulta)
        {
            ServiceCache.ClearCacheConsulta(idConsulta);
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Clears forms, queries, menus and HTML objects together; nothing is reloaded until it is
        /// next requested.
        /// </summary>
        public ActionResult ClearAllCache()
        {
            ServiceCache.LimparCacheFormularios();
            ServiceCache.LimparCacheConsultas();
            ServiceCache.LimparCacheMenus();
            ServiceCache.LimparCacheObjetosHtml();
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        public ActionResult UsarCache(bool usarCache)
        {
            // Switches caching on or off until RenovarCacheConfig restores the configured system
            // parameter.
            ServiceCache.UsarCache = usarCache;
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        public ActionResult RenovarCacheConfig()
        {
            ServiceCache.UsarCache = MvcApplication.Configuracao.ParametrosSistema.UsarCache;
            return Json(true, JsonRequestBehavior.AllowGet);
        }

        // Atualização do Menu
        public ActionResult AtualizarMenu()
        {
            Configuracao.AtualizarMenu();

            return Json(true, JsonRequestBehavior.AllowGet);
        }

        #region EstadoObjeto

        /// <summary>
        /// Object state is stored and looked up by the pair of form id and object id.
        /// </summary>
        public void GravarEstadoObjeto(string idFormulario, string idObjeto, string estado)
        {
            RepoConfiguracao repo = new RepoConfiguracao();
            repo.GravarEstadoObjeto(idFormulario, idObjeto, estado);
        }

        public void ExcluirEstadoObjeto(string idFormulario, string idObjeto)
        {
            RepoConfiguracao repo = new RepoConfiguracao();
            repo.ExcluirEstadoObjeto(idFormulario, idObjeto);
        }

        public JsonResult GetEstadoObjeto(string idFormulario, string idObjeto)
        {
            RepoConfiguracao repo = new RepoConfiguracao();
            string estado = repo.GetEstadoObjeto(idFormulario, idObjeto);

            // Wrapped in an object so the client always receives an estado property, even when the
            // repository returns null.
            var obj = new
            {
                estado = estado
            };

            return Json(obj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the list directly instead of a JsonResult, one entry per saved object of the
        /// form.
        /// </summary>
        public List<Object> GetEstadoObjetosFormulario(string idFormulario)
        {
            RepoConfiguracao repo = new RepoConfiguracao();
            DataTable dt = repo.GetEstadoObjetosFormulario(idFormulario);
            List<Object> lista = new List<object>();

            foreach (DataRow row in dt.Rows)
            {
                var obj = new
                {
                    idFormulario = idFormulario,
                    idObjeto = Convert.ToString(row["IdObjeto"]),
                    estado = Convert.ToString(row["Estado"])
                };

                lista.Add(obj);
            }

            return lista;
        }

        #endregion

        #region Export

        public ActionResult ExportToExcel(string formularioId, string listaParametros, string filtros, bool pesquisaUnificada)
        {
            // The form is fetched through the cache; when it has no ComandoSelect the export is an
            // empty table.
            Formulario formulario = ServiceCache.GetFormulario(formularioId, true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario, "");

            DataTable ds = new DataTable();

            FormularioValues valoresForm = new FormularioValues(formulario);
            if (!string.IsNullOrEmpty(formulario.ComandoSelect))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The client sends field values and filters as JSON text, deserialized into
                // CampoValor and FiltrosFormulario lists.
                object parametros = serializer.Deserialize(listaParametros, typeof(List<CampoValor>));
                valoresForm.SetValoresCampos((List<CampoValor>)parametros);

                Executor executor = new ExecutorFactory().NewExecutor(ref valoresForm);
                object f = serializer.Deserialize(filtros, typeof(List<FiltrosFormulario>));

                if (!string.IsNullOrEmpty(formulario.OrdemSelect))
                    ds = executor.Select((List<FiltrosFormulario>)f, -1, -1, -1, formulario.OrdemSelect, pesquisaUnificada);
                else
                {
                    //Ordenar pela chave, é possível que se o o fomulário tenha 50mil registros, e nÃo tenha ordenacao isso gere um estouro de memória no client
                    string camposChave = formulario.CamposChave.Aggregate("",
                    (current, campoChave) => current == "" ? campoChave.CampoFormulario.CampoTabela : current + ("," + campoChave.CampoFormulario.CampoTabela));

                    // Example: key fields with table columns IdPedido and Item produce the ORDER
                    // BY list "IdPedido,Item".
                    ds = executor.Select((List<FiltrosFormulario>)f, -1, -1, -1, camposChave, pesquisaUnificada);
                }
            }

            // The data is bound to a GridView and rendered to HTML; the browser receives that HTML
            // table under an .xls name and Excel content type.
            GridView gv = new GridView();
            gv.DataSource = ds;
            gv.DataBind();

            Response.ClearContent();
            Response.Buffer = true;
            // The download name is the form title plus ".xls".
            Response.AddHeader("content-disposition", "attachment; filename=" + formulario.Titulo + ".xls");
            Response.ContentType = "application/ms-excel";
            Response.Charset = "";
            StringWriter objStringWriter = new StringWriter();
            HtmlTextWriter objHtmlTextWriter = new HtmlTextWriter(objStringWriter);
            gv.RenderControl(objHtmlTextWriter);
            Response.BufferOutput = true;
            Response.Output.Write(objStringWriter.ToString());
            Response.Flush();
            // Flush sends the buffered HTML and End ends the response, so the written table is
            // what reaches the client.
            Response.End();

            return View("ExportXls");
        }

        #endregion
    }
}
