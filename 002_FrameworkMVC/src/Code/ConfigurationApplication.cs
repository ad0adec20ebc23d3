/*
 * Gives static access to per-user state kept in HttpContext.Current.Session under the constant
 * keys: current company, user, database connection, an authentication flag and general
 * configuration. Every session-backed member needs a live request with session state. Setting
 * UsuarioAtual looks up the user's group profile in the framework database and attaches it before
 * storing the user. ClConfiguracaoGeral loads configuration from the database on its first read
 * and keeps it in session. ConfiguracaoGeral exposes the same object as JSON, and
 * NomeConexaoFramework reads the catalog name from the framework connection string.
 */
using System;
using System.Data;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Repositorio;
using Newtonsoft.Json;

namespace FrameworkMVC.Code
{
    public class ConfigurationApplication
    {
        /// <summary>
        /// Session keys; the public ones let other code read the same session entries directly.
        /// </summary>
        public const string _empresa = "EmpresaAtual";
        public const string _usuario = "UsuarioAtual";
        private const string _conexao = "ConexaoAtual";
        private const string autenticadoAtualizacao = "AutenticadoAtualizacao";

        /// <summary>
        /// Cache key names are only declared here; this class does not read or write them.
        /// </summary>
        public const string CacheMenu = "CacheMenus";
        public const string CacheFormulario = "CacheFormularios";
        public const string CacheFormularioNovo = "CacheFormularioNovo";
        public const string CacheConsulta = "CacheConsultas";
        public const string CacheConsultaNova = "CacheConsultaNova";
        public const string CacheObjetosHtml = "CacheObjetosHtml";



        public const string MensagemConexaoNula = "Conexão atual está nula, realize o logon novamente";
        public const string MensagemEmpresaAlterada = "A Empresa foi alterada, a ação não poderá ser executada";

        /// <summary>
        /// This is a plain static, so it is shared by every user and session in the application,
        /// unlike the session-backed properties.
        /// </summary>
        public static bool SelecaoConexaoFramework {get; set; }
            
        public static bool Autenticado
        {
            get
            {
                // A missing entry reads as false.
                var parame = HttpContext.Current.Session[autenticadoAtualizacao];
                if (parame != null)
                {
                    return Convert.ToBoolean(parame);
                }
                return false;
            }

            set
            {
                HttpContext.Current.Session[autenticadoAtualizacao] = value;
            }
        }

        public static Empresa EmpresaAtual
        {
            get
            {
                // The as-cast gives null when the entry is absent or holds another type, so
                // callers must handle null.
                var Empresa = HttpContext.Current.Session[_empresa] as Empresa;
                return Empresa;
            }
            set
            {
                IxviniaWebException.LancarSeNulo(value, "Empresa atual não pode ser nula");

                HttpContext.Current.Session[_empresa] = value;
            }
        }
        public static Usuario UsuarioAtual
        {
            get
            {
                var user = HttpContext.Current.Session[_usuario] as Usuario;
                return user;
            }
            set
            {
                IxviniaWebException.LancarSeNulo(value, "Usuário atual não pode ser nulo");

                var repo = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
                // The first row's group is used. With no rows an exception is raised and the
                // session keeps its previous user, because the assignment comes last.
                DataTable grupo = repo.Executar("select IdPerfilGrupo from fwUsuarioPerfilGrupo where idusuario = " + value.IdUsuario);
                if (grupo.Rows.Count > 0)
                    value.GrupoAcesso = Convert.ToInt32(grupo.Rows[0]["IdPerfilGrupo"]);
                else
                    throw new IxviniaWebException("Usuário não está atribuído a nenhum Perfil de Grupo. Verifique. Usuário: " + value.Nome);

                HttpContext.Current.Session[_usuario] = value;
            }
        }
        public static ConexaoBanco ConexaoBancoAtual
        {
            get
            {
                var banco = HttpContext.Current.Session[_conexao] as ConexaoBanco;
                return banco;
            }
            set
            {
                IxviniaWebException.LancarSeNulo(value, "Conexao atual não pode ser nula");
                HttpContext.Current.Session[_conexao] = value;
            }
        }

        public static string NomeConexaoFramework
        {
            get
            {
                string frameworkConexao = NHibernateHelper.GetConnectionString();
                // The ordinal search is case-sensitive: "Data Source=s;Initial Catalog=Base;"
                // yields "Base", while a lowercase "initial catalog=" yields "".
                int index = frameworkConexao.IndexOf("Initial Catalog=", StringComparison.Ordinal);
                if (index != -1)
                {
                    string nomeConexaoFramework = frameworkConexao.Substring(index).Split(';')[0].Replace("Initial Catalog=", "");

                    return nomeConexaoFramework;
                }

                return "";
            }
        }
        public static string ConfiguracaoGeral
        {
            get
            {
                   // Converter o Objecto em Json (string)
                return JsonConvert.SerializeObject(ClConfiguracaoGeral);
            }
            set
            {
                IxviniaWebException.LancarSeNulo(value, "Falha na consulta de configuracoes");
                // The JSON is parsed into the same session entry that ClConfiguracaoGeral reads.
                HttpContext.Current.Session["ClConfiguracaoGeral"] = JsonConvert.DeserializeObject<ConfiguracaoGeral>(value);
            }
        }

        public static ConfiguracaoGeral ClConfiguracaoGeral
        {
            get
            {
                // Lazy load: the first record is converted to a string, or an empty string is used
                // when no record exists, and the result is cached in session.
                if (HttpContext.Current.Session["ClConfiguracaoGeral"] == null)
                {
                    const string strSql = "SELECT ServerIxvinia From tbConfiguracaoGeral";
                    var registro = new RepoFactory().NewRepoMetodosServer();
                    var list = registro.GetRegistros(strSql);
                    var configGeral = new ConfiguracaoGeral()
                    {
                        ServerIxvinia = list.Count > 0 ? Convert.ToString(list[0]) : string.Empty
                    };

                    HttpContext.Current.Session["ClConfiguracaoGeral"] = configGeral;
                    return configGeral;
                }

                // An entry of another type under this key is returned as null.
                var objeto = HttpContext.Current.Session["ClConfiguracaoGeral"]; 
                var configGeralSessao = objeto as ConfiguracaoGeral;
                return configGeralSessao;
            }
            set
            {
                IxviniaWebException.LancarSeNulo(value, "Falha na consulta de configuracoes");
                HttpContext.Current.Session["ClConfiguracaoGeral"] = value;
            }
        }
    }
}
