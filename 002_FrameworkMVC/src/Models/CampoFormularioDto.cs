using FrameworkMVC.Classes;
using static FrameworkMVC.Classes.CampoFormulario;
using static FrameworkMVC.Classes.Formulario;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using CampoFormulario = FrameworkMVC.Classes.CampoFormulario;

namespace FrameworkMVC.Models {

    /// <summary>
    /// Classe para alimentação dos dados do campo formulário para a View.
    /// </summary>
    public class CampoFormularioDto {

        /// <summary>
        /// Objeto responsável por armazenar os dados de pesquisa especifica do Campo.
        /// </summary>
        public class CampoFormularioPesquisaDto {
            #region Properties

            /// <summary>
            /// Nome do Campo que ira receber o valor de retorno da pesquisa.
            /// </summary>
            public string CampoTabela { get; set; }

            /// <summary>
            /// Nome do Campo que ira receber o valor de retorno da pesquisa.
            /// </summary>
            public string CampoTabelaOriginal { get; set; }

            /// <summary>
            /// Id do Formulario que será utilizado na pesquisa.
            /// </summary>
            public string IdFormularioPesquisa { get; set; }

            /// <summary>
            /// Gets or sets the select formulario pesquisa.
            /// </summary>
            /// <value>The select formulario pesquisa.</value>
            public string SelectPesquisa { get; set; }

            /// <summary>
            /// Parametros que ira ser passado para a pesquisa dos dados.
            /// Key = Id do Campo no Formulario de Origem da Pesquisa.
            /// Value = Valor do parametro, caso venha em branco o sistema irá utilizar o campoTabela para recuperar o conteúdo.
            /// </summary>
            public IDictionary<string, string> ParametrosPesquisa { get; set; }

            /// <summary>
            /// Campos de retorno da pesquisa com os valores.
            /// Key = Campo Pesquisa Campo Id
            /// Value = Campo Pesquisa Campo Tabela
            /// </summary>
            public IDictionary<string, string> ValoresPesquisa { get; set; }

            /// <summary>
            /// Indica qual o tipo simples do campo, Texbox, Combo, Radio
            /// </summary>
            /// <value>The tipo pesquisa.</value>
            public TipoCampoHtml CampoHtml { get; set; }

            /// <summary>
            /// Gets or sets the tipo pesquisa.
            /// </summary>
            /// <value>The tipo pesquisa.</value>
            public ETipoPesquisa TipoPesquisa { get; set; }

            /// <summary>
            /// Gets or sets the descricao pesquisa.
            /// </summary>
            /// <value>The descricao pesquisa.</value>
            public string CampoDescricaoPesquisa { get; set; }

            #endregion Properties

            #region StaticMethods

            /// <summary>
            /// Monta um dto de campo pesquisa
            /// </summary>
            /// <param name="campoPesquisa">Campo de pesquisa que será utilizado como base para gerar o Dto</param>
            /// <returns>Dto do Campo Pesquisa</returns>
            public static CampoFormularioPesquisaDto GetDto(CampoFormularioPesquisa campoPesquisa) {
                // A null field gives a null DTO rather than an empty one.
                if (campoPesquisa != null)
                    return new CampoFormularioPesquisaDto {
                        CampoTabela = campoPesquisa.CampoTabela,                        
                        CampoTabelaOriginal = campoPesquisa.CampoTabelaOriginal,
                        IdFormularioPesquisa = campoPesquisa.FormularioPesquisa == null ? string.Empty : campoPesquisa.FormularioPesquisa.Id,
                        ParametrosPesquisa = campoPesquisa.GetDictionaryParametrosPesquisa(),
                        ValoresPesquisa = campoPesquisa.GetDictionaryValoresPesquisa(),
                        CampoHtml = campoPesquisa.CampoHtml,
                        TipoPesquisa = campoPesquisa.TipoPesquisa,
                        CampoDescricaoPesquisa = campoPesquisa.CampoDescricaoPesquisa
                    };
                return null;
            }

