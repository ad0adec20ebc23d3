/*
 * Builds the navigation menu a user may see, and stores group permissions for menus and report
 * layouts. Menus come from the application's configured menu tree
 * (MvcApplication.Configuracao.MenuAplicacao), copied into Menu objects. When that tree is null or
 * empty, they come from the fwMenu table through the NHibernate session instead. On construction
 * the class loads the ids of menus the current user (ConfigurationApplication.UsuarioAtual) may
 * reach and, as a side effect, sets that user's GrupoAcesso; BuscaMenuUsuario filters the
 * configured tree against those ids. Menu lists for the user are cached in the web session, while
 * group permission reads and writes run plain SQL through ExecutorConsultaSimples.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Configs;
using NHibernate;
using NHibernate.Transform;

namespace FrameworkMVC.Repositorio
{
    public class RepoMenu
    {
        /// <summary>
        /// Web session key under which both ObterListaMenus overloads cache their result; they
        /// share it, so whichever overload runs first in a session decides the list the other one
        /// returns.
        /// </summary>
        private const string _menu = "MenuUsuario";
        private const string _menuUsuarioMenu = "UsuarioMenu";
        /// <summary>
        /// NHibernate session used for HQL, mapped SQL queries, Get and SaveOrUpdate; the raw SQL
        /// methods build an ExecutorConsultaSimples from the connection string instead and are not
        /// handed this session.
        /// </summary>
        private readonly ISession _session;
        /// <summary>
        /// Menu ids the current user may reach, loaded once in the constructor; BuscaMenuUsuario
        /// reads it, so permission changes made after construction are not seen by this instance.
        /// </summary>
        private readonly UsuarioMenu _usuarioMenu;

        public RepoMenu(ISession session)
        {
            _session = session;
            // Runs a database query and overwrites
            // ConfigurationApplication.UsuarioAtual.GrupoAcesso when rows come back, so creating a
            // RepoMenu needs a current user to be set.
            _usuarioMenu = BuscaUsuarioMenu();
        }

        /// <summary>
        /// Copies a configured menu node and, recursively, all of its Items into Menu objects with
        /// no permission check; each child's IdMenuPai is its parent's Id, and callers pass
        /// string.Empty for the roots. Unlike BuscaMenuUsuario it copies AcaoCrud and leaves Atalho
        /// unset.
        /// </summary>
        public Menu BuscaMenu(MenuConfig menuConfig, string menuPai)
        {
            var menu = new Menu();
            menu.Id = menuConfig.Id;
            menu.Nome = menuConfig.Nome;
            menu.Link = menuConfig.Link;
            menu.EhLinkExterno = menuConfig.EhLinkExterno;
            menu.Ordem = menuConfig.Ordem;
            menu.AcaoCrud = menuConfig.AcaoCrud;
            menu.IdMenuPai = menuPai;

            if ((menuConfig.Items != null) && (menuConfig.Items.Count > 0))
            {
                foreach (var item in menuConfig.Items)
                {
                    menu.AdicionarMenuFilho(BuscaMenu(item, menuConfig.Id));
                }
            }

            return menu;
        }

        /// <summary>
        /// Returns the menu ids granted to the current user, one entry per query row, so a menu
        /// granted both directly and by a group, or by two groups, appears more than once. The
        /// first half of the union takes direct grants (FlagAcesso = 1) tagged with the marker
        /// group 99999; the second takes the menus of every group of the user, except menus having
        /// any direct row for that user. Example: a direct row for A with flag 0 plus a group
        /// granting A yields no A.
        /// </summary>
        public UsuarioMenu BuscaUsuarioMenu()
        {
            var menusAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            menusAux.Clear();
            //Menus pertencentes as permissões diretas na tela de usuário
            menusAux.Append(" select IdMenu, 99999 IdPerfilGrupo from fwPerfilUsuario where IdUsuario = @IdUsuario And FlagAcesso = 1");
            menusAux.Append(" union all");
            //Menus dos grupos do Usuário (Aqui podemos ter conflito de permissões, pois dois grupos poderiam dar permissões distintas para um mesmo menu)
            menusAux.Append(" select pgm.IdMenu, upg.IdPerfilGrupo from fwUsuarioPerfilGrupo upg left join fwPerfilGrupoMenu pgm on (upg.IdPerfilGrupo = pgm.IdPerfilGrupo");
            menusAux.Append("   and not exists (select 1 from fwPerfilUsuario pu where pu.IdUsuario = @IdUsuario and pu.IdMenu = pgm.IdMenu))");
            menusAux.Append(" where upg.IdUsuario = @IdUsuario");
            parametros.Add("IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario);

            var c = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
            var dt = c.Executar(menusAux.ToString(), parametros);

            var usuarioMenu = new UsuarioMenu();

            if ((dt != null) && (dt.Rows.Count > 0))
            {
                //As permissões diretas trazem 99999, então vamos setar com o primeiro registro vindo de um grupo
                var linhaGrupo = dt.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["IdPerfilGrupo"]) != 99999) ?? dt.Rows[0];
                ConfigurationApplication.UsuarioAtual.GrupoAcesso = Convert.ToInt32(linhaGrupo["IdPerfilGrupo"]);

                foreach (DataRow dataRow in dt.Rows)
                {
                    // Column 0 is IdMenu in both halves of the union.
                    usuarioMenu.Itens.Add(dataRow.ItemArray[0].ToString());

                }
            }

            return usuarioMenu;
        }


        /// <summary>
        /// Like BuscaMenu, but keeps a node only if its Id is in _usuarioMenu.Itens (ordinal,
        /// case-sensitive comparison), otherwise returning null. A rejected parent drops its whole
        /// subtree even when its children are granted, and a rejected child's null result is handed
        /// to AdicionarMenuFilho as it is. Copies Atalho but not AcaoCrud.
        /// </summary>
        public Menu BuscaMenuUsuario(MenuConfig menuConfig, string menuPai)
        {
            bool existe = false;

            foreach (var item in _usuarioMenu.Itens)
            {
                if (item == menuConfig.Id)
                {
                    existe = true;
                    break;
                }

            }

            if (existe)
            {
                var menu = new Menu();
                menu.Id = menuConfig.Id;
                menu.Nome = menuConfig.Nome;
                menu.Link = menuConfig.Link;
                menu.EhLinkExterno = menuConfig.EhLinkExterno;
                menu.Ordem = menuConfig.Ordem;
                menu.IdMenuPai = menuPai;
                menu.Atalho = menuConfig.Atalho;

                if ((menuConfig.Items != null) && (menuConfig.Items.Count > 0))
                {
                    foreach (var item in menuConfig.Items)
                    {
                        menu.AdicionarMenuFilho(BuscaMenuUsuario(item, menuConfig.Id));
                    }
                }

                return menu;
            }

            return null;
        }

        /// <summary>
        /// Returns every menu without a user filter, built once per web session and then read back
        /// from HttpContext.Current.Session, so it needs an HTTP request with session state.
        /// </summary>
        public IList<Menu> ObterListaMenus()
        {
            if (HttpContext.Current.Session[_menu] == null)
            {
                if ((MvcApplication.Configuracao.MenuAplicacao == null) || (MvcApplication.Configuracao.MenuAplicacao.Count == 0))
                {
                    // The join fetch loads each menu's ListaFilhos in the same query, which
                    // repeats a parent once per child; DistinctRootEntityResultTransformer
                    // collapses those repeats to one Menu each. Every row of fwMenu, child or
                    // root, is a member of this flat list.
                    var query = _session.CreateQuery("select m from Menu m left join fetch m.ListaFilhos")
                    .SetResultTransformer(new DistinctRootEntityResultTransformer());

                    var menu = query.List<Menu>();
                    HttpContext.Current.Session[_menu] = menu;
                }
                else
                {
                    // Configured branch: the whole tree without permission filtering, with roots
                    // given an empty parent id.
                    HttpContext.Current.Session[_menu] = MvcApplication.Configuracao.MenuAplicacao.Select(menuConfig => BuscaMenu(menuConfig, string.Empty)).ToList();
                }
            }

            return HttpContext.Current.Session[_menu] as IList<Menu>;
        }

        /// <summary>
        /// Returns the menus granted to idUsuario, cached per web session under the same key as the
        /// parameterless overload. idUsuario is used only by the database branch; the configured
        /// branch filters by the user loaded in the constructor.
        /// </summary>
        public IList<Menu> ObterListaMenus(int idUsuario)
        {
            if (HttpContext.Current.Session[_menu] == null)
            {
                if ((MvcApplication.Configuracao.MenuAplicacao == null) || (MvcApplication.Configuracao.MenuAplicacao.Count == 0))
                {
                    var menusAux = new StringBuilder();
                    menusAux.Clear();
                    // Collects menus reachable through the user's direct rows or group rows; the
                    // left joins let either path be empty, and the IdMenu not null test drops rows
                    // where neither gives a menu. The exists pair keeps a menu when the user has
                    // no direct row for it, or a direct row with FlagAcesso = 1, so a direct row
                    // for B with flag 0 removes B even when a group grants it.
                    menusAux.Append("select distinct m.* from fwUsuario u");
                    menusAux.Append("  left join fwPerfilUsuario pu on (pu.IdUsuario = u.IdUsuario)");
                    menusAux.Append("  left join fwUsuarioPerfilGrupo upg on (upg.IdUsuario = u.IdUsuario)");
                    menusAux.Append("  left join fwPerfilGrupo pg on (pg.IdPerfilGrupo = upg.IdPerfilGrupo)");
                    menusAux.Append("  left join fwPerfilGrupoMenu pgm on (pgm.IdPerfilGrupo = pg.IdPerfilGrupo)");
                    menusAux.Append("  left join fwMenu m on (m.IdMenu = pgm.IdMenu or m.IdMenu = pu.IdMenu)");
                    // NHibernate named parameter syntax (:idUsuario), unlike the @ parameters
                    // passed to ExecutorConsultaSimples.
                    menusAux.Append("where u.IdUsuario = :idUsuario");
                    menusAux.Append(" and m.IdMenu is not null");
                    menusAux.Append("  and (not exists (select top 1 1 ");
                    menusAux.Append("                  from fwPerfilUsuario pu ");
                    menusAux.Append("                  where pu.IdMenu = m.IdMenu ");
                    menusAux.Append("                    and pu.IdUsuario = u.IdUsuario)");
                    menusAux.Append("       or exists (select top 1 1 ");
                    menusAux.Append("                  from fwPerfilUsuario pu ");
                    menusAux.Append("                  where pu.IdMenu = m.IdMenu ");
                    menusAux.Append("                    and pu.IdUsuario = u.IdUsuario");
                    menusAux.Append("                    and pu.FlagAcesso = 1))");

                    var consulta = _session.CreateSQLQuery(menusAux.ToString());
                    // AddEntity maps the m.* columns onto Menu, so the select has to keep
                    // returning every mapped column of fwMenu.
                    var menus = consulta.AddEntity("m", typeof(Menu)).SetParameter("idUsuario", idUsuario).List<Menu>();

                    HttpContext.Current.Session[_menu] = menus;
                }
                else
                {
                    // Roots the user cannot reach come back null from BuscaMenuUsuario and are
                    // filtered out here.
                    HttpContext.Current.Session[_menu] = MvcApplication.Configuracao.MenuAplicacao.Select(menuConfig => BuscaMenuUsuario(menuConfig, string.Empty))
                        .Where(x => x != null).ToList();
                }
            }

            return HttpContext.Current.Session[_menu] as IList<Menu>;
        }

        /// <summary>
        /// Returns the distinct menu ids assigned to a group, or an empty list when the query
        /// returns null or no rows.
        /// </summary>
        public List<string> ObterListaMenusGrupo(int idGrupo)
        {
            var result = new List<string>();

            var relatorioAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            relatorioAux.Clear();

            relatorioAux.Append("select distinct pgm.IdMenu from fwPerfilGrupoMenu pgm ");
            relatorioAux.Append("where pgm.IdPerfilGrupo = @IdPerfilGrupo");
            parametros.Add("IdPerfilGrupo", idGrupo);

            var executorConsulta = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            var dt = executorConsulta.Executar(relatorioAux.ToString(), parametros);

            if ((dt != null) && (dt.Rows.Count > 0))
            {
                result.AddRange(from DataRow row in dt.Rows select Convert.ToString(row["IdMenu"]));
            }

            return result;

        }

        /// <summary>
        /// Returns the report layouts assigned to a group as keys of the form
        /// IdRelatorio___IdLayout; report R1 with layout L2 gives R1___L2, the format
        /// SetPermissaoGrupoRelatorio splits back. The WHERE on b.IdPerfilGrupo discards layouts
        /// without a matching group row, so only this group's layouts remain.
        /// </summary>
        public List<string> ObterListaRelatorioGrupo(int idGrupo)
        {
            var result = new List<string>();

            var relatorioAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            relatorioAux.Clear();

            relatorioAux.AppendLine("   select distinct a.IdRelatorio + '___' + a.IdLayout IdRelatorioLayout  ");
            relatorioAux.AppendLine("   from fwRelatorioLayout a left join fwPerfilGrupoRelatorio b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) ");
            relatorioAux.AppendLine("   Where b.IdPerfilGrupo = @IdPerfilGrupo");
            parametros.Add("IdPerfilGrupo", idGrupo);
            
            var executorConsulta = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            var dt = executorConsulta.Executar(relatorioAux.ToString(), parametros);

            if ((dt != null) && (dt.Rows.Count > 0))
            {
                result.AddRange(from DataRow row in dt.Rows select Convert.ToString(row["IdRelatorioLayout"]));
            }

            return result;

        }

        /// <summary>
        /// Same as ObterListaRelatorioGrupo for the dynamic report tables, with the key format read
        /// by SetPermissaoGrupoRelatorioDinamico.
        /// </summary>
        public List<string> ObterListaRelatorioDinamicoGrupo(int idGrupo)
        {
            var result = new List<string>();

            var relatorioAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            relatorioAux.Clear();

            relatorioAux.AppendLine("   select distinct a.IdRelatorio + '___' + a.IdLayout IdRelatorioLayout  ");
            relatorioAux.AppendLine("   from fwRelatorioDinamicoLayout a left join fwPerfilGrupoRelatorioDinamico b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) ");
            relatorioAux.AppendLine("   Where b.IdPerfilGrupo = @IdPerfilGrupo");
            parametros.Add("IdPerfilGrupo", idGrupo);

            var executorConsulta = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            var dt = executorConsulta.Executar(relatorioAux.ToString(), parametros);

            if ((dt != null) && (dt.Rows.Count > 0))
            {
                result.AddRange(from DataRow row in dt.Rows select Convert.ToString(row["IdRelatorioLayout"]));
            }

            return result;
        }

        /// <summary>
        /// Returns all menus of the application, unfiltered and uncached, so each call queries the
        /// database again or rebuilds the configured tree.
        /// </summary>
        public IList<Menu> ObterListaTodosMenus()
        {
            IList<Menu> menus;
            if ((MvcApplication.Configuracao.MenuAplicacao == null) || (MvcApplication.Configuracao.MenuAplicacao.Count == 0))
            {
                var menusAux = new StringBuilder();
                menusAux.Clear();
                menusAux.Append("select distinct m.* from fwMenu m ");

                var consulta = _session.CreateSQLQuery(menusAux.ToString());
                menus = consulta.AddEntity("m", typeof(Menu)).List<Menu>();
            }
            else
            {
                menus = MvcApplication.Configuracao.MenuAplicacao.Select(menuConfig => BuscaMenu(menuConfig, string.Empty)).ToList();
            }

            return menus;
        }


        internal Menu GetMenu(string idMenu)
        {
            // Session.Get returns null when no menu has this id.
            var menu = _session.Get<Menu>(idMenu);
            return menu;
        }

        /// <summary>
        /// Saves or updates the menu in its own transaction; on any exception the transaction is
        /// rolled back if it was started, and the exception is rethrown with its original stack.
        /// </summary>
        internal void SaveMenu(Menu menuBanco)
        {
            ITransaction transaction = null;
            try
            {
                transaction = _session.BeginTransaction();

                _session.SaveOrUpdate(menuBanco);
                transaction.Commit();
            }
            catch (Exception)
            {
                if (transaction != null) transaction.Rollback();
                throw;
            }
        }

        public void SetPermissaoGrupo(int idPerfilGrupo, Dictionary<string, int> menus)
        {
            var menusAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();

            menusAux.Clear();
            menusAux.Append("Insert into fwPerfilGrupoMenu(IdPerfilGrupo, IdMenu)");
            menusAux.Append("Select @IdPerfilGrupo, @IdMenu ");
            menusAux.Append("Where @Selecionado = 1 ");
            menusAux.Append("  and not exists(Select * from fwPerfilGrupoMenu aux ");
            menusAux.Append("                   where aux.IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("                     and aux.IdMenu = @IdMenu) ");
            menusAux.Append("Delete fwPerfilGrupoMenu ");
            menusAux.Append("where IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("  and IdMenu = @IdMenu ");
            menusAux.Append("  and @Selecionado = 0    ");

            var c = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            foreach (var item in menus)
            {
                // The one dictionary is reused for every entry, so it is cleared before the
                // parameters are added again.
                parametros.Clear();
                parametros.Add("IdPerfilGrupo", idPerfilGrupo);
                parametros.Add("IdMenu", item.Key);
                parametros.Add("Selecionado", item.Value);
                c.Executar(menusAux.ToString(), parametros);
            }
        }

        /// <summary>
        /// Same grant and revoke rules as SetPermissaoGrupo, but each key names a report layout in
        /// the IdRelatorio___IdLayout format returned by ObterListaRelatorioGrupo.
        /// </summary>
        public void SetPermissaoGrupoRelatorio(int idPerfilGrupo, Dictionary<string, int> menus)
        {
            var menusAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();

            menusAux.Clear();
            menusAux.Append("Insert into fwPerfilGrupoRelatorio(IdPerfilGrupo, IdRelatorio, IdLayout)");
            menusAux.Append("Select @IdPerfilGrupo, @IdRelatorio, @IdLayout ");
            menusAux.Append("Where @Selecionado = 1 ");
            menusAux.Append("  and not exists(Select * from fwPerfilGrupoRelatorio aux ");
            menusAux.Append("                   where aux.IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("                     and aux.IdRelatorio = @IdRelatorio ");
            menusAux.Append("                     and aux.IdLayout = @IdLayout) ");
            menusAux.Append("Delete fwPerfilGrupoRelatorio ");
            menusAux.Append("where IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("  and IdRelatorio = @IdRelatorio ");
            menusAux.Append("  and IdLayout = @IdLayout ");
            menusAux.Append("  and @Selecionado = 0    ");

            var c = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            foreach (var item in menus)
            {
                // Turns the key into its two ids: R1___L2 becomes R1;L2 and then R1 and L2. A key
                // without ___ gives a single part, and aux[1] then throws
                // IndexOutOfRangeException; a ';' inside an id would split it into more parts.
                var aux = item.Key.Replace(@"___", ";").Split(Convert.ToChar(';'));

                parametros.Clear();
                parametros.Add("IdPerfilGrupo", idPerfilGrupo);
                parametros.Add("IdRelatorio", aux[0]);
                parametros.Add("IdLayout", aux[1]);
                parametros.Add("Selecionado", item.Value);
                c.Executar(menusAux.ToString(), parametros);
            }
        }

        /// <summary>
        /// Dynamic report counterpart of SetPermissaoGrupoRelatorio, writing
        /// fwPerfilGrupoRelatorioDinamico with the same key format and rules.
        /// </summary>
        public void SetPermissaoGrupoRelatorioDinamico(int idPerfilGrupo, Dictionary<string, int> menus)
        {
            var menusAux = new StringBuilder();
            var parametros = new Dictionary<string, object>();

            menusAux.Clear();
            menusAux.Append("Insert into fwPerfilGrupoRelatorioDinamico(IdPerfilGrupo, IdRelatorio, IdLayout)");
            menusAux.Append("Select @IdPerfilGrupo, @IdRelatorio, @IdLayout ");
            menusAux.Append("Where @Selecionado = 1 ");
            menusAux.Append("  and not exists(Select * from fwPerfilGrupoRelatorioDinamico aux ");
            menusAux.Append("                   where aux.IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("                     and aux.IdRelatorio = @IdRelatorio ");
            menusAux.Append("                     and aux.IdLayout = @IdLayout) ");
            menusAux.Append("Delete fwPerfilGrupoRelatorioDinamico ");
            menusAux.Append("where IdPerfilGrupo = @IdPerfilGrupo ");
            menusAux.Append("  and IdRelatorio = @IdRelatorio ");
            menusAux.Append("  and IdLayout = @IdLayout ");
            menusAux.Append("  and @Selecionado = 0    ");

            var c = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

            foreach (var item in menus)
            {
                // Same key split as in SetPermissaoGrupoRelatorio, with the same failure on a key
                // lacking ___.
                var aux = item.Key.Replace(@"___", ";").Split(Convert.ToChar(';'));

                parametros.Clear();
                parametros.Add("IdPerfilGrupo", idPerfilGrupo);
                parametros.Add("IdRelatorio", aux[0]);
                parametros.Add("IdLayout", aux[1]);
                parametros.Add("Selecionado", item.Value);
                c.Executar(menusAux.ToString(), parametros);
            }

        }
    }
}
