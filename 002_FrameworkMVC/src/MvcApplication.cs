/*
 * Boots the ASP.NET MVC and Web API application and manages its per-request lifetime.
 * Application_Start installs the view engines, embedded views, filters, bundles and routes. It
 * then decides from the presence of Configs/ConfigConexao.xml whether the user first picks a
 * framework connection or NHibernate is configured immediately, and loads the application
 * configuration. Web API requests are given session state so NHibernateHelper can keep per-user
 * factories. At the end of each request, the NHibernate sessions that code stored in
 * HttpContext.Items are closed. Static helpers forward log entries to lazily created processors
 * and swallow any failure.
 */
using FrameworkMVC;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Configs;
using FrameworkMVC.Controllers;
using FrameworkMVC.Repositorio;
using FrameworkMVC.ServiceLog;
using FrameworkMVC.ServiceLog.Modelo;
using Griffin.MvcContrib.VirtualPathProvider;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;

namespace FrameworkMVC
{
	// Observação: Para obter instruções sobre como habilitar o modo clássico do IIS6 ou IIS7, 

	// visite http://go.microsoft.com/?LinkId=9394801
	public class MvcApplication : System.Web.HttpApplication
	{
		private const string _WebApiPrefix = "api";
		/// <summary>
		/// Evaluates to "~/api" and is compared against app-relative paths in IsWebApiRequest.
		/// </summary>
		private static string _WebApiExecutionPath = string.Format("~/{0}", _WebApiPrefix);
		private static ProcessadorLog processadorLog;
		private static ProcessadorLogUsuario processadorLogUsuario;
		/// <summary>
		/// True when the connections file exists; it selects the default route target and whether
		/// NHibernate is configured at startup.
		/// </summary>
		private static Boolean selecionarConexaoFramework;
		private static Formulario _formularioLogin;
		/// <summary>
		/// These static properties are shared by every request and user of the application domain,
		/// not kept per session.
		/// </summary>
		public static Formulario FormularioLogin { get => _formularioLogin; set => _formularioLogin = value; }
		private static ViewResult _formularioPrincipal;
		public static ViewResult FormularioPrincipal { get => _formularioPrincipal; set => _formularioPrincipal = value; }
		private static Configuracao _configuracao;
		public static Configuracao Configuracao { get => _configuracao; set => _configuracao = value; }
		private static GravacaoLogFormulario _gravacaoLogFormulario;
		public static GravacaoLogFormulario GravacaoLogFormulario { get => _gravacaoLogFormulario; set => _gravacaoLogFormulario = value; }

		protected void Application_PostAuthorizeRequest()
		{
			if (IsWebApiRequest())
			{
				// Web API requests get no session state by default; requiring it makes
				// HttpContext.Session available to NHibernateHelper's per-user factory and
				// connection string.
				HttpContext.Current.SetSessionStateBehavior(System.Web.SessionState.SessionStateBehavior.Required);
			}
		}

		private static bool IsWebApiRequest()
		{
			// A plain prefix test: "~/api/values" matches, and so would any path beginning with
			// "~/api".
			return HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath.StartsWith(_WebApiExecutionPath);
		}

		public static void RegisterGlobalFilters(GlobalFilterCollection filters)
		{
			filters.Add(new HandleErrorAttribute());
			filters.Add(new FrameworkMVC.Code.ValidationExceptionAttribute());
		}

