/*
 * Describes a data grid for HTML output. A grid holds pagination settings, an ordered list of
 * column definitions and a list of column groups, plus height, striping, key-control text and a
 * form command. Columns and groups are added through AddColuna and AddGrupoColuna, which
 * deduplicate by name and return the instance actually stored. The nested Coluna carries default
 * JavaScript aggregate code. The Set methods return the grid or pagination object so settings can
 * be chained.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes.ComandoServer;

namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwGrid : ObjetoHtml
    {
        #region comandoFormulario

        /// <summary>
        /// Caso queira efetuar uma pesquisa customizada atraves do Controller, crie um método GetSelect e sete o nome do método neste componente.
        /// </summary>
        private FrameworkMVC.Classes.ComandoServer.ComandoFormulario comandoFormulario { get; set; }

        /// <summary>
        /// Caso queira efetuar uma pesquisa customizada atraves do Controller, crie um método GetSelect e sete o nome do método neste componente.
        /// </summary>
        public FrameworkMVC.Classes.ComandoServer.ComandoFormulario ComandoFormulario
        {
            get { return comandoFormulario; }
            set { comandoFormulario = value; }
        }

        /// <summary>
        /// Caso queira efetuar uma pesquisa customizada atraves do Controller, crie um método GetSelect e sete o nome do método neste componente.
        /// </summary>
        public FwGrid SetComandoFormulario(FrameworkMVC.Classes.ComandoServer.ComandoFormulario value)
        {
            // Returns the same grid, so this can be chained with SetAlturaGrid and SetZebrada.
            ComandoFormulario = value;
            return this;
        }

        #endregion

        /// <summary>
        /// Pagination options kept with the grid; defaults are 15 rows per page, with Exibir and
        /// PaginacaoClient false until set.
        /// </summary>
        public class PaginacaoGrid
        {
            bool paginacaoClient { get; set; }
            public bool PaginacaoClient
            {
                get { return paginacaoClient; }
                set { paginacaoClient = value; }
            }
            /// <summary>
            /// Only turns the flag on; there is no method that turns it off, so PaginacaoClient
            /// must be set to false directly.
            /// </summary>
            public PaginacaoGrid SetPaginacaoClient()
            {
                PaginacaoClient = true;
                return this;
            }

            bool exibir { get; set; }
            public bool Exibir
            {
                get { return exibir; }
                set { exibir = value; }
            }
            public PaginacaoGrid ExibirPaginacao()
            {
                Exibir = true;
                return this;
            }
            public PaginacaoGrid RemoverPaginacao()
            {
                Exibir = false;
                return this;
            }

            int registrosPorPagina { get; set; }
            /// <summary>
            /// Setting this property directly does not rebuild OpcoesPaginas; SetRegistrosPorPagina
            /// keeps both in step.
            /// </summary>
            public int RegistrosPorPagina
            {
                get { return registrosPorPagina; }
                set { registrosPorPagina = value; }
            }
            public PaginacaoGrid SetRegistrosPorPagina(int value)
            {
                // Zero or negative values are ignored and leave both the page size and the options
                // unchanged.
                if (value > 0)
                {
                    RegistrosPorPagina = value;
                    // Builds five multiples of the page size; for 20 the string is
                    // ['20','40','60','80','100'], and the last option is always five times the
                    // size.
                    OpcoesPaginas = string.Format("['{0}','{1}','{2}','{3}','{4}']", RegistrosPorPagina, RegistrosPorPagina * 2, RegistrosPorPagina * 3, RegistrosPorPagina * 4, RegistrosPorPagina * 5);
                }
                return this;
            }

            string opcoesPaginas { get; set; }
            /// <summary>
            /// Private setter: the options change only through SetRegistrosPorPagina or the
            /// constructor.
            /// </summary>
            public string OpcoesPaginas
            {
                get { return opcoesPaginas; }
                private set { opcoesPaginas = value; }
            }

            public PaginacaoGrid()
            {
                this.RegistrosPorPagina = 15;
                // The default list is written by hand, so its last entry 100 is not 5 × 15, and
                // its items are separated by spaces, unlike lists built in SetRegistrosPorPagina.
                this.OpcoesPaginas = "['15', '30', '45', '60', '100']";
            }
        }

        /// <summary>
        /// Definition of one grid column; the parameterless constructor makes it a left-aligned,
        /// read-only, visible text box with width 0, no decimals, text database type and a sum
        /// aggregate.
        /// </summary>
        public class Coluna
        {
            public enum ETipoColuna
            {
                checkbox,//checkbox
                numberinput, //number input
                datetimeinput,
                textbox, //text input
            }
            public enum ETipoAlinhamento
            {
                Direita,
                Esquerda,
                Centralizado
            }
            public enum ETipoAgregate
            {
                avg,
                count,
                min,
                max,
                sum
            }
            public enum ETipoCampoBanco
            {
                texto,
                numero,
                inteiro,
                booleano
            }

            public string Label { get; set; }

            public string NomeCampo { get; set; }

            public int Tamanho { get; set; }

            public ETipoAlinhamento AlinhamentoCelula { get; set; }

            public ETipoColuna Tipo { get; set; }

            public bool Editavel { get; set; }

            public string Cellsrenderer { get; set; }

            public string Cellsformat { get; set; }

            public bool Invisivel { get; set; }
            /// <summary>
            /// Back reference to the owning grid, set by AddColuna even when that call returns an
            /// existing column instead.
            /// </summary>
            public FwGrid Grid { get; set; }


            public bool FlagExibeAgregate { get; set; }

            public ETipoAgregate TipoAgregate { get; set; }

            public string LabelHtmlAgregate { get; set; }

            /// <summary>
            /// JavaScript body text, not a whole function; the default returns aggregatedValue +
            /// currentValue.
            /// </summary>
            public string FuncaoJsAggregates { get; set; }

            public string FuncaoJsAggregatesRenderer { get; set; }

            public string FuncaoJsValidacao { get; set; }

            public int CasasDecimais { get; set; }

            public ETipoCampoBanco TipoCampoBanco { get; set; }

            ///<summary>
            /// Para unir colunas em agrupamento o mesmo será detectado pelo código
            ///você deve atribuir na coluna que terá os dados agrupados uma lista separada por virgulas com o nome das colunas de agrupamento,
            /// como no exemplo abaixo:
            /// <code>nomeColUnaAgrupamento,valor50,valor35</code>
            /// os nomes podem estar com espaços entre eles ou não: 
            /// <code>nomeColUnaAgrupamento, valor50, valor35</code>
            /// a coluna que árá receber o agrupamento não terá um titulo no grid...
            /// pois usa o conteúdo dela para o agrupamento
            ///</summary>
            public string ColunaAgrupamento { get; set; }

            /// <summary>
            /// Nullable, so it stays null unless assigned.
            /// </summary>
            public EMascaraEspecifica? MascaraEspecifica { get; set; }

            public Coluna()
            {
                Tamanho = 0;
                CasasDecimais = 0;
                AlinhamentoCelula = ETipoAlinhamento.Esquerda;
                Tipo = ETipoColuna.textbox;
                Editavel = false;
                Invisivel = false;
                Cellsrenderer = "";
                Cellsformat = "";
                ColunaAgrupamento = "";

                // Default aggregate label is bold HTML text "Total: ".
                LabelHtmlAgregate = "<b>Total: </b>";

                // AppendLine adds a line break after each line, so the stored scripts are
                // multi-line strings.
                StringBuilder functionAggregates = new StringBuilder();
                functionAggregates.AppendLine("     return aggregatedValue + currentValue; ");

                StringBuilder functionAggregatesRender = new StringBuilder();
                functionAggregatesRender.AppendLine(" var valorSoma = 0; ");
                functionAggregatesRender.AppendLine(" $.each(aggregates, function (key, value) { ");
                functionAggregatesRender.AppendLine("     valorSoma = value; ");
                functionAggregatesRender.AppendLine(" }); ");
                functionAggregatesRender.AppendLine(" return '<div style=\"position: relative; margin: 6px; text-align: right; overflow: hidden;\">@LabelHtmlAgregate' + valorSoma + '</div>'; ");

                FuncaoJsAggregates = functionAggregates.ToString();
                FuncaoJsAggregatesRenderer = functionAggregatesRender.ToString();
                TipoCampoBanco = ETipoCampoBanco.texto;
                TipoAgregate = ETipoAgregate.sum;
            }

            /// <summary>
            /// Chains to the defaults first, then sets name and label; NomeCampo is the key
            /// AddColuna uses to detect duplicates.
            /// </summary>
            public Coluna(string nomeCampo, string label)
                : this()
            {
                NomeCampo = nomeCampo;
                Label = label;
            }
        }

        /// <summary>
        /// Header group for columns; alignment defaults to centred, and NomeGrupoColuna is the key
        /// AddGrupoColuna uses to detect duplicates.
        /// </summary>
        public class GrupoColuna
        {
            public enum ETipoAlinhamentoGrupo
            {
                Direita,
                Esquerda,
                Centralizado
            }

            public string NomeGrupoColuna { get; set; }

            public string Label { get; set; }

            public string GrupoColunaPai { get; set; }

            public ETipoAlinhamentoGrupo Alinhamento { get; set; }

            public GrupoColuna()
            {
                Alinhamento = ETipoAlinhamentoGrupo.Centralizado;
            }

        }

        private PaginacaoGrid paginacao { get; set; }
        public PaginacaoGrid Paginacao
        {
            get { return paginacao; }
            set { paginacao = value; }
        }

        /// <summary>
        /// Created empty in the constructor; GruposColunas returns this same list, so later
        /// additions show through earlier results.
        /// </summary>
        protected IList<GrupoColuna> ListaGruposColunas { get; set; }

        public IEnumerable<GrupoColuna> GruposColunas()
        {
            return ListaGruposColunas;
        }

        /// <summary>
        /// Columns in insertion order; Colunas returns this same list rather than a copy.
        /// </summary>
        protected IList<Coluna> ListaColunas { get; set; }

        private string controleTeclas { get; set; }
        public string ControleTeclas
        {
            get { return controleTeclas; }
            set { controleTeclas = value; }
        }

        public IEnumerable<Coluna> Colunas()
        {
            return ListaColunas;
        }

        /// <summary>
        /// A null argument becomes a default Coluna with a null NomeCampo. The grid link is set
        /// before the duplicate check, so a rejected column still points at this grid.
        /// </summary>
        public Coluna AddColuna(Coluna colunaGrid)
        {
            if (colunaGrid == null)
                colunaGrid = new Coluna();

            colunaGrid.Grid = this;
            // Names compare with ordinal, case-sensitive string equality, and two null names also
            // match. If a column "Valor" exists, adding another "Valor" returns the first and
            // leaves the list unchanged, so callers should keep the returned instance.
            var controleDuplicidade = ListaColunas.FirstOrDefault(x => x.NomeCampo == colunaGrid.NomeCampo);
            if (controleDuplicidade != null)
            {
                return controleDuplicidade;
            }
            else
            {
                ListaColunas.Add(colunaGrid);
                return colunaGrid;
            }
        }

        public GrupoColuna AddGrupoColuna(GrupoColuna grupoColunaGrid)
        {
            // Same rules as AddColuna: null becomes a default group, and a matching
            // NomeGrupoColuna returns the stored group. Only new names are appended, and no back
            // reference is set.
            if (grupoColunaGrid == null)
                grupoColunaGrid = new GrupoColuna();

            var controleDuplicidade = ListaGruposColunas.FirstOrDefault(x => x.NomeGrupoColuna == grupoColunaGrid.NomeGrupoColuna);
            if (controleDuplicidade != null)
            {
                return controleDuplicidade;
            }
            else
            {
                ListaGruposColunas.Add(grupoColunaGrid);
                return grupoColunaGrid;
            }
        }

        private string alturaGrid { get; set; }
        public string AlturaGrid
        {
            get { return alturaGrid; }
            set { alturaGrid = value; }
        }
        public FwGrid SetAlturaGrid(string value)
        {
            AlturaGrid = value;
            return this;
        }

        private bool zebrada { get; set; }
        public bool Zebrada
        {
            get { return zebrada; }
            set { zebrada = value; }
        }
        public FwGrid SetZebrada()
        {
            Zebrada = true;
            return this;
        }

        /// <summary>
        /// Protected, so every public grid is built with an id. It creates empty lists and default
        /// pagination, so AddColuna and AddGrupoColuna find non-null lists in grids built through
        /// it.
        /// </summary>
        protected FwGrid()
        {
            Paginacao = new PaginacaoGrid();
            ListaColunas = new List<Coluna>();
            ListaGruposColunas = new List<GrupoColuna>();
            AlturaGrid = string.Empty;
            Zebrada = false;

            var tipoObjetoHtmlGrid = new TipoObjetoHtml();
            tipoObjetoHtmlGrid.Id = "jqxgrid";
            tipoObjetoHtmlGrid.Descricao = "jqxgrid";
            // The template is an empty div carrying @id and @class tokens; its content is not set
            // here.
            tipoObjetoHtmlGrid.Html = "<div id='@id' class='.fwJqxgrid @class'></div>";
            tipoObjetoHtmlGrid.TagHtml = "jqxgrid";
            tipoObjetoHtmlGrid.FlagObjetoSistema = false;
            tipoObjetoHtmlGrid.FlagSuportaCampos = false;
            this.TipoObjetoHtml = tipoObjetoHtmlGrid;
            // TamanhoColuna is set to 100, as in the panel and main grid.
            this.TamanhoColuna = 100;
        }

        public FwGrid(string id)
            : this()
        {
            // Unlike the typed buttons, both ids come straight from the argument.
            this.IdObjeto = id;
            this.IdHtml = id;
        }
    }
}
