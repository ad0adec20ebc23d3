/*
 * Converts a tree of Menu entities into MenuDto copies and renders those copies as nested HTML
 * lists for navigation, as a checkbox tree for choosing permissions, and as a column layout.
 * GetDto copies one node's fields, adds a one-level copy of its parent, stores the root ancestor's
 * name in MenuPrincipal, and recurses through MenusFilho; the renderers write MenuPrincipal into
 * each link's rel attribute. The renderers that take a menus list read the static
 * MvcApplication.Configuracao.MenuAplicacao. When it is null or empty, they find children by
 * scanning the flat list for a matching MenuPai.Id; otherwise they walk each node's Filhos. Each
 * renderer recurses into children that have their own Filhos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Configs;

namespace FrameworkMVC.Models
{
    /// <summary>
    /// Dto Menu
    /// </summary>
    public class MenuDto
    {
        /// <summary>
        /// Construtor MenuDto
        /// </summary>
        public MenuDto()
        {
            // Filhos starts as an empty list, so the renderers can read Filhos.Count on a DTO
            // built by this constructor without a null check.
            Filhos = new List<MenuDto>();
        }

        /// <summary>
        /// Identificador
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Titulo do menu
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Ordem
        /// </summary>
        public int Ordem { get; set; }

        /// <summary>
        /// Link
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// EhLinkExterno?
        /// </summary>
        public bool EhLinkExterno { get; set; }

        /// <summary>
        /// EhAcaoCrud?
        /// </summary>
        public bool AcaoCrud { get; set; }

        /// <summary>
        /// Menu ao qual o menu atual pertence na hierarquia.
        /// </summary>
        public MenuDto MenuPai { get; set; }

        /// <summary>
        /// Menu filhos ao qual a hierarquia.
        /// </summary>
        public List<MenuDto> Filhos { get; set; }

        /// <summary>
        /// Configuração de atalhos associada ao menu.
        /// </summary>
        public Atalho Atalho { get; set; }

        /// <summary>
        /// Nome do Menu pai que será associado a um atalho
        /// </summary>
        public string MenuPrincipal { get; set; }

        /// <summary>
        /// Retorna MenuDto a partir do Menu
        /// </summary>
        /// <param name="menu">Menu</param>
        /// <returns></returns>
        public static MenuDto GetDto(Menu menu)
        {
            // Because GetDto is also the Select projection for children, a null element in
            // MenusFilho becomes a null entry in Filhos.
            if (menu == null)
                return null;

            var menuDto = new MenuDto();

            menuDto.Id = menu.Id;
            menuDto.Nome = menu.Nome;
            menuDto.Ordem = menu.Ordem;
            menuDto.Link = menu.Link;
            menuDto.EhLinkExterno = menu.EhLinkExterno;
            menuDto.AcaoCrud = menu.AcaoCrud;
            menuDto.Atalho = menu.Atalho;
            try
            {
                // The parent copy is one level deep: its own MenuPai and MenuPrincipal stay unset
                // and its Filhos is the constructor's empty list. If reading the parent throws,
                // the empty catch leaves MenuPai at its default null and the conversion continues.
                menuDto.MenuPai = menu.MenuPai != null ? new MenuDto
                {
                    Id = menu.MenuPai.Id,
                    Nome = menu.MenuPai.Nome,
                    Ordem = menu.MenuPai.Ordem,
                    Link = menu.MenuPai.Link,
                    EhLinkExterno = menu.MenuPai.EhLinkExterno,
                    AcaoCrud = menu.AcaoCrud,
                    Atalho = menu.MenuPai.Atalho
                } : null;
            }
            catch (Exception) { }
            // The walk starts from the entity rather than the DTO, so it follows the full ancestor
            // chain even though the DTO parent is only one level deep.
            menuDto.MenuPrincipal = MenuDto.RetornaMenuPrincipal(menu);
            // Each child is converted by GetDto in turn, so the whole subtree below menu is
            // copied. Select throws ArgumentNullException if MenusFilho is null.
            menuDto.Filhos = menu.MenusFilho.Select(GetDto).ToList();

            return menuDto;
        }

        /// <summary>
        /// Follows MenuPai upward until it reaches a node with no parent and returns that node's
        /// Nome. Example: C under B under A returns A's name, and a menu with no parent returns its
        /// own name. A null menu throws on the first access.
        /// </summary>
        public static string RetornaMenuPrincipal(Menu menu)
        {
            if (menu.MenuPai == null)
            {
                return menu.Nome;
            }
            return RetornaMenuPrincipal(menu.MenuPai);
        }

        /// <summary>
        /// Retorna SubMenu a partir de um pai
        /// </summary>
        /// <param name="menuDto">Menu Pai</param>
        /// <param name="httpContext">HttpContext</param>
        /// <returns></returns>
        public static string CriarSubMenu(MenuDto menuDto, System.Web.HttpContextBase httpContext)
        {
            var html = new StringBuilder();

            string link;
            string target;

            // Children are emitted in ascending Ordem. OrderBy is stable, so children with equal
            // Ordem keep their list order.
            foreach (var x in menuDto.Filhos.OrderBy(x => x.Ordem))
            {

                // A null or empty Link becomes "#". Otherwise the app-relative "~/" path is
                // resolved against the application root, so Link "Cadastro/Cliente" in an app
                // mounted at /sistema gives "/sistema/Cadastro/Cliente".
                link = !string.IsNullOrEmpty(x.Link) ? System.Web.Mvc.UrlHelper.GenerateContentUrl("~/" + x.Link, httpContext) : "#";
                target = x.EhLinkExterno ? "_blank" : "";

                // In the first format, {0} is href, {1} the name, {2} the " (Descricao)" shortcut
                // suffix or nothing, {3} rel from MenuPrincipal, and {4} data-formulario from Id.
                // The external format shifts each index by one to fit target="_blank" at {1}.
                if (target == "")
                    html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{4}\" rel=\"{3}\">{1}{2}</a>",
                        link, x.Nome, x.Atalho != null ? " (" + x.Atalho.Descricao + ")" : string.Empty, x.MenuPrincipal, x.Id));
                else
                    html.AppendLine(string.Format("<li><a href=\"{0}\"  class=\"menuClick\" data-formulario = \"{5}\" rel=\"{4}\" target=\"{1}\">{2}{3}</a>",
                        link, target, x.Nome, x.Atalho != null ? " (" + x.Atalho.Descricao + ")" : string.Empty, x.MenuPrincipal, x.Id));

                // The child's li is still open here, so the nested ul is written inside it before
                // the closing li below.
                if (x.Filhos.Count > 0)
                {
                    html.AppendLine(CriarSubMenu(x, httpContext));
                }

                html.AppendLine("</li>");
            }

            // An empty builder means there were no children, so the method returns an empty string
            // instead of an empty ul pair.
            return html.ToString() != "" ? "<ul>" + html + "</ul>" : string.Empty;

        }

        /// <summary>
        /// Counts the nodes at every depth below menuDto that have children of their own. Example:
        /// children A and leaf B, where A has A1 and A1 has leaf A1a: A counts 1 at this level and
        /// A1 counts 1 inside A, for a total of 2.
        /// </summary>
        public static int QtdSubmenus(MenuDto menuDto)
        {
            int total = 0;
            // Quantidade de submenus deste produto de menu
            total = menuDto.Filhos.Where(x => x.Filhos.Count > 0).Count();

            // Aggregate starts from the direct count and adds each child's recursive count, so
            // every level is counted once.
            total = menuDto.Filhos.Aggregate(total, (current, menuFilhoDto) => current + QtdSubmenus(menuFilhoDto));

            return total;
        }

        /// <summary>
        /// Retorna SubMenu a partir de um pai
        /// </summary>
        /// <param name="menuPai">Menu Pai</param>
        /// <param name="menus">Menus</param>
        /// <param name="httpContext">HttpContext</param>
        /// <returns></returns>
        public static string CriarSubMenu(MenuDto menuPai, IList<MenuDto> menus, System.Web.HttpContextBase httpContext)
        {
            var html = new StringBuilder();

            MenuDto menu;
            string link;
            string target;

            // In the null or empty configuration mode, children come from scanning menus for
            // entries whose MenuPai.Id equals the parent's Id. This filter throws if an entry in
            // menus has a null MenuPai.
            if (MvcApplication.Configuracao.MenuAplicacao == null || MvcApplication.Configuracao.MenuAplicacao.Count == 0)
            {
                foreach (var x in menus.Where(x => x.MenuPai.Id == menuPai.Id).OrderBy(x => x.Ordem))
                {
                    menu = x;
                    link = !string.IsNullOrEmpty(menu.Link) ? System.Web.Mvc.UrlHelper.GenerateContentUrl("~/" + menu.Link, httpContext) : "#";
                    target = "";

                    if (target == "")
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{4}\" rel=\"{3}\">{1}{2}</a>",
                            link, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));
                    else
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{5}\" rel=\"{4}\" target=\"{1}\">{2}{3}</a>",
                            link, target, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));


                    // Even in list mode, the decision to descend uses the node's own Filhos, while
                    // the grandchildren are then read from menus in the recursive call.
                    if (menu.Filhos.Count > 0)
                    {
                        html.AppendLine(CriarSubMenu(menu, menus, httpContext));
                    }

                    html.AppendLine("</li>");
                }
            }
            else
            {
                // In configured mode the tree is walked only through Filhos. menus is passed to
                // recursive calls unchanged.
                foreach (var x in menuPai.Filhos.OrderBy(x => x.Ordem))
                {
                    menu = x;
                    // This branch does not test Link, so a null or empty Link resolves "~/" to the
                    // application root instead of "#".
                    link = System.Web.Mvc.UrlHelper.GenerateContentUrl("~/" + menu.Link, httpContext);
                    target = "";

                    if (target == "")
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{4}\" rel=\"{3}\">{1}{2}</a>",
                            link, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));
                    else
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{5}\" rel=\"{4}\" target=\"{1}\" >{2}{3}</a>",
                            link, target, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));


                    if (menu.Filhos.Count > 0)
                    {
                        html.AppendLine(CriarSubMenu(menu, menus, httpContext));
                    }

                    html.AppendLine("</li>");
                }
            }

            return html.ToString() != "" ? "<ul>" + html + "</ul>" : string.Empty;

        }

        /// <summary>
        /// Renders the hierarchy as nested lists of checkboxes. Each item's checkbox gets id
        /// chk_{Id} and class chkPermissao, and the choice between flat-list and Filhos traversal
        /// follows the same configuration switch as CriarSubMenu.
        /// </summary>
        public static string CriarSubMenuTree(MenuDto menuPai, IList<MenuDto> menus, System.Web.HttpContextBase httpContext)
        {
            var html = new StringBuilder();
            var classeStyle = string.Empty;
            MenuDto menu;

            if (MvcApplication.Configuracao.MenuAplicacao == null || MvcApplication.Configuracao.MenuAplicacao.Count == 0)
            {
                foreach (var x in menus.Where(x => x.MenuPai.Id == menuPai.Id).OrderBy(x => x.Ordem))
                {
                    menu = x;
                    // classeStyle is reset on every item so a value from a previous sibling cannot
                    // carry over.
                    classeStyle = string.Empty;
                    if (!string.IsNullOrEmpty(menu.Link))
                    {
                        // classeStyle becomes the last non-empty path segment of Link. Example:
                        // "Cadastro/Cliente/" splits into "Cadastro", "Cliente" and "", the empty
                        // part is removed, and the item calls SelecionarPrograma('Cliente').
                        var partesLink = menu.Link.Split('/').ToList();
                        partesLink.RemoveAll(string.IsNullOrEmpty);
                        classeStyle = partesLink.LastOrDefault();
                    }

                    // Items with a segment get a clickable span that calls SelecionarPrograma.
                    // Items without one, whether they have no Link or a Link made only of slashes,
                    // get a plain text label.
                    if (!string.IsNullOrEmpty(classeStyle))
                        html.AppendLine(string.Format("<li><input type='checkbox' id='chk_{0}' class='chkPermissao'/><span style=\"margin-left: 5px; cursor:pointer;\" onclick=\"SelecionarPrograma('{1}')\">{2}</span>"
                                        , menu.Id, classeStyle, menu.Nome));
                    else
                        html.AppendLine(string.Format("<li style='cursor:pointer'><input type='checkbox' id='chk_{0}' class='chkPermissao' style='margin-left: 5px; margin-right: 5px;'/>{1}"
                                        , menu.Id, menu.Nome));

                    if (menu.Filhos.Count > 0)
                    {
                        html.AppendLine(CriarSubMenuTree(menu, menus, httpContext));
                    }

                    html.AppendLine("</li>");
                }
            }
            else
            {
                foreach (var x in menuPai.Filhos.OrderBy(x => x.Ordem))
                {
                    menu = x;
                    classeStyle = string.Empty;
                    // Only null is tested here. An empty Link splits into one empty segment, which
                    // is removed, so LastOrDefault returns null and the next check treats the item
                    // as having no link.
                    if (menu.Link != null)
                    {
                        var partesLink = menu.Link.Split('/').ToList();
                        partesLink.RemoveAll(string.IsNullOrEmpty);
                        classeStyle = partesLink.LastOrDefault();
                    }

                    if (!string.IsNullOrEmpty(classeStyle))
                        html.AppendLine(string.Format("<li><input type='checkbox' id='chk_{0}' class='chkPermissao'/><span style=\"margin-left: 5px; cursor:pointer;\" onclick=\"SelecionarPrograma('{1}')\">{2}</span>"
                                        , menu.Id, classeStyle, menu.Nome));
                    else
                        html.AppendLine(string.Format("<li style='cursor:pointer'><input type='checkbox' id='chk_{0}' class='chkPermissao' style='margin-left: 5px; margin-right: 5px;'/>{1}"
                                        , menu.Id, menu.Nome));

                    if (menu.Filhos.Count > 0)
                    {
                        html.AppendLine(CriarSubMenuTree(menu, menus, httpContext));
                    }

                    html.AppendLine("</li>");
                }
            }

            return html.ToString() != "" ? "<ul>" + html + "</ul>" : string.Empty;

        }

        /// <summary>
        /// Renders a column layout. The leaf children are grouped in one col_1 div with an optional
        /// h3 header and a ul, and each child that has children becomes its own column through a
        /// recursive call with the header turned on. The result is not wrapped in an outer ul.
        /// </summary>
        public static string CriarSubMenu2(MenuDto menuPai, IList<MenuDto> menus, System.Web.HttpContextBase httpContext, bool imprimeCabecalho)
        {
            var html = new StringBuilder();
            bool divAberta = false;
            string link = string.Empty;
            MenuDto menu;

            if (MvcApplication.Configuracao.MenuAplicacao == null || MvcApplication.Configuracao.MenuAplicacao.Count == 0)
            {
                // The col_1 div is opened only when the parent has at least one leaf child and at
                // least one child in the source being scanned. divAberta records that the div was
                // opened, so the closing tags below match it.
                if (menuPai.Filhos.Where(x => x.Filhos.Count == 0).Count() > 0 && menus.Where(x => x.MenuPai.Id == menuPai.Id).Count() > 0)
                {
                    html.AppendLine("<div class='col_1'>");
                    // The header formats Atalho directly, so its ToString text is written, while
                    // link items use Atalho.Descricao.
                    if (imprimeCabecalho) html.AppendLine(string.Format("<h3>{0}{1}</h3>", menuPai.Nome, menuPai.Atalho));
                    html.AppendLine("<ul>");
                    divAberta = true;
                }

                //Percorre reordenando e botando os links primeiro
                foreach (var x in menus.Where(x => x.MenuPai.Id == menuPai.Id).OrderBy(x => x.Filhos.Count).ThenBy(x => x.Ordem))
                {
                    menu = x;
                    // Sorting by Filhos.Count places every leaf (count 0) before any branch, and
                    // ThenBy keeps Ordem within each group. So all leaf links land in the open
                    // col_1, and the first branch closes it.
                    if (menu.Filhos.Count > 0)
                    {
                        // The div is closed before the recursive call so the nested column is
                        // written as a sibling of this one rather than inside it.
                        if (divAberta)
                        {
                            html.AppendLine("</ul>");
                            html.AppendLine("</div>");
                            divAberta = false;
                        }
                        html.AppendLine(CriarSubMenu2(menu, menus, httpContext, true));
                    }
                    else
                    {
                        link = !string.IsNullOrEmpty(menu.Link) ? System.Web.Mvc.UrlHelper.GenerateContentUrl("~/" + menu.Link, httpContext) : "#";
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{4}\" rel=\"{3}\">{1}{2}</a>",
                            link, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));
                    }
                }

                // This closes the div when the loop ended with only leaf children and no branch
                // closed it.
                if (divAberta)
                {
                    html.AppendLine("</ul>");
                    html.AppendLine("</div>");
                }
            }
            else
            {
                // Here both tests read Filhos. The second test matches children whose MenuPai copy
                // carries the parent's Id, as GetDto produces, and it throws if a child's MenuPai
                // is null.
                if (menuPai.Filhos.Where(x => x.Filhos.Count == 0).Count() > 0 && menuPai.Filhos.Where(x => x.MenuPai.Id == menuPai.Id).Count() > 0)
                {
                    html.AppendLine("<div class='col_1'>");
                    if (imprimeCabecalho) html.AppendLine(string.Format("<h3>{0}{1}</h3>", menuPai.Nome, menuPai.Atalho));
                    html.AppendLine("<ul>");
                    divAberta = true;
                }

                //Percorre reordenando e botando os links primeiro
                foreach (var x in menuPai.Filhos.OrderBy(x => x.Filhos.Count).ThenBy(x => x.Ordem))
                {
                    menu = x;
                    if (menu.Filhos.Count > 0)
                    {
                        if (divAberta)
                        {
                            html.AppendLine("</ul>");
                            html.AppendLine("</div>");
                            divAberta = false;
                        }
                        html.AppendLine(CriarSubMenu2(menu, menus, httpContext, true));
                    }
                    else
                    {
                        // As in the configured branch of CriarSubMenu, Link is not tested here, so
                        // an empty Link resolves to the application root.
                        link = System.Web.Mvc.UrlHelper.GenerateContentUrl("~/" + menu.Link, httpContext);
                        html.AppendLine(string.Format("<li><a href=\"{0}\" class=\"menuClick\" data-formulario = \"{4}\" rel=\"{3}\">{1}{2}</a>",
                            link, menu.Nome, menu.Atalho != null ? " (" + menu.Atalho.Descricao + ")" : string.Empty, menu.MenuPrincipal, menu.Id));
                    }
                }

                if (divAberta)
                {
                    html.AppendLine("</ul>");
                    html.AppendLine("</div>");
                }
            }

            return html.ToString() != "" ? html.ToString() : string.Empty;
        }
    }
}
