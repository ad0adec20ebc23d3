/*
 * Describes a chart component as configuration data: an X-axis field with a type and a time unit,
 * a Y-axis description, a chart type, series keyed by field, and filter fields. The protected
 * constructor creates both lists and both axis objects and sets the type to column, so AddSerie
 * and AddFiltro can search the lists at once. The public constructor chains to it and uses one id
 * for both IdObjeto and IdHtml. The template Html is empty, and Series and Filtros hand out the
 * protected lists as IEnumerable.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Collections.Generic;


    public class FwGrafico : ObjetoHtml
    {
        #region Propriedades e Construtores

        private Classes.ComandoServer.ComandoFormulario comandoFormulario;
        public Classes.ComandoServer.ComandoFormulario ComandoFormulario
        {
            get { return comandoFormulario; }
            set { this.comandoFormulario = value; }
        }

        /// <summary>
        /// Fluent setter: assigns ComandoFormulario and returns this same chart, so configuration
        /// calls can be chained.
        /// </summary>
        public FwGrafico SetComandoFormulario(Classes.ComandoServer.ComandoFormulario value)
        {
            ComandoFormulario = value;
            return this;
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

        private string descricao;
        public string Descricao
        {
            get { return descricao; }
            set { this.descricao = value; }
        }

        private EixoX dadosEixoX;
        public EixoX DadosEixoX
        {
            get { return dadosEixoX; }
            set { this.dadosEixoX = value; }
        }

        /// <summary>
        /// Protected, so outside code adds series through AddSerie, which keeps at most one series
        /// per Campo value.
        /// </summary>
        private IList<Serie> listaSeries;
        protected IList<Serie> ListaSeries
        {
            get { return listaSeries; }
            set { this.listaSeries = value; }
        }

        public IEnumerable<Serie> Series()
        {
            return this.ListaSeries;
        }

        /// <summary>
        /// When a series already has the same Campo, that series is returned and its label is left
        /// untouched; the comparison is ordinal and case-sensitive. Example: AddSerie("total",
        /// "Total") followed by AddSerie("total", "Soma") keeps one series, and both calls return
        /// the one labelled Total.
        /// </summary>
        public Serie AddSerie(String campo, String label)
        {
            var serieExistente = this.ListaSeries.FirstOrDefault(x => x.Campo == campo);
            if (serieExistente != null)
            {
                return serieExistente;
            }

            var serie = new Serie
            {
                Campo = campo,
                Label = label
            };

            this.ListaSeries.Add(serie);

            return serie;
        }

        private EixoY dadosEixoY;

        public EixoY DadosEixoY
        {
            get { return dadosEixoY; }
            set { this.dadosEixoY = value; }
        }

        private ETipoGrafico tipoGrafico;
        public ETipoGrafico TipoGrafico
        {
            get { return tipoGrafico; }
            set { this.tipoGrafico = value; }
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
        /// A null argument is replaced by a new CampoFormulario, which then goes through the same
        /// check. A filter whose Id equals one already held is not added; the held instance is
        /// returned instead, so callers should keep using the return value.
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

        protected FwGrafico()
        {
            this.ListaCamposFiltros = new List<CampoFormulario>();

            this.ListaSeries = new List<Serie>();
            this.DadosEixoX = new EixoX();
            this.DadosEixoY = new EixoY();
            this.TipoGrafico = ETipoGrafico.column;

            TipoObjetoHtml = new TipoObjetoHtml
			{
				Id = "fwGrafico",
				Descricao = "fwGrafico",
				Html = "",
				TagHtml = "fwGrafico",
				FlagObjetoSistema = false,
				FlagSuportaCampos = false
			};

            this.TamanhoColuna = 100;
        }

        public FwGrafico(string id)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;

        }

        #endregion Propriedades e Construtores

        #region Classes Auxiliares

        /// <summary>
        /// Campo is the key that AddSerie matches on; Label is text kept alongside it.
        /// </summary>
        public class Serie
        {
            private string campo;
            public string Campo
            {
                get { return campo; }
                set { this.campo = value; }
            }

            private string label;
            public string Label
            {
                get { return label; }
                set { this.label = value; }
            }
        }

        public class EixoX
        {
            #region Propriedades

            private string campo;
            public string Campo
            {
                get { return campo; }
                set { this.campo = value; }
            }

            private ETipoCampoEixo tipo;
            public ETipoCampoEixo Tipo
            {
                get { return tipo; }
                set { this.tipo = value; }
            }


            private EBaseUnidade baseUnidade;
            public EBaseUnidade BaseUnidade
            {
                get { return baseUnidade; }
                set { this.baseUnidade = value; }
            }
            #endregion Propriedades

            /// <summary>
            /// Sets Tipo to padrao explicitly. BaseUnidade is not set here, so it starts as year,
            /// the zero value of EBaseUnidade.
            /// </summary>
            public EixoX()
            {
                this.Tipo = ETipoCampoEixo.padrao;
            }
        }

        public class EixoY
        {
            #region Propriedades

            private string descricao;
            public string Descricao
            {
                get { return descricao; }
                set { this.descricao = value; }
            }
            #endregion Propriedades
        }

        #endregion Classes Auxiliares

        #region ENUMS

        /// <summary>
        /// Members take implicit values from 0 in declaration order, with column as 0, so
        /// default(ETipoGrafico) is column. Inserting or reordering members changes the number
        /// behind any value stored as an integer.
        /// </summary>
        public enum ETipoGrafico
        {
            column,
            stackedcolumn,
            stackedcolumn100,
            rangecolumn,
            waterfall,
            stackedwaterfall,
            line, stackedline,
            stackedline100,
            spline,
            stackedspline,
            stackedspline100,
            stepline,
            stackedstepline,
            stackedstepline100,
            area,
            stackedarea,
            rangearea,
            splinearea,
            splinerangearea,
            stackedsplineara,
            stackedsplinearea100,
            steplinearea,
            stackedsteplineara,
            stackedsteplinearea100,
            pie,
            donut,
            scatter,
            stackedscatter,
            stackedscatter100,
            bubble,
            stackedbubble,
            stackedbubble100,
            candlestick,
            ohlc
        }

        /// <summary>
        /// padrao is 0 and is therefore also the default value, matching what the EixoX constructor
        /// assigns.
        /// </summary>
        public enum ETipoCampoEixo
        {
            padrao,
            date,
            basic,
            linear
        }

        /// <summary>
        /// year is 0, so an EixoX whose BaseUnidade was never set reports year.
        /// </summary>
        public enum EBaseUnidade
        {
            year,
            month,
            day,
            hour,
            minute,
            second,
            millisecond
        }
        #endregion ENUMS
    }
}