            /// <summary>
            /// Converts the dto to domain.
            /// </summary>
            /// <param name="Dto">The dto.</param>
            /// <returns>CampoFormularioPesquisa.</returns>
            public static CampoFormularioPesquisa ConvertDtoToDomain(CampoFormularioDto Dto) {
                var formulario = ServiceCache.GetFormulario(Dto.IdFormulario, true);
                // An existing field with the same Id is updated in place, so members not set below
                // keep their current values. When no field matches, a new lookup field is created.
                var campoFormulario = formulario.CamposFormulario.FirstOrDefault(x => x.Id == Dto.Id) ?? new CampoFormularioPesquisa();
                if (Dto != null) {
                    campoFormulario.CampoTabela = Dto.CampoTabela;
                    campoFormulario.CampoTabelaOriginal = Dto.CampoTabelaOriginal;
                    ((CampoFormularioPesquisa)campoFormulario).TipoPesquisa = Dto.CampoFormularioPesquisa.TipoPesquisa;
                    ((CampoFormularioPesquisa)campoFormulario).CampoDescricaoPesquisa = Dto.CampoFormularioPesquisa.CampoDescricaoPesquisa;

                    // The lookup form is replaced only when an id is given. An empty id leaves the
                    // current FormularioPesquisa untouched.
                    if (!string.IsNullOrEmpty(Dto.CampoFormularioPesquisa.IdFormularioPesquisa)) {
                        var consulta = ServiceCache.GetConsulta(Dto.CampoFormularioPesquisa.IdFormularioPesquisa);
                        ((CampoFormularioPesquisa)campoFormulario).FormularioPesquisa = consulta;
                    }

                    ((CampoFormularioPesquisa)campoFormulario).ParametrosPesquisa = null;
                    // The parameter list was reset just above, so afterwards it holds only the
                    // entries sent in the DTO.
                    if (Dto.CampoFormularioPesquisa.ParametrosPesquisa != null)
                        foreach (var parametro in Dto.CampoFormularioPesquisa.ParametrosPesquisa)
                            ((CampoFormularioPesquisa)campoFormulario).AddParametroPesquisa(parametro.Key, parametro.Value);
                    // Return values are added through AddValorPesquisa, one call per key.
                    if (Dto.CampoFormularioPesquisa.ValoresPesquisa != null)
                        foreach (var valor in Dto.CampoFormularioPesquisa.ValoresPesquisa)
                            ((CampoFormularioPesquisa)campoFormulario).AddValorPesquisa(valor.Key, valor.Value);
                }
                // The result is always returned as a lookup field, whether it was found in the
                // form or newly created.
                return ((CampoFormularioPesquisa)campoFormulario);
            }

            #endregion StaticMethods
        }

        #region Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier formulario.
        /// </summary>
        /// <value>The identifier formulario.</value>
        public string IdFormulario { get; set; }

        /// <summary>
        /// Gets or sets the campo tabela.
        /// </summary>
        /// <value>The campo tabela.</value>
        public string CampoTabela { get; set; }