		public static void RegisterRoutes(ref RouteCollection routes)
		{
			// Ignore rules come first so requests for handlers, stylesheets, images and scripts
			// never reach MVC routing.
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			routes.IgnoreRoute("{file}.css");
			routes.IgnoreRoute("{file}.jpg");
			routes.IgnoreRoute("{file}.gif");
			routes.IgnoreRoute("{file}.png");
			routes.IgnoreRoute("{file}.js");
			routes.IgnoreRoute("css/{*pathInfo}");
			routes.IgnoreRoute("img/{*pathInfo}");
			routes.IgnoreRoute("Scripts/{*pathInfo}");

			// Routes match in registration order, so these fixed prefixes must stay ahead of any
			// generic {controller}/{action}/{id} pattern.
			routes.MapRoute("RibManutencaoServer", "RibManutencaoServer/{acao}", new { controller = "Rib", action = "RibManutencaoServer", acao = UrlParameter.Optional });

			routes.MapRoute("ExportServer", "ExportServer/{acao}", new { controller = "Export", action = "ExportServer", acao = UrlParameter.Optional });
			routes.MapRoute("RibManutencaoCliente", "RibManutencaoCliente/{acao}", new { controller = "Rib", action = "RibManutencaoCliente", acao = UrlParameter.Optional });
			routes.MapRoute("RibManutencao", "RibManutencao/{action}", new { controller = "Rib" });
			routes.MapRoute("Rib", "Rib/{id}", new { controller = "Rib", action = "Index", id = UrlParameter.Optional });
			routes.MapRoute("FormularioDetail", "FormularioDetail/{idFormulario}/{chaves}", new { controller = "Formularios", action = "RenderFormularioDetail", idFormulario = UrlParameter.Optional, chaves = UrlParameter.Optional });

			routes.MapRoute("FormularioBD", "FormularioBD/{id}", new { controller = "FormulariosBD", action = "RenderFormularioParametros", id = UrlParameter.Optional });
			routes.MapRoute("Formulario", "Formulario/{id}", new { controller = "Formularios", action = "RenderFormulario", id = UrlParameter.Optional });
			routes.MapRoute("Definicao", "Definicao/{id}", new { controller = "Relatorio", action = "Definicao", id = UrlParameter.Optional });
			routes.MapRoute("Consulta", "Consulta/{id}/{idParam}/{selecaoMultipla}/{modoIframe}", new { controller = "ConsultaSimples", action = "Render", id = UrlParameter.Optional, idParam = UrlParameter.Optional, selecaoMultipla = UrlParameter.Optional, modoIframe = UrlParameter.Optional });
			routes.MapRoute("PesquisaSimples", "Pesquisa/{idCampo}/{idCampoHtml}", new { controller = "PesquisaSimples", action = "Render", idCampo = UrlParameter.Optional, idCampoHtml = UrlParameter.Optional });
			routes.MapRoute("Login", "Login", new { controller = "Formularios", action = "RenderLogin" });

			// Configures NHibernate as part of route registration; this version registers no
			// Default route.
			NHibernateHelper.Configure();
		}

