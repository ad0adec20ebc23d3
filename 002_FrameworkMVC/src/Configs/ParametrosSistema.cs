/*
 * Holds the system-wide settings: four on/off flags for caching, multiple connections, application
 * logging and user logging, and default view paths for the form, detail, query and login pages.
 * Each value is a plain field behind a get/set property with no checks, so any caller may
 * overwrite it. A new instance starts from the defaults that the constructor sets.
 */
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Security.Policy;
using System.Data.SqlClient;
using System.Web.Mvc;

namespace FrameworkMVC.Configs
{
    public class ParametrosSistema
    {
        private bool usarCache;
        private bool multiplasConexoes;
        private bool gravarLogAplicacao;
        private bool gravarLogUsuario;
        private string masterPagePadrao;
        private string masterPageDetailPadrao;
        private string masterPageConsultaPadrao;
        private string paginaLogin;

        public bool UsarCache
        {
            get { return usarCache; }
            set { usarCache = value; }
        }
        public bool MultiplasConexoes
        {
            get { return multiplasConexoes; }
            set { multiplasConexoes = value; }
        }

        public bool GravarLogAplicacao
        {
            get { return gravarLogAplicacao; }
            set { gravarLogAplicacao = value; }
        }
        public bool GravarLogUsuario
        {
            get { return gravarLogUsuario; }
            set { gravarLogUsuario = value; }
        }

        public string MasterPagePadrao
        {
            get { return masterPagePadrao; }
            set { masterPagePadrao = value; }
        }
        public string MasterPageDetailPadrao
        {
            get { return masterPageDetailPadrao; }
            set { masterPageDetailPadrao = value; }
        }
        public string MasterPageConsultaPadrao
        {
            get { return masterPageConsultaPadrao; }
            set { masterPageConsultaPadrao = value; }
        }
        public string PaginaLogin
        {
            get { return paginaLogin; }
            set { paginaLogin = value; }
        }
        /// <summary>
        /// Every flag starts off (false) and every path points into ~/Views/Shared. The "~/" prefix
        /// makes each path application-relative, so it resolves the same wherever the site is
        /// mounted.
        /// </summary>
        public ParametrosSistema()
        {
            GravarLogAplicacao = false;
            UsarCache = false;
            GravarLogUsuario = false;
            MasterPagePadrao = "~/Views/Shared/FormularioDinamico.cshtml";
            MasterPageDetailPadrao = "~/Views/Shared/Base.cshtml";
            MasterPageConsultaPadrao = "~/Views/Shared/ConsultaSimples.cshtml";
            PaginaLogin = "~/Views/Shared/Login.cshtml";
            MultiplasConexoes = false;
        }
    }
}
