using System.Collections.Generic;

namespace FrameworkMVC.Configs
{
    public class MenuConfig
    {
        public virtual string Id { get; set; }

        public virtual string Nome { get; set; }

        public virtual string Link { get; set; }

        /// <summary>
        /// O parametro significa que o link contém um nome completo de endereço(http://www.site.example/blabla)
        /// e é externo pois o MenuItemStyle.Mode deve ser = DynamicTopLevel para links externos.
        /// Sem isso, o hyperlink nao funciona mesmo com verificação.
        /// </summary>
        public virtual bool EhLinkExterno { get; set; }

        public virtual bool AcaoCrud { get; set; }

        public virtual int Ordem { get; set; }

        /// <summary>
        /// Child items form the menu tree. They are not set here, so the value can be null.
        /// </summary>
        public List<MenuConfig> Items { get; set; }

        /// <summary>
        /// A null Atalho means the item has no keyboard shortcut.
        /// </summary>
        public virtual Atalho Atalho { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor, so elements missing from the XML keep these
        /// defaults. For example, AcaoCrud stays true.
        /// </summary>
        public MenuConfig()
        {
            this.EhLinkExterno = false;
            this.Atalho = null;
            this.AcaoCrud = true;
        }
    }

    public class Atalho
    {
        public virtual string Descricao { get; set; }

        public virtual bool Ctrl { get; set; }

        public virtual bool Shift { get; set; }

        public virtual bool Alt { get; set; }

        public virtual string Key { get; set; }
    }

}