		public static void RegisterRoutesDefault(RouteCollection routes)
		{
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			routes.IgnoreRoute("{file}.css");
			routes.IgnoreRoute("{file}.jpg");
			routes.IgnoreRoute("{file}.gif");
			routes.IgnoreRoute("{file}.png");
			routes.IgnoreRoute("{file}.js");
			routes.IgnoreRoute("css/{*pathInfo}");
			routes.IgnoreRoute("img/{*pathInfo}");
			routes.IgnoreRoute("Scripts/{*pathInfo}");

			routes.MapRoute("RibManutencaoServer", "RibManutencaoServer/{acao}", new { controller = "Rib", action = "RibManutencaoServer", acao = UrlParameter.Optional });
			routes.MapRoute("RibManutencaoCliente", "RibManutencaoCliente/{acao}", new { controller = "Rib", action = "RibManutencaoCliente", acao = UrlParameter.Optional });
			routes.MapRoute("RibManutencao", "RibManutencao/{action}", new { controller = "Rib" });
			routes.MapRoute("Rib", "Rib/{id}", new { controller = "Rib", action = "Index", id = UrlParameter.Optional });
			routes.MapRoute("ExportServer", "ExportServer/{acao}", new { controller = "Export", action = "ExportServer", acao = UrlParameter.Optional });
			// Unlike RegisterRoutes, FormularioDetail goes to the FormulariosBD controller here.
			routes.MapRoute("FormularioDetail", "FormularioDetail/{idFormulario}/{chaves}", new { controller = "FormulariosBD", action = "RenderFormularioDetail", idFormulario = UrlParameter.Optional, chaves = UrlParameter.Optional });

			routes.MapRoute("FormularioBD", "FormularioBD/{id}", new { controller = "FormulariosBD", action = "RenderFormularioParametros", id = UrlParameter.Optional });
			routes.MapRoute("Formulario", "Formulario/{id}", new { controller = "Formularios", action = "RenderFormulario", id = UrlParameter.Optional });
			routes.MapRoute("Definicao", "Definicao/{id}", new { controller = "Relatorio", action = "Definicao", id = UrlParameter.Optional });
			routes.MapRoute("Consulta", "Consulta/{id}/{idParam}/{selecaoMultipla}/{modoIframe}", new { controller = "ConsultaSimples", action = "Render", id = UrlParameter.Optional, idParam = UrlParameter.Optional, selecaoMultipla = UrlParameter.Optional, modoIframe = UrlParameter.Optional });
			routes.MapRoute("PesquisaSimples", "Pesquisa/{idCampo}/{idCampoHtml}", new { controller = "PesquisaSimples", action = "Render", idCampo = UrlParameter.Optional, idCampoHtml = UrlParameter.Optional });
			routes.MapRoute("Login", "Login", new { controller = "Formularios", action = "RenderLogin" });

			// Relies on selecionarConexaoFramework having been set before this call; the catch-all
			// Default route is registered last so that every named route above takes precedence.
			if (selecionarConexaoFramework)
			{
				routes.MapRoute("Framework", "Framework/{id}", new { controller = "Configuracao", action = "SelecionarConexao", id = UrlParameter.Optional });
				routes.MapRoute(
					"Default", // Nome da rota
					"{controller}/{action}/{id}", // URL com parametros
					new { controller = "Configuracao", action = "SelecionarConexao", id = UrlParameter.Optional }, new[] { "FrameworkMVC.Controllers" }
				);
			}
			else
			{
				routes.MapRoute(
					"Default",
					"{controller}/{action}/{id}",
					new { controller = "Configuracao", action = "VerificaVersao", id = UrlParameter.Optional }, new[] { "FrameworkMVC.Controllers" }
					);
			}
		}


		public virtual void Application_Start()
		{
			// Only Razor with .cshtml, followed by CustomViewEngine, are searched for views; the
			// engines that ship by default are removed.
			ViewEngines.Engines.Clear();
			IViewEngine razor = new RazorViewEngine { FileExtensions = new[] { "cshtml" } };
			ViewEngines.Engines.Add(razor);
			ViewEngines.Engines.Add(new CustomViewEngine());

			AreaRegistration.RegisterAllAreas();
			// Embedded views are registered before routes and filters so the virtual path provider
			// is in place before any request is served.
			RegisterViews();
			WebApiConfig.Register(GlobalConfiguration.Configuration);
			RegisterGlobalFilters(GlobalFilters.Filters);
			BundleConfig.RegisterBundles(BundleTable.Bundles);
			// The flag is set here, before RegisterRoutesDefault reads it and before
			// ConfigurationApplication receives it.
			selecionarConexaoFramework = VerificaExisteArquivoConexoes();
			ConfigurationApplication.SelecaoConexaoFramework = selecionarConexaoFramework;
			RegisterRoutesDefault(RouteTable.Routes);
			GlobalConfiguration.Configuration.Filters.Add(new System.Web.Http.AuthorizeAttribute());
			// When the connections file exists, NHibernate is left unconfigured so the user
			// chooses the connection first. Otherwise, a configuration failure stops startup with
			// an IxviniaWebException carrying the original message.
			if (!selecionarConexaoFramework) //Não apresenta login se existe arquivo de configuração de conexões
			{
				try
				{
					NHibernateHelper.Configure();
				}
				catch (Exception exp)
				{
					String erro = String.Format("Ocorreram problemas ao Selecionar Conexão de NHibernate. {0}{1}", Environment.NewLine, exp.Message);
					throw new IxviniaWebException(erro);
				}
			}

			// The standard JSON value provider is removed and CustomJsonValueProviderFactory is
			// added to take its place in model binding.
			ValueProviderFactories.Factories.Remove(ValueProviderFactories.Factories.OfType<JsonValueProviderFactory>().FirstOrDefault());
			ValueProviderFactories.Factories.Add(new FrameworkMVC.Code.CustomJsonValueProviderFactory());

			//Criando instancíar de Configuração 
			Configuracao configuracao = new Configuracao();
			GravacaoLogFormulario = new GravacaoLogFormulario();
			// Runs after NHibernate setup, and its result is stored in the static Configuracao
			// property shared by every request.
			Configuracao = configuracao.ObterConfig();
		}

