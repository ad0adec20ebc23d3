/*
 * Models one node of a menu tree, linked up to its parent and down to its children, and moves that
 * tree through XML. XML serialization skips the parent link and the live child list. Before
 * serializing, PrepararDadosExportacao copies the children into ListaFilhosExportacao, which is
 * serialized. After deserializing, ImportarDados makes that list the live child list again and
 * restores each child's parent link. The two methods must be called in that order around
 * serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using FrameworkMVC.Configs;

using System.Linq.Expressions;
using System.Collections;

namespace FrameworkMVC.Classes
{
    public class Menu : ObjetoBase
    {
        #region Atributos

        /// <summary>
        /// Back reference to the parent. Only AdicionarMenuFilho and ImportarDados set it, so it
        /// stays null for a root or a node that has just been deserialized.
        /// </summary>
        protected Menu _menuPai;
        /// <summary>
        /// No code here keeps this id in step with _menuPai, so the two can disagree.
        /// </summary>
        protected string _idMenuPai;
        protected IList<Menu> _listaFilhos;
        /// <summary>
        /// Stays null until PrepararDadosExportacao runs or deserialization fills it.
        /// </summary>
        protected List<Menu> _listaFilhosExportacao;

        private string _id;
        private string _nome;
        private string _link;
        private bool _ehLinkExterno;
        private int _ordem;
        private bool _acaoCrud;
        
        #endregion

        #region Propriedades

        public virtual string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public virtual string Nome
        {
            get { return _nome; }
            set { _nome = value; }
        }



        public virtual string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        public virtual bool EhLinkExterno
        {
            get { return _ehLinkExterno; }
            set { _ehLinkExterno = value; }
        }

        public virtual int Ordem
        {
            get { return _ordem; }
            set { _ordem = value; }
        }

        public virtual bool AcaoCrud
        {
            get { return _acaoCrud; }
            set { _acaoCrud = value; }
        }

        #region Relação recursiva

        [XmlIgnore()]
        public virtual Menu MenuPai
        {
            get { return _menuPai; }
            set { _menuPai = value; }
        }        
        
        public virtual string IdMenuPai
        {
            get { return _idMenuPai; }
            set { _idMenuPai = value; }
        }

        [XmlIgnore()]
        protected virtual IList<Menu> ListaFilhos
        {
            get { return _listaFilhos; }
            set { _listaFilhos = value; }
        }

        [XmlIgnore()]
        public virtual IEnumerable<Menu> MenusFilho
        {
            get { return ListaFilhos; }
        }

        public virtual List<Menu> ListaFilhosExportacao
        {
            get { return _listaFilhosExportacao; }
            set { _listaFilhosExportacao = value; }
        }

        /// <summary>
        /// Adiciona um menu a lista de filhos
        /// </summary>
        public virtual Menu AdicionarMenuFilho(Menu menuFilho)
        {
            Menu c;
            if (menuFilho != null)
            {
                // Children are matched by Id. On a match, the existing child takes the new values
                // and the list count does not change. For example, adding Id "a" with Ordem 2 only
                // changes the stored "a" to Ordem 2. The argument gets this node as its parent and
                // is returned, but it is not put in the list. A null argument changes nothing and
                // returns null.
                if (ListaFilhos.Any(x => x.Id == menuFilho.Id))
                {
                    c = ListaFilhos.FirstOrDefault(x => x.Id == menuFilho.Id);
                    c.EhLinkExterno = menuFilho.EhLinkExterno;
                    c.Link = menuFilho.Link;
                    c.Nome = menuFilho.Nome;
                    c.Ordem = menuFilho.Ordem;
                    c.AcaoCrud = menuFilho.AcaoCrud;
                    menuFilho.MenuPai = this;
                }
                else
                {
                    menuFilho.MenuPai = this;
                    ListaFilhos.Add(menuFilho);
                }
            }
            return menuFilho;
        }

        #endregion

        #endregion

        #region Construtor

        /// <summary>
        /// The child list starts empty, so AdicionarMenuFilho can search it without a null check.
        /// </summary>
        public Menu()
        {
            ListaFilhos = new List<Menu>();
            AcaoCrud = true;
        }

        #endregion

        #region Metodos importação/exportação

        public virtual void ImportarDados()
        {
            // Needs ListaFilhosExportacao to be non-null, or the loop throws. The same list
            // instance is reused rather than copied. Only direct children get their parent set;
            // deeper levels need their own ImportarDados call.
            ListaFilhos = ListaFilhosExportacao;
            foreach (Menu item in ListaFilhos)
            {
                item.MenuPai = this;
            }
        }

        public virtual void PrepararDadosExportacao()
        {
            // ToList takes a snapshot, so children added later are not exported until this runs
            // again.
            ListaFilhosExportacao = ListaFilhos.ToList();
        }

        #endregion

        #region Propriedades Ignoradas para Exportação/Importação

        /// <summary>
        /// These members are left out of XML, so they come back with default values after import.
        /// </summary>
        [XmlIgnore()]
        public virtual TipoFormulario TipoFormulario { get; set; }

        [XmlIgnore()]
        public virtual Formulario.ETipoPesquisa TipoPesquisa { get; set; }

        [XmlIgnore()]
        public virtual Atalho Atalho { get; set; }

        #endregion
    }
}
