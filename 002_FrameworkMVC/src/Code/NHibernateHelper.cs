/*
 * Builds NHibernate session factories from Configs/hibernate.cfg.xml and hands them to the rest of
 * the application. Each Configure overload loads that XML into the shared _config, optionally
 * swaps the connection string, and passes it to CreateSessionFactory. CreateSessionFactory adds
 * the Fluent mappings and stores the factory and its connection string. Inside a request that has
 * session state, both are kept in the ASP.NET session, so each user can point at a different
 * database; outside one, they are kept in static fields. GetSessionFactoryDestino later reuses
 * _config with another connection string, so a Configure call must come first.
 */
using FluentNHibernate.Cfg;
using NHibernate;
using NHibernate.Cfg;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

namespace FrameworkMVC.Code
{
	public static class NHibernateHelper
	{
		/// <summary>
		/// Factory used when no ASP.NET session is available, such as during Application_Start; it
		/// is also the fallback that GetSessionFactory returns.
		/// </summary>
		private static ISessionFactory _sessionFactoryApplication;
		/// <summary>
		/// Reads and writes the session key "NHibernate_SessionFactory" when the current request
		/// has session state, and the static field otherwise. The same code can therefore configure
		/// per user or application-wide depending on where it runs.
		/// </summary>
		private static ISessionFactory _sessionFactoryUser
		{
			get
			{
				return HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["NHibernate_SessionFactory"] as ISessionFactory : _sessionFactoryApplication;
			}
			set
			{
				if (HttpContext.Current != null && HttpContext.Current.Session != null)
				{
					HttpContext.Current.Session["NHibernate_SessionFactory"] = value;
				}
				else
				{
					_sessionFactoryApplication = value;
				}
			}
		}
		private static string _connectionStringApplication;
		/// <summary>
		/// Connection string of the framework database the session factory above was built with,
		/// kept the same way (per user session, or application-wide outside one).
		/// </summary>
		private static string _connectionStringUser
		{
			get
			{
				return HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["NHibernate_ConnectionString"] as string : _connectionStringApplication;
			}
			set
			{
				if (HttpContext.Current != null && HttpContext.Current.Session != null)
					HttpContext.Current.Session["NHibernate_ConnectionString"] = value;
				else
					_connectionStringApplication = value;
			}
		}
		private static ISessionFactory _sessionFactoryDestino;
		/// <summary>
		/// Serializes builds in GetSessionFactoryDestino, whose result goes through a single static
		/// field shared by all threads.
		/// </summary>
		private static readonly object _sessionFactoryDestinoLock = new object();
		/// <summary>
		/// Last configuration loaded by Configure or GetConnectionStringHibernate;
		/// GetSessionFactoryDestino builds on whatever it holds at that moment.
		/// </summary>
		private static Configuration _config;

		/// <summary>
		/// Configure o NHibernate usando a configuração padrão do arquivo .cfg.xml
		/// </summary>
		public static void Configure()
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading the file does not fetch DTDs or external entities that it
			// references.
			doc.XmlResolver = null;

			var arquivoHibernate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/hibernate.cfg.xml");
			doc.Load(arquivoHibernate);//Caminho projeto: "Framework/MVC/Global/Configs"

			var reader = new XmlNodeReader(doc);

			_config = new Configuration();
			_config.Configure(reader);

			// The indexer requires the cfg file to define connection.driver_class; for the MySQL
			// driver, NHibernate's automatic reserved-word handling is switched off.
			if (_config.Properties["connection.driver_class"].Equals("NHibernate.Driver.MySqlDataDriver"))
				_config.SetProperty("hbm2ddl.keywords", "none");

			try
			{
				// At application start there is no HttpContext session, so the factory lands in
				// _sessionFactoryApplication.
				_sessionFactoryUser = CreateSessionFactory(_config);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Obtem a String de conexão configurada na hibernate.cfg.xml do projeto
		/// </summary>
		/// <returns>String de conexão configurado no hibernate.cfg.xml</returns>
		public static string GetConnectionStringHibernate()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			var arquivoHibernate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/hibernate.cfg.xml");
			doc.Load(arquivoHibernate);//Caminho projeto: "Framework/MVC/Global/Configs"

			var reader = new XmlNodeReader(doc);

			// This replaces the shared _config as a side effect, so a later
			// GetSessionFactoryDestino uses this freshly loaded file configuration.
			_config = new Configuration();
			_config.Configure(reader);

			return _config.GetProperty("connection.connection_string");
		}

