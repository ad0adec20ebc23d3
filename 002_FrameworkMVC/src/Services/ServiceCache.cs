/*
 * Keeps in-memory caches of forms, queries, HTML object types and menus, and serves each lookup
 * from a cache or from a repository built by RepoFactory. Forms, queries and HTML types live in
 * ASP.NET Application state, so all users share them, while menus live in the Session of the
 * current request. Forms and queries have two layers: "Novos" dictionaries filled through
 * AddFormulario/AddConsulta, which no Limpar or Clear method empties and which are checked before
 * the repository, and the ordinary caches, which hold what was loaded and can be cleared. Whether
 * any cache is consulted is decided by UsarCache, read from configuration once in the static
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Services
{
    public static class ServiceCache
    {
        private static bool _usarCache;
        /// <summary>
        /// Guards only the Formularios dictionary; the other dictionaries are read and written
        /// without a lock.
        /// </summary>
        private static readonly object _lockFormularios = new object();

        /// <summary>
        /// Runs once per AppDomain, on first use of the class, so it needs a live HttpContext with
        /// a Session at that moment. CacheMenus is created only in that first caller's Session; for
        /// any other session, Menus reads null until LimparCacheMenus or the setter stores a
        /// dictionary.
        /// </summary>
        static ServiceCache()
        {
            HttpContext.Current.Application["CacheFormularios"] = new Dictionary<string, Classes.Formulario>();
            HttpContext.Current.Application["CacheConsultas"] = new Dictionary<string,ConsultaSimples>();
            HttpContext.Current.Application["CacheObjetosHtml"] = new Dictionary<string, TipoObjetoHtml>();
            HttpContext.Current.Session["CacheMenus"] = new Dictionary<string, Classes.Menu>();
            HttpContext.Current.Application["CacheFormularioNovo"] = new Dictionary<string,Classes.Formulario>();
            HttpContext.Current.Application["CacheConsultaNova"] = new Dictionary<string, Classes.Consulta.ConsultaSimples>();
            UsarCache = MvcApplication.Configuracao.ParametrosSistema.UsarCache;
        }

        public static bool UsarCache { get { return _usarCache; } set { _usarCache = value; } }
        public static Dictionary<string, Classes.Formulario> FormulariosNovos { 
            get {
                var lista = HttpContext.Current.Application["CacheFormularioNovo"] as Dictionary<string, Classes.Formulario>;
                return lista; }
            set { HttpContext.Current.Application["CacheFormularioNovo"] = value; }
        }
        public static Dictionary<string, Classes.Consulta.ConsultaSimples> ConsultasNovas
        {
            get
            {
                var lista = HttpContext.Current.Application["CacheConsultaNova"] as Dictionary<string, Classes.Consulta.ConsultaSimples>;
                return lista;
            }
            set { HttpContext.Current.Application["CacheConsultaNova"] = value; }
        }


        public static Dictionary<string, Classes.Formulario> Formularios
        {
            get
            {
                var lista = HttpContext.Current.Application["CacheFormularios"] as Dictionary<string, Classes.Formulario>;
                return lista;
            }
            set { HttpContext.Current.Application["CacheFormularios"] = value; }
        }



        public static Dictionary<string, Classes.Consulta.ConsultaSimples> Consultas
        {
            get
            {
                var lista = HttpContext.Current.Application["CacheConsultas"] as Dictionary<string, ConsultaSimples>;
                return lista;
            }
            set { HttpContext.Current.Application["CacheConsultas"] = value; }
        }

        public static Dictionary<string, Classes.Menu> Menus
        {
            get
            {
                var lista = HttpContext.Current.Session["CacheMenus"] as Dictionary<string, Classes.Menu>;
                return lista;
            }
            set { HttpContext.Current.Session["CacheMenus"] = value; }
        }

        public static Dictionary<string, TipoObjetoHtml> ObjetosHtml
        {
            get
            {
                var lista = HttpContext.Current.Application["CacheObjetosHtml"] as Dictionary<string, TipoObjetoHtml>;
                return lista;
            }
            set { HttpContext.Current.Application["CacheObjetosHtml"] = value; }
        }


        /// <summary>
        /// Upserts by formulario.Id: an existing entry is replaced instead of Add throwing on the
        /// duplicate key. Entries stay for the application's life and take precedence over the
        /// repository in GetFormulario.
        /// </summary>
        public static void AddFormulario(Classes.Formulario formulario)
        {
            if(FormulariosNovos.ContainsKey(formulario.Id))
            {
                FormulariosNovos[formulario.Id] = formulario;
            }
            else
            {
                FormulariosNovos.Add(formulario.Id, formulario);
            }
        }
         /// <summary>
         /// An existing id is simply replaced. A new id first has each key field's CampoConsulta
         /// refreshed from the repository, keeping the old value when the repository returns null,
         /// then is added.
         /// </summary>
         public static void AddConsulta(ConsultaSimples consulta)
        {
             if (ConsultasNovas.ContainsKey(consulta.Id))
             {
                 ConsultasNovas[consulta.Id] = consulta;
             }
             else
             {
                 var repoConsulta = new RepoFactory().NewRepoConsulta();
                 CampoConsulta campoConsulta;
                 foreach (var campo in consulta.CamposChave)
                 {
                     campoConsulta = repoConsulta.GetCampoConsulta(consulta.Id, campo.CampoConsulta.IdCampo);
                     if(campoConsulta != null)
                     campo.CampoConsulta = repoConsulta.GetCampoConsulta(consulta.Id, campo.CampoConsulta.IdCampo);
                 }
                 ConsultasNovas.Add(consulta.Id, consulta);
             }
        }

        /// <summary>
        /// With caching on and formularioCshtml false, a hit returns the cached object. A miss
        /// tries FormulariosNovos, then the repository, loads triggers and stores the result.
        /// Otherwise the cache is skipped entirely and triggers are not loaded.
        /// </summary>
        public static Classes.Formulario GetFormulario(string idFormulario, bool formularioCshtml = false)
        {
            Classes.Formulario formulario = null;

            if (UsarCache && !formularioCshtml)
            {
                Classes.Formulario formularioCache;
                bool emCache;
                // The lock is held only for the lookup and, later, for the store, not for the
                // repository calls between them, so two threads missing the same id may both load
                // it.
                lock (_lockFormularios)
                {
                    emCache = Formularios.TryGetValue(idFormulario, out formularioCache);
                }
                if (emCache)
                {
                    formulario = formularioCache;
                }
                else
                {
                    formulario = GetFormularioNovo(idFormulario);
                    var repoFormulario = new RepoFactory().NewRepoFormulario();
                    if (formulario == null)
                    {
                        formulario = repoFormulario.GetFormulario(idFormulario);
                    }
                    if (formulario != null)
                    {
                        // Triggers replace ListaTriggers only when the repository returns a
                        // non-empty list; a null or empty result leaves the form's existing
                        // triggers untouched.
                        var triggers = repoFormulario.GetTriggers(formulario.Id);
                        if (triggers != null && triggers.Count > 0)
                        {
                            formulario.ListaTriggers.Clear();
                            formulario.ListaTriggers.AddRange(triggers);    
                        }
                    
                        lock (_lockFormularios)
                        {
                            // Indexer assignment rather than Add, so a concurrent thread that
                            // stored the same id first is overwritten instead of causing a
                            // duplicate-key exception.
                            Formularios[idFormulario] = formulario;
                        }
                    }
                }
            }
            else
            {
                formulario = GetFormularioNovo(idFormulario);
                if (formulario == null)
                {

                    var repoFormulario = new RepoFactory().NewRepoFormulario();

                    formulario = repoFormulario.GetFormulario(idFormulario);
                }
            }

            return formulario;
        }

        /// <summary>
        /// Returns null for a null id instead of passing it to ContainsKey.
        /// </summary>
        private static Classes.Formulario GetFormularioNovo(string idFormulario)
        {
                if (idFormulario != null && FormulariosNovos.ContainsKey(idFormulario))
                {
                    return FormulariosNovos[idFormulario];
                }
            return null;
            
        }

        /// <summary>
        /// Passing true bypasses the form cache, so the form comes from FormulariosNovos or the
        /// repository. Triggers are reloaded here only when caching is off; with caching on, the
        /// list returned is whatever that form already carries.
        /// </summary>
        public static IList<TriggerFormulario> GetTriggersFormulario(string idFormulario)
        {
            var formulario = ServiceCache.GetFormulario(idFormulario, true);
            // Checked before ListaTriggers is read below.
            IxviniaWebException.LancarSeNulo(formulario, "Formulário não pode ser nulo no service cache", formulario, "");
            if (!UsarCache)
            {
                var repoFormulario = new RepoFactory().NewRepoFormulario();
                var triggers = repoFormulario.GetTriggers(formulario.Id);
                if (triggers != null  && triggers.Count > 0)
                {
                    formulario.ListaTriggers.Clear();
                    formulario.ListaTriggers.AddRange(triggers);    
                }
            }
            return formulario.ListaTriggers;
        
        }

        /// <summary>
        /// Same lookup as GetTriggersFormulario but never reloads triggers, whatever UsarCache
        /// says.
        /// </summary>
        public static IList<TriggerFormulario> GetTriggersFormularioCshtml(string idFormulario)
        {
            var formulario = ServiceCache.GetFormulario(idFormulario, true);
            IxviniaWebException.LancarSeNulo(formulario, "Formulário não pode ser nulo no service cache", formulario, "");
            return formulario.ListaTriggers;

        }

        /// <summary>
        /// Without cache: ConsultasNovas, then the repository, with no key-field refresh. With
        /// cache: a hit is returned as stored; a miss goes through ConsultasNovas and the
        /// repository, then refreshes key fields and is cached. A null result is not cached, so the
        /// repository is queried again on every call for an unknown id.
        /// </summary>
        public static ConsultaSimples GetConsulta(string idConsulta)
        {
            ConsultaSimples consulta = null;
            if (!UsarCache)
            {
                consulta = GetConsultaNova(idConsulta);
                if(consulta == null)
                consulta = new RepoFactory().NewRepoConsulta().GetConsulta(idConsulta);
            }
            else
            {
                if (Consultas.ContainsKey(idConsulta))
                {
                    consulta = Consultas[idConsulta];
                }
                else
                {
                    consulta = GetConsultaNova(idConsulta);
                    var repoConsulta = new RepoFactory().NewRepoConsulta();
                    if (consulta == null)
                    {
                        consulta = repoConsulta.GetConsulta(idConsulta);
                    }
                    if (consulta != null)
                    {
                        CampoConsulta campoConsulta;
                        foreach (var campo in consulta.CamposChave)
                        {
                            // Each key field's CampoConsulta is replaced with the repository's
                            // version for this query, and kept as is when none is found.
                            campoConsulta = repoConsulta.GetCampoConsulta(idConsulta, campo.CampoConsulta.IdCampo);
                            if(campoConsulta != null)
                            campo.CampoConsulta = repoConsulta.GetCampoConsulta(idConsulta, campo.CampoConsulta.IdCampo);
                        }
                        // Add, not the indexer, and no lock around the ContainsKey check above.
                        Consultas.Add(idConsulta, consulta);
                    }
                }
            }
            return consulta;
        }
        private static ConsultaSimples GetConsultaNova(string idConsulta)
        {
            if (ConsultasNovas.ContainsKey(idConsulta))
            {
                return ConsultasNovas[idConsulta];
            }
            return null;
        }
        /// <summary>
        /// With cache, the repository is read only while the dictionary is empty, so a null or
        /// empty repository result means it is read again on the next call. The returned list is a
        /// new copy of the values each time.
        /// </summary>
        public static IList<TipoObjetoHtml> GetObjetosHtml()
        {
            if (UsarCache)
            {
                if (ObjetosHtml.Count == 0)
                {
                    var objetos = new RepoFactory().NewRepoTipoObjetoHtml().ObterobjetosPadraoFormulario();
                    if (objetos != null)
                    {
                        foreach (var tipoObjetoHtml in objetos)
                        {
                            // Keyed by Id; two repository objects with the same Id would make Add
                            // throw.
                            ObjetosHtml.Add(tipoObjetoHtml.Id, tipoObjetoHtml);
                        }
                    }
                }
                return ObjetosHtml.Values.ToList();
            }
            else
            {
                // Returned as the repository gives it, which may be null.
                var objetos = new RepoFactory().NewRepoTipoObjetoHtml().ObterobjetosPadraoFormulario();
                return objetos;
            }
        }

        /// <summary>
        /// Menus are per session and loaded for ConfigurationApplication.UsuarioAtual. With cache
        /// and no current user, the result is an empty list; without cache and no user, it is null.
        /// </summary>
        public static IList<Classes.Menu> GetMenus()
        {
            if (UsarCache)
            {
                // Filled once per session; if the first load finds no user or no menus, later
                // calls try again because Count is still 0.
                if (Menus.Count == 0)
                {
                    if (ConfigurationApplication.UsuarioAtual != null)
                    {
                        var menu = new RepoFactory().NewRepoMenu();
                        var menus = menu.ObterListaMenus(ConfigurationApplication.UsuarioAtual.IdUsuario);
                        if (menus != null)
                        {
                            foreach (var m in menus)
                            {
                                Menus.Add(m.Id, m);
                            }
                        }
                    }
                }
                return Menus.Values.ToList();
            }
            else
            {
                if (ConfigurationApplication.UsuarioAtual != null)
                {
                    var menu = new RepoFactory().NewRepoMenu();
                    var menus = menu.ObterListaMenus(ConfigurationApplication.UsuarioAtual.IdUsuario);
                    return menus;
                }
                return null;
            }
        }

        /// <summary>
        /// Always reads every menu from the repository, regardless of UsarCache and the session's
        /// menu cache.
        /// </summary>
        public static IList<Classes.Menu> GetTodosMenus()
        {
            
                var menu = new RepoFactory().NewRepoMenu();
                return menu.ObterListaTodosMenus();
        }
     

        /// <summary>
        /// Clears only loaded forms; entries added through AddFormulario remain and will be served
        /// again on the next miss.
        /// </summary>
        public static void LimparCacheFormularios()
        {
            lock (_lockFormularios)
            {
                Formularios.Clear();
            }
        }

        public static void LimparCacheConsultas()
        {
            Consultas.Clear();
        }
        public static void LimparCacheObjetosHtml()
        {
            ObjetosHtml.Clear();
        }
        /// <summary>
        /// Also repairs a Session that has no CacheMenus entry by creating an empty dictionary,
        /// which GetMenus can then fill.
        /// </summary>
        public static void LimparCacheMenus()
        {
            if (Menus == null)
            {
                Menus = new Dictionary<string, Classes.Menu>();
            }
            else
            {
                Menus.Clear();
            }
        }

        /// <summary>
        /// Removes one loaded form; a FormulariosNovos entry with the same id still wins on the
        /// next GetFormulario.
        /// </summary>
        public static void ClearCacheFormulario(string idFormulario)
        {
            lock (_lockFormularios)
            {
                if(Formularios.ContainsKey(idFormulario))
                    Formularios.Remove(idFormulario);
            }
        }
        
        /// <summary>
        /// Removes one cached query without the form lock; a ConsultasNovas entry with the same id
        /// is still returned afterwards.
        /// </summary>
        public static void ClearCacheConsulta(string idConsulta)
        {
            if (Consultas.ContainsKey(idConsulta))
                Consultas.Remove(idConsulta);
        }
    }
}
