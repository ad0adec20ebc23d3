/*
 * Describes a data grid component as configuration: pagination settings, a title, height limits,
 * and three collections holding columns, row actions and filter fields. The protected constructor
 * creates the pagination object and the three lists and sets defaults (maximum height 305, fixed
 * height 0). The public constructor chains to it and uses one id for both IdObjeto and IdHtml.
 * Each Add method de-duplicates by a key (NomeCampo for columns, Id for actions and filters) and
 * returns the instance the list ends up holding. Columns and actions also receive a back-reference
 * to this list.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Collections.Generic;


    public class FwLista : ObjetoHtml
    {
        #region Propriedades e Construtores

        private Classes.ComandoServer.ComandoFormulario comandoFormulario;
        public Classes.ComandoServer.ComandoFormulario ComandoFormulario
        {
            get { return comandoFormulario; }
            set { this.comandoFormulario = value; }
        }

        /// <summary>
        /// Assigns ComandoFormulario and returns this list, so configuration calls can be chained.
        /// </summary>
        public FwLista SetComandoFormulario(Classes.ComandoServer.ComandoFormulario value)
        {
            ComandoFormulario = value;
            return this;
        }

        private PaginacaoLista paginacao;
        public PaginacaoLista Paginacao
        {
            get { return paginacao; }
            set { this.paginacao = value; }
        }

        private string titulo;
        public string Titulo
        {
            get { return titulo; }
            set { this.titulo = value; }
        }

        private string helper;
        public string Helper
        {
            get { return helper; }
            set { this.helper = value; }
        }

        /// <summary>
        /// Defaults to 305, and AlturaFixa to 0, in the protected constructor; this class only
        /// stores both values.
        /// </summary>
        private int alturaMaxima;
        public int AlturaMaxima
        {
            get { return alturaMaxima; }
            set { this.alturaMaxima = value; }
        }

        private int alturaFixa;
        public int AlturaFixa
        {
            get { return alturaFixa; }
            set { this.alturaFixa = value; }
        }

        /// <summary>
        /// Protected, so outside code adds columns through AddColuna and reads them through
        /// Colunas.
        /// </summary>
        private IList<ColunaLista> listaColunas;
        protected IList<ColunaLista> ListaColunas
        {
            get { return listaColunas; }
            set { this.listaColunas = value; }
        }

        public IEnumerable<ColunaLista> Colunas()
        {
            return this.ListaColunas;
        }

        /// <summary>
        /// Lista is set on the argument before the duplicate check, so a column rejected because
        /// its NomeCampo already exists still points back at this list without being in it.
        /// Example: adding ColunaLista("nome", "Nome") twice keeps one column, and both calls
        /// return the first instance. A null argument becomes a new ColunaLista with a null
        /// NomeCampo, which matches any earlier column that also has a null NomeCampo.
        /// </summary>
        public ColunaLista AddColuna(ColunaLista colunaLista)
        {
            if (colunaLista == null) colunaLista = new ColunaLista();

            colunaLista.Lista = this;

            var coluna = this.ListaColunas.FirstOrDefault(x => x.NomeCampo == colunaLista.NomeCampo);
            if (coluna != null)
            {
                return coluna;
            }

            this.ListaColunas.Add(colunaLista);

            return colunaLista;
        }

        private IList<CampoFormulario> listaCamposFiltros;
        protected IList<CampoFormulario> ListaCamposFiltros
        {
            get { return listaCamposFiltros; }
            set { this.listaCamposFiltros = value; }
        }

        public IEnumerable<CampoFormulario> Filtros()
        {
            return this.ListaCamposFiltros;
        }

        /// <summary>
        /// Same de-duplication as the chart's filter list: null becomes a new CampoFormulario, and
        /// an Id already present returns the held filter without adding anything.
        /// </summary>
        public CampoFormulario AddFiltro(CampoFormulario filtroCampoLista)
        {
            if (filtroCampoLista == null) filtroCampoLista = new CampoFormulario();

            var filtroExistente = this.ListaCamposFiltros.FirstOrDefault(x => x.Id == filtroCampoLista.Id);
            if (filtroExistente != null)
            {
                return filtroExistente;
            }

            this.ListaCamposFiltros.Add(filtroCampoLista);

            return filtroCampoLista;
        }

        /// <summary>
        /// Protected, so outside code adds actions through AddAcao and reads them through Acoes.
        /// </summary>
        private IList<AcaoLista> listaAcoes;
        protected IList<AcaoLista> ListaAcoes
        {
            get { return listaAcoes; }
            set { this.listaAcoes = value; }
        }

        public IEnumerable<AcaoLista> Acoes()
        {
            return this.ListaAcoes;
        }

        /// <summary>
        /// As with columns, Lista is assigned before the Id check. A duplicate action is therefore
        /// linked to this list but not added, and the call returns the action already held under
        /// that Id.
        /// </summary>
        public AcaoLista AddAcao(AcaoLista acaoLista)
        {
            if (acaoLista == null) acaoLista = new AcaoLista();

            acaoLista.Lista = this;

            var acaoExistente = this.ListaAcoes.FirstOrDefault(x => x.Id == acaoLista.Id);
            if (acaoExistente != null)
            {
                return acaoExistente;
            }

            this.ListaAcoes.Add(acaoLista);

            return acaoLista;
        }

        /// <summary>
        /// Creates every collection that the Add methods search, so they never meet a null list.
        /// Paginacao starts at 15 rows per page, and its Exibir stays false until ExibirPaginacao
        /// is called.
        /// </summary>
        protected FwLista()
        {
            this.Paginacao = new PaginacaoLista();
            this.ListaColunas = new List<ColunaLista>();
            this.ListaAcoes = new List<AcaoLista>();
            this.ListaCamposFiltros = new List<CampoFormulario>();

            TipoObjetoHtml = new TipoObjetoHtml
			{
				Id = "fwLista",
				Descricao = "fwLista",
				Html = "",
				TagHtml = "fwLista",
				FlagObjetoSistema = false,
				FlagSuportaCampos = false
			};

            this.TamanhoColuna = 100;
            this.AlturaMaxima = 305;
            this.AlturaFixa = 0;
        }

        public FwLista(string id)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;

        }

        #endregion Propriedades e Construtores

        #region Classes Auxiliares

        /// <summary>
        /// ExibirPaginacao, RemoverPaginacao and SetRegistrosPorPagina all return this same object,
        /// so calls can be chained, e.g.
        /// lista.Paginacao.ExibirPaginacao().SetRegistrosPorPagina(20).
        /// </summary>
        public class PaginacaoLista
        {
            #region Propriedades

            private bool exibir;
            public bool Exibir
            {
                get { return exibir; }
                set { this.exibir = value; }
            }

            public PaginacaoLista ExibirPaginacao()
            {
                this.Exibir = true;
                return this;
            }

            public PaginacaoLista RemoverPaginacao()
            {
                this.Exibir = false;
                return this;
            }

            /// <summary>
            /// The public setter changes only this value. OpcoesPaginas is rebuilt only by
            /// SetRegistrosPorPagina, so assigning this property directly leaves the old option
            /// list in place.
            /// </summary>
            private int registrosPorPagina;
            public int RegistrosPorPagina
            {
                get { return registrosPorPagina; }
                set { this.registrosPorPagina = value; }
            }
            
            /// <summary>
            /// Zero or negative values are ignored and leave both properties unchanged. A positive
            /// value sets the page size and builds the option list from its first five multiples:
            /// 20 gives ['20','40','60','80','100'].
            /// </summary>
            public PaginacaoLista SetRegistrosPorPagina(int value)
            {
                if (value > 0)
                {
                    this.RegistrosPorPagina = value;
                    this.OpcoesPaginas = String.Format("['{0}','{1}','{2}','{3}','{4}']",
                                                        this.RegistrosPorPagina,
                                                        this.RegistrosPorPagina * 2,
                                                        this.RegistrosPorPagina * 3,
                                                        this.RegistrosPorPagina * 4,
                                                        this.RegistrosPorPagina * 5);
                }
                
                return this;
            }

            /// <summary>
            /// Private setter: only the constructor and SetRegistrosPorPagina assign it.
            /// </summary>
            private string opcoesPaginas;
            public string OpcoesPaginas
            {
                get { return opcoesPaginas; }

                private set { this.opcoesPaginas = value; }
            }

            #endregion Propriedades

            /// <summary>
            /// The default options are a fixed literal, with spaces after the commas and 100 as the
            /// last entry. They do not come from the multiples formula, which for 15 would end with
            /// 75.
            /// </summary>
            public PaginacaoLista()
            {
                this.RegistrosPorPagina = 15;
                this.OpcoesPaginas = "['15', '30', '45', '60', '100']";
            }
        }

        /// <summary>
        /// Id is the key AddAcao de-duplicates on, and Lista is the back-reference that AddAcao
        /// assigns.
        /// </summary>
        public class AcaoLista
        {
            #region Propriedades

            private string label;
            public string Label
            {
                get { return label; }
                set { this.label = value; }
            }

            private string id;
            public string Id
            {
                get { return id; }
                set { this.id = value; }
            }

            private string classe;
            public string Classe
            {
                get { return classe; }
                set { this.classe = value; }
            }

            private string estilo;
            public string Estilo
            {
                get { return estilo; }
                set { this.estilo = value; }
            }

            private string comandoJavascript;
            public string ComandoJavascript
            {
                get { return comandoJavascript; }
                set { this.comandoJavascript = value; }
            }

            private FwLista lista;
            public FwLista Lista
            {
                get { return lista; }
                set { this.lista = value; }
            }

            #endregion Propriedades

            public AcaoLista()
            {

            }

            /// <summary>
            /// Sets only Id and Label; Classe, Estilo, ComandoJavascript and Lista stay null until
            /// assigned.
            /// </summary>
            public AcaoLista(string id, string label)
                : this()
            {
                this.Id = id;
                this.Label = label;
            }
        }

        /// <summary>
        /// Per-column settings. NomeCampo is the key AddColuna de-duplicates on, and Lista is the
        /// back-reference it assigns.
        /// </summary>
        public class ColunaLista
        {
            #region Propriedades

            private string label;
            public string Label
            {
                get { return label; }
                set { this.label = value; }
            }

            private string nomeCampo;
            public string NomeCampo
            {
                get { return nomeCampo; }
                set { this.nomeCampo = value; }
            }

            private string tamanho;
            public string Tamanho
            {
                get { return tamanho; }
                set { this.tamanho = value; }
            }

            private ETipoAlinhamento alinhamento;
            public ETipoAlinhamento Alinhamento
            {
                get { return alinhamento; }
                set { this.alinhamento = value; }
            }


            private ETipoColuna tipo;
            public ETipoColuna Tipo
            {
                get { return tipo; }
                set { this.tipo = value; }
            }

            private bool invisivel;
            public bool Invisivel
            {
                get { return invisivel; }
                set { this.invisivel = value; }
            }

            private FwLista lista;
            public FwLista Lista
            {
                get { return lista; }
                set { this.lista = value; }
            }

            private CampoFormulario.TipoBanco tipoCampoBanco;
            public CampoFormulario.TipoBanco TipoCampoBanco
            {
                get { return tipoCampoBanco; }
                set { this.tipoCampoBanco = value; }
            }

            private string classe;
            public string Classe
            {
                get { return classe; }
                set { this.classe = value; }
            }

            private string estilo;
            public string Estilo
            {
                get { return estilo; }
                set { this.estilo = value; }
            }

            private string comandoJavascript;
            public string ComandoJavascript
            {
                get { return comandoJavascript; }
                set { this.comandoJavascript = value; }
            }

            private string imagem;
            public string Imagem
            {
                get { return imagem; }
                set { this.imagem = value; }
            }

            private string textoLink;
            public string TextoLink
            {
                get { return textoLink; }
                set { this.textoLink = value; }
            }

            /// <summary>
            /// Nullable, so null is a state distinct from every EMascaraEspecifica member; the
            /// constructor leaves it null.
            /// </summary>
            private EMascaraEspecifica? mascaraEspecifica;
            public EMascaraEspecifica? MascaraEspecifica
            {
                get { return mascaraEspecifica; }
                set { this.mascaraEspecifica = value; }
            }

            private string cellsrenderer;
            public string Cellsrenderer
            {
                get { return cellsrenderer; }
                set { this.cellsrenderer = value; }
            }

            #endregion Propriedades

            /// <summary>
            /// Gives a new column text type, left alignment, String database type, Invisivel false,
            /// and an empty Tamanho and Cellsrenderer. Label, NomeCampo and the remaining strings
            /// stay null.
            /// </summary>
            public ColunaLista()
            {
                this.Tamanho = string.Empty;
                this.Tipo = ETipoColuna.text;
                this.Invisivel = false;
                this.TipoCampoBanco = CampoFormulario.TipoBanco.String;
                this.Alinhamento = ETipoAlinhamento.Esquerda;
                this.Cellsrenderer = "";
            }

            public ColunaLista(string nomeCampo, string label)
                : this()
            {
                this.NomeCampo = nomeCampo;
                this.Label = label;
            }
        }

        #endregion Classes Auxiliares

        #region ENUMS

        /// <summary>
        /// Direita is 0, so a field left unset would read Direita; ColunaLista's constructor
        /// assigns Esquerda explicitly.
        /// </summary>
        public enum ETipoAlinhamento
        {
            Direita,
            Esquerda,
            Centralizado
        }

        public enum ETipoCampoBanco
        {
            texto,
            data,
            numero,
            inteiro,
            booleano
        }

        /// <summary>
        /// checkbox is 0, so an unassigned ETipoColuna field reads checkbox; ColunaLista's
        /// constructor sets text.
        /// </summary>
        public enum ETipoColuna
        {
            checkbox,
            text,
            link
        }
        #endregion ENUMS
    }
}
