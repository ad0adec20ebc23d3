/*
 * Keeps, per program, a list of configurable permissions and a list of CRUD-action permissions,
 * and fills in their values from what RepoAcesso has stored for a program and profile group.
 * Entries are registered through the Add methods into the two lists that the public constructor
 * creates. The GetValoresBanco methods then write each stored value, or the registered default,
 * into ValorBanco on those same entries. Static helpers find permission classes by reflection,
 * read menu trees from ServiceCache, and pass group menu and report permissions to and from the
 * menu repository. GetMenu searches a menu tree depth-first and decides whether a program gets
 * CRUD entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;

namespace FrameworkMVC.Classes
{
    public class AcessoPrograma
    {
        // ReSharper disable once InconsistentNaming
        private int _Empresa;

        /// <summary>
        /// The public constructor sets this from the current company; the protected constructor
        /// sets it from its argument.
        /// </summary>
        public int Empresa
        {
            get { return _Empresa; }
            set { _Empresa = value; }
        }

        // ReSharper disable once InconsistentNaming
        private List<Permissao> _Permissoes;

        /// <summary>
        /// The Add methods append straight to this list without checking for an existing Nome.
        /// Lookups use FirstOrDefault, so the first entry registered under a name is the one whose
        /// default is used.
        /// </summary>
        private List<Permissao> Permissoes
        {
            get { return _Permissoes; }
            set { _Permissoes = value; }
        }

        /// <summary>
        /// Each read builds a new list that holds the same Permissao objects. Changes to an item,
        /// as GetValoresBanco makes, reach the registered entry, but adding to or removing from the
        /// returned list does not. It yields an empty list when the backing list was never created.
        /// </summary>
        public List<Permissao> PermissoesAcesso => Permissoes != null ? Permissoes.ToList() : new List<Permissao>();

        // ReSharper disable once InconsistentNaming
        private List<PermissaoCrud> _PermissoesCrud;

        private List<PermissaoCrud> PermissoesCrud
        {
            get { return _PermissoesCrud; }
            set { _PermissoesCrud = value; }
        }

        public List<PermissaoCrud> PermissoesCrudAcesso => PermissoesCrud != null ? PermissoesCrud.ToList() : new List<PermissaoCrud>();
        /// <summary>
        /// The bool default is boxed into ValorPadrao, and GetValueBoolean later reads it back with
        /// Convert.ToBoolean.
        /// </summary>
        public void AddPermissaoBoolean(string nome, string descricao, bool valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Boolean;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        public void AddPermissaoString(string nome, string descricao, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.String;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// The choices go into Valores, and the default is kept as a plain string.
        /// </summary>
        public void AddPermissaoLista(string nome, string descricao, Dictionary<string, object> valores, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Lista;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.Valores = valores;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// The option texts go into ListaMultipla rather than Valores.
        /// </summary>
        public void AddPermissaoListaMultipla(string nome, string descricao, List<string> valores, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.ListaMultipla;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ListaMultipla = valores;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// The select text is only stored in Select; nothing in this class runs it.
        /// </summary>
        public void AddPermissaoListaSelect(string nome, string descricao, string select, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.ListaSelect;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.Select = select;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        public void AddPermissaoConsulta(string nome, string descricao, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Consulta;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        public void AddPermissaoInt(string nome, string descricao, int valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Int;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// The default is boxed as a double.
        /// </summary>
        public void AddPermissaoDecimal(string nome, string descricao, double valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Decimal;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// When nothing is stored for this entry, GetValoresBanco turns the DateTime default into
        /// text in "dd/MM/yyyy" form.
        /// </summary>
        public void AddPermissaoData(string nome, string descricao, DateTime valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Data;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        public void AddPermissaoRelatorio(string nome, string descricao, string valorPadrao, string help, EnumTipoPermissao tipoPermissao = EnumTipoPermissao.Permissao)
        {
            var propriedade = new Permissao();
            propriedade.Tipo = EnumTipoPropriedade.Relatorio;
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ValorPadrao = valorPadrao;
            propriedade.Help = help;
            propriedade.TipoPermissao = tipoPermissao;
            Permissoes.Add(propriedade);
        }

        /// <summary>
        /// Registers a Detail-form CRUD entry with three fixed action labels and a default of
        /// "111", which has one character per label. It differs from AddPermissaoCrudPrincipal only
        /// in TipoFormulario.
        /// </summary>
        public void AddPermissaoCrud(string nome, string descricao, string help, string idFormulario)
        {
            var propriedade = new PermissaoCrud();
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ListaMultipla = new List<string>() { "Novo Registro", "Alterar Registro", "Excluir Registro" };
            propriedade.ValorPadrao = "111";
            propriedade.Help = help;
            propriedade.IdFormulario = idFormulario;
            propriedade.TipoFormulario = EnumTipoFormulario.Detail;
            PermissoesCrud.Add(propriedade);
        }

        /// <summary>
        /// SetPermissaoCrud is the only caller; this variant marks the entry as the Principal form.
        /// </summary>
        private void AddPermissaoCrudPrincipal(string nome, string descricao, string help, string idFormulario)
        {
            var propriedade = new PermissaoCrud();
            propriedade.Nome = nome;
            propriedade.Descricao = descricao;
            propriedade.ListaMultipla = new List<string>() { "Novo Registro", "Alterar Registro", "Excluir Registro" };
            propriedade.ValorPadrao = "111";
            propriedade.Help = help;
            propriedade.IdFormulario = idFormulario;
            propriedade.TipoFormulario = EnumTipoFormulario.Principal;
            PermissoesCrud.Add(propriedade);
        }

        /// <summary>
        /// Makes one repository call that returns every stored property of the program and group as
        /// a name-to-value map, then updates each registered item in place. For example, with
        /// stored {"X": "True"} and entries X and Y, X gets "True" and FlagGravadoBanco set, while
        /// Y keeps its default and the flag is cleared.
        /// </summary>
        public List<Permissao> GetValoresBanco(int idPerfilGrupo, string programa)
        {
            RepoAcesso repoAcesso = new RepoAcesso();
            Dictionary<string, object> d = repoAcesso.BuscaTodasPropriedade(programa, idPerfilGrupo);
            foreach (Permissao item in PermissoesAcesso)
            {
                item.FlagGravadoBanco = d.ContainsKey(item.Nome);
                if (item.Tipo == EnumTipoPropriedade.Data)
                {
                    // The conditional operator puts the ToString call only on the fallback side,
                    // so a stored value passes through unformatted. A missing default that is not
                    // a DateTime becomes default(DateTime), the minimum date value, before
                    // formatting.
                    item.ValorBanco = d.ContainsKey(item.Nome) ? d[item.Nome] : (item.ValorPadrao is DateTime ? (DateTime)item.ValorPadrao : default(DateTime)).ToString("dd/MM/yyyy");
                }
                else
                    if (item.Tipo == EnumTipoPropriedade.Boolean)
                {
                    // The stored value is passed through with whatever type the repository
                    // returned, and the fallback stays the boxed bool.
                    item.ValorBanco = d.ContainsKey(item.Nome) ? d[item.Nome] : item.ValorPadrao;
                }
                else
                {
                    item.ValorBanco = d.ContainsKey(item.Nome) ? d[item.Nome] : item.ValorPadrao;
                }
            }
            // Returns a new list that holds the entries just updated.
            return PermissoesAcesso;
        }

        /// <summary>
        /// Uses the same name-to-value lookup as GetValoresBanco, with no formatting by type. A
        /// CRUD entry and a plain permission with the same Nome therefore read the same stored
        /// value.
        /// </summary>
        public List<PermissaoCrud> GetValoresBancoCrud(int idPerfilGrupo, string programa)
        {
            RepoAcesso repoAcesso = new RepoAcesso();
            Dictionary<string, object> d = repoAcesso.BuscaTodasPropriedade(programa, idPerfilGrupo);
            foreach (PermissaoCrud item in PermissoesCrudAcesso)
            {
                item.FlagGravadoBanco = d.ContainsKey(item.Nome);
                item.ValorBanco = d.ContainsKey(item.Nome) ? d[item.Nome] : item.ValorPadrao;
            }
            return PermissoesCrudAcesso;
        }

        /// <summary>
        /// Builds new PermissaoCrud objects from the repository rows instead of using the
        /// registered CrudPermissoes list; those objects leave Nome unset.
        /// </summary>
        public List<PermissaoCrud> GetValoresBancoCrudFormulario(int idPerfilGrupo, string programa)
        {
            RepoAcesso repoAcesso = new RepoAcesso();
            System.Data.DataTable d = repoAcesso.BuscaTodasPropriedadeFormulario(programa, idPerfilGrupo);
            List<PermissaoCrud> lst = new List<PermissaoCrud>();
            PermissaoCrud item;
            if (d.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in d.Rows)
                {
                    item = new PermissaoCrud();
                    item.IdFormulario = Convert.ToString(row["IdFormulario"]);

                    // Each character of Valor becomes its own list entry, so "101" becomes "1",
                    // "0", "1". Here ListaMultipla holds flag characters, not the action labels
                    // that AddPermissaoCrud stores.
                    string valor = Convert.ToString(row["Valor"]);
                    char[] ch = valor.ToCharArray();
                    item.ValorBanco = Convert.ToString(row["Valor"]);
                    // The default is always "111", whatever length the stored string has.
                    item.ValorPadrao = "111";

                    item.ListaMultipla = new List<string>();
                    foreach (char ch2 in ch)
                    {
                        item.ListaMultipla.Add(Convert.ToString(ch2));

                    }
                    lst.Add(item);
                }


            }
            else
            {
                // When nothing is stored, the program still gets a full-access entry if any menu
                // tree holds a node whose Id equals programa and that node has AcaoCrud set.
                List<MenuDto> TodosProgramasAcesso = GetTodosProgramasAcesso();
                MenuDto menu = null;
                foreach (MenuDto value in TodosProgramasAcesso)
                {
                    menu = GetMenu(value, programa);
                    // A match without AcaoCrud does not end the loop, so a match under a later
                    // root can still count.
                    if (menu != null && menu.AcaoCrud)
                    {
                        // The loop breaks after this item, so at most one item is added. If no
                        // menu qualifies, the method returns an empty list.
                        item = new PermissaoCrud();
                        item.IdFormulario = programa;
                        item.ValorBanco = "111";
                        item.ValorPadrao = "111";
                        item.ListaMultipla = new List<string>();
                        item.ListaMultipla.Add("1");
                        item.ListaMultipla.Add("1");
                        item.ListaMultipla.Add("1");
                        lst.Add(item);
                        break;
                    }
                }
            }

            return lst;

        }

        public bool ExisteAcessoPrograma(int idPerfilGrupo, string programa)
        {
            RepoAcesso repoAcesso = new RepoAcesso();
            return repoAcesso.ExisteAcessoPrograma(idPerfilGrupo, programa);
        }

        /// <summary>
        /// Reads the current company once, so Empresa keeps that value for the life of the
        /// instance. Creating both lists here is what lets the Add methods append.
        /// </summary>
        public AcessoPrograma()
        {
            Empresa = ConfigurationApplication.EmpresaAtual.IdEmpresa;
            Permissoes = new List<Permissao>();
            PermissoesCrud = new List<PermissaoCrud>();
        }

        /// <summary>
        /// Leaves both permission lists unset, so the Acesso properties return empty lists, and the
        /// Add methods need lists created by the public constructor.
        /// </summary>
        protected AcessoPrograma(int idEmpresa)
        {
            Empresa = idEmpresa;
        }

        public static Dictionary<string, string> GetProgramasAcesso(Type t)
        {
            // Only direct subclasses match, because BaseType is compared exactly, so deeper
            // descendants are left out. Key and value are both the simple class name. Two matching
            // classes with the same name in different namespaces make ToDictionary throw
            // ArgumentException.
            var tiposAcesso = t.Assembly.GetTypes().Where(x => x.BaseType == typeof(AcessoPrograma)).ToList();
            return tiposAcesso.ToDictionary(item => item.Name, item => item.Name);
        }

        /// <summary>
        /// Maps the menus from ServiceCache.GetMenus through MenuDto.GetDto. SetPermissaoCrud and
        /// the CRUD form lookup search the GetTodosProgramasAcesso list instead.
        /// </summary>
        public static List<MenuDto> GetProgramasAcesso()
        {
            IList<Menu> itens = ServiceCache.GetMenus();
            return itens.Select(MenuDto.GetDto).ToList();
        }

        /// <summary>
        /// Like the two methods after it, this creates a new menu repository through RepoFactory on
        /// every call and returns its list unchanged.
        /// </summary>
        public static List<string> GetListaMenuGrupo(int idGrupo)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            return repoMenu.ObterListaMenusGrupo(idGrupo);
        }

        public static List<string> GetListaRelatorioGrupo(int idGrupo)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            return repoMenu.ObterListaRelatorioGrupo(idGrupo);
        }

        public static List<string> GetListaRelatorioDinamicoGrupo(int idGrupo)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            return repoMenu.ObterListaRelatorioDinamicoGrupo(idGrupo);
        }

        public static System.Collections.Generic.List<MenuDto> GetTodosProgramasAcesso()
        {
            IList<Menu> itens = ServiceCache.GetTodosMenus();
            return itens.Select(MenuDto.GetDto).ToList();
        }

        public static Type GetPrograma(Type t, string programa)
        {
            // Matching ignores letter case because both names are upper-cased, so "acessox" finds
            // a direct subclass named AcessoX. When no class matches, the base type is returned,
            // so callers always get a type back.
            var tiposAcesso = t.Assembly.GetTypes().FirstOrDefault(x => x.BaseType == typeof(AcessoPrograma) && x.Name.ToUpper() == programa.ToUpper());
            return tiposAcesso ?? typeof(AcessoPrograma);
        }
        /// <summary>
        /// The stored-value key is the runtime class name, so a subclass instance reads its own
        /// program's values. A stored string wins and must be text Convert.ToBoolean accepts, such
        /// as "True" or "false"; otherwise it throws FormatException. With nothing stored and no
        /// registered entry, the result is false.
        /// </summary>
        public bool GetValueBoolean(string propriedade)
        {
            var propriedade1 = propriedade;
            RepoAcesso repoAcesso = new RepoAcesso();
            Permissao valorDefault = PermissoesAcesso.FirstOrDefault(x => x.Nome == propriedade1);

            string valorBanco = repoAcesso.BuscaValorPropriedade(GetType().Name, propriedade1);
            if (valorBanco != null)
                return Convert.ToBoolean(valorBanco);
            return valorDefault != null && Convert.ToBoolean(valorDefault.ValorPadrao);
        }

        /// <summary>
        /// A stored string wins. Otherwise the registered default is turned into text, so an
        /// AddPermissaoInt default of 5 returns "5".
        /// </summary>
        public string GetValueString(string propriedade)
        {
            var propriedade1 = propriedade;
            RepoAcesso repoAcesso = new RepoAcesso();
            Permissao valorDefault = PermissoesAcesso.FirstOrDefault(x => x.Nome == propriedade1);

            string valorBanco = repoAcesso.BuscaValorPropriedade(GetType().Name, propriedade1);

            return valorBanco ?? valorDefault.ValorPadrao.ToString();
        }

        /// <summary>
        /// This overload takes the program name explicitly, does not consult registered defaults,
        /// and returns an empty string when nothing is stored.
        /// </summary>
        public string GetValueString(string programa, string propriedade)
        {
            RepoAcesso repoAcesso = new RepoAcesso();

            string valorBanco = repoAcesso.BuscaValorPropriedade(programa, propriedade);
            return valorBanco ?? string.Empty;
        }

        /// <summary>
        /// Passes the whole map to the menu repository in one call; the repository decides what
        /// each int value means.
        /// </summary>
        public static void SetPermissaoGrupo(int idPerfilGrupo, Dictionary<string, int> menus)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            repoMenu.SetPermissaoGrupo(idPerfilGrupo, menus);
        }
        public static void SetPermissaoGrupoRelatorio(int idPerfilGrupo, Dictionary<string, int> relatorios)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            repoMenu.SetPermissaoGrupoRelatorio(idPerfilGrupo, relatorios);
        }

        public static void SetPermissaoGrupoRelatorioDinamico(int idPerfilGrupo, Dictionary<string, int> relatorios)
        {
            var repoMenu = new RepoFactory().NewRepoMenu();
            repoMenu.SetPermissaoGrupoRelatorioDinamico(idPerfilGrupo, relatorios);
        }

        /// <summary>
        /// Registers the "CrudFormulario" Principal entry when programa names a menu node with
        /// AcaoCrud set. It does not check for an existing entry, so each qualifying call appends
        /// another one.
        /// </summary>
        public void SetPermissaoCrud(string programa)
        {

            List<MenuDto> TodosProgramasAcesso = GetTodosProgramasAcesso();
            MenuDto menu = null;
            foreach (var item in TodosProgramasAcesso)
            {
                menu = GetMenu(item, programa);
                if (menu != null && menu.AcaoCrud)
                {
                    AddPermissaoCrudPrincipal("CrudFormulario", "Ações do Formulário Principal", "Ações do Formulário Principal", programa);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches depth-first, checking each node before its children and trying children in list
        /// order. It returns the first node whose Id equals idMenu using a case-sensitive
        /// comparison, or null when the subtree has no such node.
        /// </summary>
        private MenuDto GetMenu(MenuDto menu, string idMenu)
        {
            if (menu.Id == idMenu)
                return menu;
            else
            {
                if (menu.Filhos.Any())
                {
                    MenuDto item;
                    foreach (var value in menu.Filhos)
                    {
                        item = GetMenu(value, idMenu);
                        if (item != null)
                            return item;
                    }
                }
                return null;

            }
        }

    }
}