		protected void Application_EndRequest(object sender, EventArgs e)
		{
			// These Items keys are filled by other request code; each session found is closed, and
			// a missing one is skipped.
			var session = HttpContext.Current.Items["Session_NHibernate"] as NHibernate.ISession;
			var sessionBdOrigem = HttpContext.Current.Items["NHibernate_SessionOrigem"] as NHibernate.ISession;
			var sessionBdDestino = HttpContext.Current.Items["NHibernate_SessionDestino"] as NHibernate.ISession;

			if (session != null)
				session.Close();

			if (sessionBdOrigem != null)
				sessionBdOrigem.Close();

			if (sessionBdDestino != null)
				sessionBdDestino.Close();
		}

		/// <summary>
		/// Creates the processor on first use and queues the entry; any exception is swallowed so
		/// logging never interrupts the caller's request.
		/// </summary>
		public static void ProcessarLog(LogAplicacao log)
		{
			try
			{
				if (processadorLog == null)
				{
					processadorLog = new ProcessadorLog();
				}
				processadorLog.AdicionarLogNaFila(log);
			}
			catch (Exception)
			{
				//Processo que não deve interromper o fluxo do usuario.
			}
		}
		/// <summary>
		/// Same pattern as ProcessarLog: lazy creation of the user-log processor, with every
		/// exception swallowed.
		/// </summary>
		public static void ProcessarLogUsuario(FrameworkMVC.Classes.FormularioValues formularioValues, FrameworkMVC.ServiceLog.Modelo.LogUsuario.ETipoLog tipoLog)
		{
			try
			{
				if (processadorLogUsuario == null)
				{
					processadorLogUsuario = new ProcessadorLogUsuario();
				}
				processadorLogUsuario.ProcessarLog(formularioValues, tipoLog);
			}
			catch (Exception)
			{
				//Processo que não deve interromper o fluxo do usuario.
			}

		}
		public virtual void RegisterViews()
		{
			// Serves views embedded in the assembly that contains ConfiguracaoController, mapped
			// from the FrameworkMVC namespace, through Griffin's virtual path provider.
			var provider = new EmbeddedViewFileProvider(VirtualPathUtility.ToAbsolute("~/"), new ExternalViewFixer());
			provider.Add(new NamespaceMapping(typeof(ConfiguracaoController).Assembly, "FrameworkMVC"));
			GriffinVirtualPathProvider.Current.Add(provider);
			System.Web.Hosting.HostingEnvironment.RegisterVirtualPathProvider(GriffinVirtualPathProvider.Current);
		}

		private Boolean VerificaExisteArquivoConexoes()
		{
			// Only the file's existence is checked here; its contents are not read.
			String caminhoArquivoConexoes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/ConfigConexao.xml");
			return File.Exists(caminhoArquivoConexoes);
		}
	}
}