        /// <summary>
        /// Gets or sets the campo tabela original.
        /// </summary>
        /// <value>The campo tabela original.</value>
        public string CampoTabelaOriginal { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the posicao label.
        /// </summary>
        /// <value>The posicao label.</value>
        public EPosicao PosicaoLabel { get; set; }

        /// <summary>
        /// Gets or sets the tamanho.
        /// </summary>
        /// <value>The tamanho.</value>
        public int Tamanho { get; set; }

        /// <summary>
        /// Gets or sets the posicao linha.
        /// </summary>
        /// <value>The posicao linha.</value>
        public int PosicaoLinha { get; set; }

        /// <summary>
        /// Gets or sets the posicao coluna.
        /// </summary>
        /// <value>The posicao coluna.</value>
        public int PosicaoColuna { get; set; }

        /// <summary>
        /// Gets or sets the tamanho coluna.
        /// </summary>
        /// <value>The tamanho coluna.</value>
        public int TamanhoColuna { get; set; }

        /// <summary>
        /// Gets or sets the valor inicial.
        /// </summary>
        /// <value>The valor inicial.</value>
        public string ValorInicial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [apenas leitura].
        /// </summary>
        /// <value><c>true</c> if [apenas leitura]; otherwise, <c>false</c>.</value>
        public bool ApenasLeitura { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [exibe grid].
        /// </summary>
        /// <value><c>true</c> if [exibe grid]; otherwise, <c>false</c>.</value>
        public bool ExibeGrid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CampoFormularioDto"/> is visivel.
        /// </summary>
        /// <value><c>true</c> if visivel; otherwise, <c>false</c>.</value>
        public bool Visivel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [requerido].
        /// </summary>
        /// <value><c>true</c> if [requerido]; otherwise, <c>false</c>.</value>
        public bool Requerido { get; set; }

        /// <summary>
        /// Todos os campos
        /// Mascara do campo
        /// </summary>
        /// <value>The mascara.</value>
        public string Mascara { get; set; }

        /// <summary>
        /// Gets or sets the mascara grid.
        /// </summary>
        /// <value>The mascara grid.</value>
        public string MascaraGrid { get; set; }

        /// <summary>
        /// Gets or sets the lista eventos.
        /// </summary>
        /// <value>The lista eventos.</value>
        public IList<EventoObjetoDto> ListaEventos { get; set; }

        /// <summary>
        /// Lista de funções javascript a serem chamadas nos eventos.
        /// </summary>
        /// <value>The funcoes.</value>
        public IEnumerable<string> Funcoes { get; set; }

        /// <summary>
        /// Gets or sets the valor.
        /// </summary>
        /// <value>The valor.</value>
        public string Valor { get; set; }

        /// <summary>
        /// Gets or sets the tipo.
        /// </summary>
        /// <value>The tipo.</value>
        public TipoBanco Tipo { get; set; }

        /// <summary>
        /// Gets or sets the campo formulario pesquisa.
        /// </summary>
        /// <value>The campo formulario pesquisa.</value>
        public CampoFormularioPesquisaDto CampoFormularioPesquisa { get; set; }

        /// <summary>
        /// Campos do tipo HTML Ex: TextBox = 1, Combobox = 2, Radio = 3, Text = 4, etc...
        /// </summary>
        /// <value>The campo HTML.</value>
        public string CampoHtml { get; set; }

        /// <summary>
        /// Gets or sets the objeto HTML.
        /// </summary>
        /// <value>The objeto HTML.</value>
        [AllowHtml]
        public string ObjetoHtml { get; set; }

        /// <summary>
        /// Gets or sets the flag chave.
        /// </summary>
        /// <value>The flag chave.</value>
        public ETipoChave FlagChave { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [campo pk].
        /// </summary>
        /// <value><c>true</c> if [campo pk]; otherwise, <c>false</c>.</value>
        public bool CampoPk { get; set; }

        /// <summary>
        /// Gets or sets the javascript code.
        /// </summary>
        /// <value>The javascript code.</value>
        public string JavascriptCode { get; set; }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the casas decimais.
        /// </summary>
        /// <value>The casas decimais.</value>
        public int CasasDecimais { get; set; }

        /// <summary>
        /// Gets ou sets se o campo do formulário irá querer exibir na grid
        /// </summary>
        /// <value>The grid posicao.</value>
        public int GridPosicao { get; set; }

        /// <summary>
        /// Gets or sets the grid tamanho.
        /// </summary>
        /// <value>The grid tamanho.</value>
        public int GridTamanho { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [flag filtro].
        /// </summary>
        /// <value><c>true</c> if [flag filtro]; otherwise, <c>false</c>.</value>
        public bool FlagFiltro { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [flag selecionado pesquisa unificada].
        /// </summary>
        /// <value><c>true</c> if [flag selecionado pesquisa unificada]; otherwise, <c>false</c>.</value>
        public bool FlagSelecionadoPesquisaUnificada { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [flag parametro].
        /// </summary>
        /// <value><c>true</c> if [flag parametro]; otherwise, <c>false</c>.</value>
        public bool FlagParametro { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the imagem link.
        /// </summary>
        /// <value>The imagem link.</value>
        public string ImagemLink { get; set; }

        /// <summary>
        /// Gets or sets the local render.
        /// </summary>
        /// <value>The local render.</value>
        public ELocalRender LocalRender { get; set; }

        /// <summary>
        /// Gets or sets the estilo.
        /// </summary>
        /// <value>The estilo.</value>
        public string Estilo { get; set; }

        /// <summary>
        /// Gets or sets the mascara especifica.
        /// </summary>
        /// <value>The mascara especifica.</value>
        public string MascaraEspecifica { get; set; }

        /// <summary>
        /// Habilita o campo como multi-value
        /// </summary>
        /// <value><c>true</c> if [flag multi value]; otherwise, <c>false</c>.</value>
        public virtual bool FlagMultiValue { get; set; }

        /// <summary>
        /// Somente se o campo for multi-value:
        /// Para ser utilizado caso algum campo possua vários valores. (um para um)
        /// Utilizado para loops no LINQ da Listagem Generica Simples
        /// </summary>
        public IList<ParametroRelatorio.CampoValores> ListaValores { get; set; }

        #endregion Properties

        /// <summary>
        /// Both lists start empty so that GetDto can add events and GetParametroRelatorio can count
        /// values without null checks.
        /// </summary>
        public CampoFormularioDto() {
            ListaEventos = new List<EventoObjetoDto>();
            ListaValores = new List<ParametroRelatorio.CampoValores>();
        }

        #region PublicMethods

        #region ReturnValues

        /// <summary>
        /// Retorna o valor do campo como decimal
        /// </summary>
        /// <returns>Valor do campo como decimal</returns>
        public decimal GetValorDecimal() {
            // Only a null value yields zero. An empty or blank string goes through parsing, fails
            // and throws.
            if (this.Valor != null) {
                NumberStyles NumberStyle = NumberStyles.Number | NumberStyles.AllowCurrencySymbol;
                CultureInfo Culture = CultureInfo.CreateSpecificCulture("en-US");

                string valorDecimal;

                // When the text has both a comma and a dot, dots are read as thousands separators
                // and the comma as the decimal mark, so "1.234,56" becomes "1234.56" and parses to
                // 1234.56. With only a comma, that comma is the decimal mark, so "12,5" becomes
                // "12.5". A lone dot is left alone, so "1.234" parses as 1.234.
                if (this.Valor.Contains(",") && this.Valor.Contains(".")) {
                    valorDecimal = Valor.Replace(".", string.Empty).Replace(",", ".");
                }
                else {
                    valorDecimal = Valor.Replace(",", ".");
                }

                decimal valor;

                // Parsing uses en-US rules, so after the rewrite above the dot is the only decimal
                // mark. Text with two dots and no comma, such as "1,234,567" rewritten to
                // "1.234.567", fails and throws.
                if (decimal.TryParse(valorDecimal, NumberStyle, Culture, out valor)) {
                    return valor;
                }
                else {
                    throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0} no formato Decimal", this.Id));
                }
            }
            return new decimal();
        }

        /// <summary>
        /// Retorna o valor do campo como double
        /// </summary>
        /// <returns>Valor do campo como double</returns>
        public double GetValorDouble() {
            // Only a null value yields 0.0. An empty string fails to parse and throws.
            if (this.Valor != null) {
                const NumberStyles NumberStyle = NumberStyles.Number | NumberStyles.AllowCurrencySymbol;
                var Culture = CultureInfo.CreateSpecificCulture("en-US");

                string valorDouble;

                // Same separator rule as GetValorDecimal: "1.234,56" becomes "1234.56", while
                // "12,5" becomes "12.5".
                if (this.Valor.Contains(",") && this.Valor.Contains(".")) {
                    valorDouble = this.Valor.Replace(".", string.Empty).Replace(",", ".");
                }
                else {
                    valorDouble = Valor.Replace(",", ".");
                }

                double valor;

                if (double.TryParse(valorDouble, NumberStyle, Culture, out valor)) {
                    return valor;
                }
                throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0} no formato Double", this.Id));
            }
            return new double();
        }

        /// <summary>
        /// Retorna o valor do campo como string
        /// </summary>
        /// <returns>Valor do campo como string</returns>
        public string GetValorString() {
            // Null is returned as an empty string, so callers never see null from this getter.
            return Valor ?? string.Empty;
        }

        /// <summary>
        /// Retorna o valor do campo como DateTime
        /// </summary>
        /// <returns>Valor do campo como DateTime</returns>
        public DateTime? GetValorDateTime() {
            if (this.Valor != null) {
                DateTime valor;
                // Parsing uses the current thread culture, so the accepted day and month order
                // follows the request culture. An empty string throws, and only null returns null.
                if (DateTime.TryParse(this.Valor, out valor)) {
                    return valor;
                }
                else {
                    throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0} no formato de Data", this.Id));
                }
            }
            return null;
        }

        /// <summary>
        /// Retorna o valor do campo como Integer
        /// </summary>
        /// <returns>Valor do campo como Integer</returns>
        public int GetValorInteger() {
            if (this.Valor != null) {
                int valor;

                // Parsing uses the current culture with integer style, so "1.000" or "12,5" throw
                // instead of being truncated.
                if (int.TryParse(this.Valor, out valor)) {
                    return valor;
                }
                else {
                    throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0} no formato Inteiro", this.Id));
                }
            }
            return 0;
        }

        /// <summary>
        /// Retorna o valor do campo como Boolean
        /// </summary>
        /// <returns>Valor do campo como Boolean</returns>
        public bool GetValorBoolean() {
            if (this.Valor != null) {
                bool valor;
                // bool.TryParse accepts only "true" or "false" in any case. "1" and "0" throw
                // here, even though SetValor accepts them.
                if (bool.TryParse(Convert.ToString(this.Valor).ToLower(), out valor)) {
                    return valor;
                }
                else {
                    throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0} no formato Booleano", this.Id));
                }
            }
            return false;
        }

        #endregion ReturnValues

        /// <summary>
        /// Define o valor do campo
        /// </summary>
        /// <param name="value">Valor que será adicionado ao campo.</param>
        public void SetValor(object value) {
            // Boolean fields are normalised to "True", "False" or null so that GetValorBoolean can
            // read them back. "1" and "0" map to "True" and "False", and anything else becomes
            // null, which GetValorBoolean reads as false.
            if (Tipo == TipoBanco.Boolean)
                Valor = Convert.ToString(value).ToLower() == "false" || Convert.ToString(value) == "0" ? "False" :
                        Convert.ToString(value).ToLower() == "true" || Convert.ToString(value) == "1" ? "True" : null;
            else
                Valor = Convert.ToString(value);
        }

        #endregion PublicMethods



        #region StaticMethods

        /// <summary>
        /// Retorna o DTO do campo do formulário de acordo com o campo formulario passado
        /// </summary>
        /// <param name="campo">Campo do formulário de origem para os dados</param>
        /// <returns>Dto do campo do formulário</returns>
        public static CampoFormularioDto GetDto(CampoFormulario campo) {
            // Builds the view DTO from a domain field. Value-related members such as Valor and
            // ListaValores are not filled here.
            var dto = new CampoFormularioDto {
                Id = campo.Id,
                IdFormulario = campo.Formulario.Id,
                CampoTabela = campo.CampoTabela,
                CampoTabelaOriginal = campo.CampoTabelaOriginal,
                Label = campo.Label,
                PosicaoLabel = campo.PosicaoLabel,
                Tamanho = campo.Tamanho,
                PosicaoLinha = campo.PosicaoLinha,
                PosicaoColuna = campo.PosicaoColuna,
                TamanhoColuna = campo.TamanhoColuna,
                ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial),
                ApenasLeitura = campo.ApenasLeitura,
                ExibeGrid = campo.ExibeGrid,
                Visivel = campo.Visivel,
                Requerido = campo.Requerido,
                Mascara = campo.Mascara,
                MascaraGrid = string.IsNullOrEmpty(campo.MascaraGrid) && campo.Tipo == TipoBanco.Decimal ? string.Format("d{0}", campo.CasasDecimais == 0 ? 2 : campo.CasasDecimais) : campo.MascaraGrid,
                FlagChave = campo.FlagChave,
                CampoPk = campo.Formulario.CamposChave.Any(x => x.CampoFormulario.Id == campo.Id),
                Alias = campo.Alias,
                CasasDecimais = campo.CasasDecimais,
                GridPosicao = campo.GridPosicao,
                GridTamanho = campo.GridTamanho,
                FlagFiltro = campo.FlagFiltro,
                FlagSelecionadoPesquisaUnificada = campo.FlagSelecionadoPesquisaUnificada,
                FlagParametro = campo.FlagParametro,
                Link = campo.Link,
                ImagemLink = campo.ImagemLink,
                LocalRender = campo.LocalRender,
                FlagMultiValue = campo.FlagMultiValue,
                Estilo = campo.Estilo
            };

            // The mask is sent by its enum member name. Without a value, MascaraEspecifica stays
            // null.
            if (campo.MascaraEspecifica.HasValue) {
                dto.MascaraEspecifica = Enum.GetName(typeof(EMascaraEspecifica), campo.MascaraEspecifica);
            }

            foreach (EventoObjeto e in campo.EventosObjeto) {
                dto.ListaEventos.Add(EventoObjetoDto.GetDto(e));
            }

            // Tipo is assigned after the initializer, so the MascaraGrid default above reads
            // campo.Tipo and not the DTO's value.
            dto.Tipo = campo.Tipo;
            dto.CampoHtml = (campo.CampoHtml).ToString();
            // The cast yields null for fields that are not lookup fields, and the nested GetDto
            // then returns null. Views must therefore tolerate a null CampoFormularioPesquisa.
            dto.CampoFormularioPesquisa = CampoFormularioPesquisaDto.GetDto(campo as CampoFormularioPesquisa);
            // The rendered HTML is produced after every other property is copied.
            dto.ObjetoHtml = campo.ToHtml(string.Empty);
            return dto;
        }
      

        /// <summary>
        /// Gets the parametro relatorio.
        /// </summary>
        /// <returns>ParametroRelatorio.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Tipo de campo nao encontrado</exception>
        public ParametroRelatorio GetParametroRelatorio() {
            var parametroRelatorio = new ParametroRelatorio();

            parametroRelatorio.IdParametro = Id;
            parametroRelatorio.Label = Label;

            // Report parameters carry booleans as "1" or "0". Any text other than "true" in any
            // case becomes "0".
            if (Tipo == TipoBanco.Boolean)
                parametroRelatorio.Valor = Valor != null && Valor.ToLower() == "true" ? "1" : "0";
            else
                parametroRelatorio.Valor = Valor;

            parametroRelatorio.ValorDefault1 = null;
            parametroRelatorio.ValorDefault2 = null;
            parametroRelatorio.ListaValores = this.ListaValores;
            parametroRelatorio.TipoParametro = ParametroRelatorio.TipoParametroEnum.Comum;
            // The parameter is single-valued only when no multi-value entries were collected. The
            // constructor keeps ListaValores non-null, so Count is always safe here.
            parametroRelatorio.FlagValorUnico = this.ListaValores.Count == 0;

            // With an alias the referenced column is qualified, so Alias "c" and CampoTabela
            // "Nome" give "c.Nome".
            if (!string.IsNullOrEmpty(Alias))
                parametroRelatorio.CampoReferente = Alias + "." + CampoTabela;
            else
                parametroRelatorio.CampoReferente = CampoTabela;

            switch (Tipo) {
                case TipoBanco.Inteiro:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.Inteiro;
                    break;

                case TipoBanco.String:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                    break;

                case TipoBanco.Decimal:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.Decimal;
                    break;

                case TipoBanco.DateTime:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.DateTime;
                    break;

                case TipoBanco.Boolean:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.Checkbox;
                    break;

                // Time values are passed to the report as DateTime parameters.
                case TipoBanco.Time:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.DateTime;
                    break;

                // Binary fields leave TipoCampo at its default value.
                case TipoBanco.Binario:
                    break;

                case TipoBanco.Date:
                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.Date;
                    break;

                // Any TipoBanco member not listed above throws, so a new member needs its own case
                // here.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return parametroRelatorio;
        }

        #endregion StaticMethods
    }
}