		/// <summary>
		/// Configure o NHibernate com base em uma string de conexão
		/// </summary>
		/// <param name="connectionString"></param>
		public static void Configure(string connectionString)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			var arquivoHibernate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/hibernate.cfg.xml");
			doc.Load(arquivoHibernate);//Caminho projeto: "Framework/MVC/Global/Configs"
			var reader = new XmlNodeReader(doc);

			_config = new Configuration();
			_config.Configure(reader);

			if (_config.Properties["connection.driver_class"].Equals("NHibernate.Driver.MySqlDataDriver"))
				_config.SetProperty("hbm2ddl.keywords", "none");

			// A null or empty argument keeps the connection string from the file, which makes this
			// behave like Configure().
			if (!String.IsNullOrEmpty(connectionString))
				_config.SetProperty("connection.connection_string", connectionString);

			try
			{
				_sessionFactoryUser = CreateSessionFactory(_config);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
		}

		public static ISessionFactory GetSessionFactory()
		{
			// If a user's session has no factory yet, this falls back to the application-wide one.
			// For example, after only the startup Configure(), a new session returns the factory
			// built in Application_Start.
			return _sessionFactoryUser != null ? _sessionFactoryUser : _sessionFactoryApplication;
		}

		/// <summary>
		/// String de conexão (já descriptografada) do banco do framework configurado por último.
		/// </summary>
		public static string GetConnectionString()
		{
			// Falls back the same way as GetSessionFactory: a session without its own string gets
			// the application-wide one.
			return _connectionStringUser ?? _connectionStringApplication;
		}

		private static ISessionFactory CreateSessionFactory(Configuration config)
		{
			try
			{
				// The connection string is stored before the build, so it is updated even when
				// BuildSessionFactory throws.
				_connectionStringUser = DescriptografarConnectionString(config.GetProperty("connection.connection_string"));
				// Assigns the user/application slot here as well as returning the factory, so
				// callers that also assign the result store the same instance twice.
				return _sessionFactoryUser = Fluently.Configure(config)
					.Mappings(m => m.FluentMappings.AddFromAssemblyOf<FrameworkMVC.Classes.Formulario>())
					.ExposeConfiguration(c => c.SetProperty("connection.connection_string", DescriptografarConnectionString(c.GetProperty("connection.connection_string"))))
					.CurrentSessionContext("Web")
					.BuildSessionFactory();
			}
			catch (Exception ex)
			{
				// Reports the message at most two inner levels deep. For example, a configuration
				// exception wrapping a driver exception that wraps a socket error yields only the
				// socket error's message.
				throw new ApplicationException(ex.InnerException != null ? ex.InnerException.InnerException != null ? ex.InnerException.InnerException.Message : ex.InnerException.Message : ex.Message);
			}
		}

		public static ISessionFactory GetSessionFactoryDestino(FrameworkMVC.Classes.ConexaoBanco conexaoBanco)
		{
			lock (_sessionFactoryDestinoLock)
			{
				// Builds a new factory on every call, with the connection string supplied by
				// conexaoBanco instead of the one in _config. Every call overwrites the single
				// static field.
				_sessionFactoryDestino = Fluently.Configure(_config)
					.Mappings(m => m.FluentMappings.AddFromAssemblyOf<FrameworkMVC.Classes.Formulario>())
					.ExposeConfiguration(c => c.SetProperty("connection.connection_string", conexaoBanco.ConnectionString()))
					.CurrentSessionContext("Web")
					.BuildSessionFactory();
				return _sessionFactoryDestino;
			}
		}

		public static string CriptografarConnectionString(string connectionstring)
		{
			return connectionstring;
		}

		public static string DescriptografarConnectionString(string connectionString)
		{
			return connectionString;
		}
	}
}
