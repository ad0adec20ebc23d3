/*
 * Describes one report filter parameter: its field type, how it is drawn on the filter screen and
 * how the values the user picks become SQL text. GetParametroHtml reads the configuration
 * properties and emits the HTML, plus the jQuery script for the company selection. The runtime
 * values arrive later, in Valor for a single value or in ListaValores for operator/value entries.
 * The SQL helpers pass those values through ConverteValor, which converts by the instance's
 * TipoCampo, and through GetValorCampoFormatado, which quotes or casts them as SQL literals, while
 * GetSinalComparador and GetSinalRender map each comparison to its SQL operator and its display
 * text.
 */
using FrameworkMVC.Code;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Repositorio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    /// <summary>
    /// Configuration properties are plain get/set values, while Valor and ListaValores carry
    /// [XmlIgnore]. They stay out of the XML form and must be filled per request before any SQL
    /// method is called.
    /// </summary>
    public class ParametroRelatorio
    {
        #region Public Enum's

        /// <summary>
        /// Field type of the parameter; it picks the conversion branch in ConverteValor, the
        /// literal format in GetValorCampoFormatado and the CSS class of the text inputs in
        /// GetParametroHtml.
        /// </summary>
        public enum TipoCampoEnum
        {
            String = 0,
            Inteiro = 1,
            Checkbox = 2,
            Date = 3,
            DateTime = 4,
            Decimal = 5,
        }
        /// <summary>
        /// The declared order is the order of the options in the operator combo, and the member
        /// names are what CondicaoFixa is compared against when the combo is limited to one
        /// operator.
        /// </summary>
        public enum TipoComparacaoEnum
        {
            Igual,
            Maior,
            MaiorIgual,
            Menor,
            MenorIgual,
            Between
        }
        /// <summary>
        /// Only read for Pesquisa parameters: ComboBox builds select lists from ListaPesquisa,
        /// while Pesquisa builds a code input, a search button and a read-only description field.
        /// </summary>
        public enum FormaRenderizacaoPesquisaEnum
        {
            ComboBox,
            Pesquisa
        }
        /// <summary>
        /// Comum renders free text inputs and Pesquisa renders lookup fields. Sistema renders
        /// markup only for the company selection, and any other Sistema parameter yields an empty
        /// string.
        /// </summary>
        public enum TipoParametroEnum
        {
            Comum,
            Pesquisa,
            Sistema
        }
        /// <summary>
        /// Only applied to Comum parameters: Abaixo clears floats so the field starts a new row,
        /// and Lado keeps it on the same row with a left margin.
        /// </summary>
        public enum FormaRenderizacaoTelaEnum
        {
            Abaixo,
            Lado
        }
        /// <summary>
        /// Of these values, GetParametroHtml gives markup only to SelecaoEmpresas.
        /// </summary>
        public enum ParametroSistemaEnum
        {
            EmpresaLogada,
            UsuarioLogado,
            SelecaoEmpresas
        }
        public enum CampoTipoEnum
        {
            Campo,
            Sql
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Leaves every property at its type default; XmlSerializer needs a public parameterless
        /// constructor to rebuild instances.
        /// </summary>
        public ParametroRelatorio()
        {
        }

        /// <summary>
        /// Sets the type and id, makes CampoReferente equal to the id, clears every flag and places
        /// the field below the previous one. Label, the defaults, Valor and ListaValores stay null
        /// until set.
        /// </summary>
        public ParametroRelatorio(ParametroRelatorio.TipoCampoEnum tipo, String idParametro)
        {
            this.TipoCampo = tipo;
            this.IdParametro = idParametro;
            this.FlagValorUnico = false;
            this.FlagSelecionado = false;
            this.FlagObrigatorio = false;
            this.FormaRenderizacaoTela = FormaRenderizacaoTelaEnum.Abaixo;
            this.CampoReferente = idParametro;
            this.Ordem = 0;
        }

        #endregion

        #region Propriedades

        public TipoCampoEnum TipoCampo { get; set; }
        public String IdParametro { get; set; }
        /// <summary>
        /// Appended after IdParametro and "_label" to form the id of the label div.
        /// </summary>
        public String CampoReferente { get; set; }
        public String Label { get; set; }
        /// <summary>
        /// When never set this is Comum, the enum member with value 0.
        /// </summary>
        public TipoParametroEnum TipoParametro { get; set; }
        /// <summary>
        /// When never set this is ComboBox, the enum member with value 0.
        /// </summary>
        public FormaRenderizacaoPesquisaEnum FormaRenderizacaoPesquisa { get; set; }
        public String IdFormularioPesquisa { get; set; }
        /// <summary>
        /// Semicolon-separated "value=text" entries that fill the combo options when
        /// FormaRenderizacaoPesquisa is ComboBox; a non-empty value also makes Selecionavel return
        /// false.
        /// </summary>
        public String ListaPesquisa { get; set; }
        /// <summary>
        /// When true the parameter holds one value: the operator combo, the add button and the list
        /// panel are not rendered. Only then may GetValorParametroUnico and
        /// GetValorParametroUnicoSql be called.
        /// </summary>
        public Boolean FlagValorUnico { get; set; }
        public Boolean FlagSelecionado { get; set; }
        /// <summary>
        /// Initial values of the first and second inputs; in combo mode they preselect the option
        /// whose value matches exactly.
        /// </summary>
        public String ValorDefault1 { get; set; }
        public String ValorDefault2 { get; set; }
        /// <summary>
        /// When set, must equal one TipoComparacaoEnum member name, such as "MaiorIgual", and the
        /// operator combo then lists only that operator.
        /// </summary>
        public String CondicaoFixa { get; set; }
        /// <summary>
        /// Shows the asterisk. The "requerido" class goes on the inputs only for single-value
        /// parameters, and on the list panel for multi-value ones.
        /// </summary>
        public Boolean FlagObrigatorio { get; set; }
        /// <summary>
        /// Hides the selection square even when Selecionavel returns true.
        /// </summary>
        public Boolean RemoverSelecionavel { get; set; }
        /// <summary>
        /// Read only when TipoParametro is Sistema; null or any value other than SelecaoEmpresas
        /// renders nothing there.
        /// </summary>
        public ParametroSistemaEnum? ParametroSistema { get; set; }
        public Boolean FlagMaisFiltros { get; set; }
        public int Ordem { get; set; }
        public FormaRenderizacaoTelaEnum FormaRenderizacaoTela { get; set; }

        #endregion

        #region Valores do Campo

        /// <summary>
        /// Runtime single value read by GetValorParametroUnico and GetValorParametroUnicoSql.
        /// </summary>
        [XmlIgnore]
        public object Valor { get; set; }

        /// <summary>
        /// Utilizado com o Parametro valor Unico.
        /// </summary>
        public object GetValorParametroUnico()
        {
            // Refuses multi-value parameters, whose values live in ListaValores. The result is
            // whatever ConverteValor gives, so null becomes the string "Null" and a Date becomes a
            // CAST expression.
            if (!this.FlagValorUnico) throw new IxviniaWebException("Somente parametros que permitem único valor podem ser usados em comparação. Campo: " + this.IdParametro);
            object valor = this.ConverteValor(this.Valor);
            return valor;
        }

        /// <summary>
        /// Unlike GetValorParametroUnico, this throws a plain Exception when the parameter is
        /// multi-value.
        /// </summary>
        public String GetValorParametroUnicoSql()
        {
            if (!this.FlagValorUnico) throw new Exception("Somente parametros que permitem único valor podem ser usados em comparação. Campo: " + this.IdParametro);

            string retorno;
            // Null yields the bare SQL keyword. For String, apostrophes are doubled but no
            // surrounding quotes are added, so it's becomes it''s and the caller must quote it.
            // Date and DateTime already come back from ConverteValor as CAST expressions, and an
            // unparsable Inteiro comes back as "0".
            if (Valor == null)
                retorno = "Null";
            else if (this.TipoCampo == TipoCampoEnum.String)
                retorno = this.ConverteValor(this.Valor).ToString().Replace("'", "''");
            else
                retorno = this.ConverteValor(this.Valor).ToString();

            return retorno;
        }

        /// <summary>
        /// Builds a SQL literal from raw text according to the tipoCampo argument, giving the
        /// literal NULL for null or empty text in every branch.
        /// </summary>
        public string GetValorCampoFormatado(TipoCampoEnum tipoCampo, String valorReferencia)
        {
            string retorno = String.Empty;
            // Dates are read day/month/year, so "05/03/2021" is 5 March, not 3 May.
            IFormatProvider provider = new System.Globalization.CultureInfo("pt-BR").DateTimeFormat;
            switch (tipoCampo)
            {
                case TipoCampoEnum.Date:
                    // A date like "25/12/2020" becomes Cast('2020/12/25' as DateTime); the '/' in
                    // the custom format is written as the current culture's date separator. Text
                    // that does not parse makes DateTime.Parse throw FormatException.
                    var datetime = !string.IsNullOrEmpty(valorReferencia) ? (DateTime?)DateTime.Parse(valorReferencia, provider) : default(DateTime?);
                    retorno = datetime.HasValue ? String.Format("Cast('{0:yyyy/MM/dd}' as DateTime)", datetime) : "NULL";
                    break;
                case TipoCampoEnum.DateTime:
                    // Same as Date but keeps the time on a 24-hour clock, so "25/12/2020 14:05:09"
                    // becomes Cast('2020/12/25 14:05:09' as DateTime).
                    var datehour = !string.IsNullOrEmpty(valorReferencia) ? (DateTime?)DateTime.Parse(valorReferencia, provider) : default(DateTime?);
                    retorno = datehour.HasValue ? String.Format("Cast('{0:yyyy/MM/dd HH:mm:ss}' as DateTime)", datehour) : "NULL";
                    break;
                case TipoCampoEnum.String:
                    // Wraps the text in apostrophes and doubles any inside, so it's becomes
                    // 'it''s'. ConverteValor here follows the instance's TipoCampo, not the
                    // tipoCampo argument.
                    retorno = string.IsNullOrEmpty(valorReferencia) ? "NULL" : "'" + this.ConverteValor(valorReferencia).ToString().Replace("'", "''") + "'";
                    break;
                default:
                    // Numeric types go through ConverteValor, so on an Inteiro parameter "12"
                    // yields 12 and text that is not a number yields 0.
                    retorno = string.IsNullOrEmpty(valorReferencia) ? "NULL" : this.ConverteValor(valorReferencia).ToString();
                    break;
            }
            return retorno;
        }

        /// <summary>
        /// indice selects the output: "0" and "1" give Valor1 and Valor2 of the first entry in
        /// ListaValores, "*" builds the operator text, and any other string returns an empty
        /// string.
        /// </summary>
        public String GetValorParametroListaBetweenSql(String indice)
        {
            // An empty list becomes the SQL NULL literal rather than an empty string.
            if (this.ListaValores.Count == 0)
                return "NULL";

            string retorno = String.Empty;
            switch (indice)
            {
                case "0":
                    retorno = this.GetValorCampoFormatado(this.TipoCampo,
                        System.Convert.ToString(this.ConverteValor(this.ListaValores[0].Valor1)));
                    break;
                case "1":
                    retorno = this.GetValorCampoFormatado(this.TipoCampo,
                                    System.Convert.ToString(this.ConverteValor(this.ListaValores[0].Valor2)));
                    break;
                case "*":
                    string sSQL = string.Empty;
                    // Each pass writes the entry's operator from GetSinalComparador followed by
                    // values taken from ListaValores[0], with a Between entry writing Valor1 and
                    // Valor2 joined by " e ". A single Igual entry whose Valor1 is 5 on an Inteiro
                    // parameter gives "= 5".
                    foreach (ParametroRelatorio.CampoValores item in this.ListaValores)
                    {                        
                        if(!string.IsNullOrEmpty(sSQL))
                        {
                            sSQL += ", ";
                        }

                        if (item.TipoComparacao == TipoComparacaoEnum.Between)
                            sSQL = string.Format("{0}{1} {2} e {3}",
                                        !string.IsNullOrEmpty(sSQL) ? ", " : "",
                                        GetSinalComparador(item.TipoComparacao),
                                        this.GetValorCampoFormatado(this.TipoCampo, System.Convert.ToString(this.ConverteValor(this.ListaValores[0].Valor1))),
                                        this.GetValorCampoFormatado(this.TipoCampo, System.Convert.ToString(this.ConverteValor(this.ListaValores[0].Valor2))));
                        else
                            sSQL = string.Format("{0}{1} {2}",
                                        !string.IsNullOrEmpty(sSQL) ? ", " : "",
                                        GetSinalComparador(item.TipoComparacao),
                                        this.GetValorCampoFormatado(this.TipoCampo,
                                        System.Convert.ToString(this.ConverteValor(this.ListaValores[0].Valor1))));
                    }
                    retorno = sSQL;
                    break;
            }
            return retorno;
        }

        #region Valores Multiplos

        /// <summary>
        /// Runtime multi-value entries, each an operator with one or two values. The constructors
        /// do not create the list, so it is null until assigned.
        /// </summary>
        [XmlIgnore]
        public IList<CampoValores> ListaValores { get; set; }

        /// <summary>
        /// One filter entry added by the user; Valor2 is only read for a Between comparison or when
        /// index "1" is requested.
        /// </summary>
        public class CampoValores
        {
            public object Valor1 { get; set; }
            public ParametroRelatorio.TipoComparacaoEnum TipoComparacao { get; set; }
            public object Valor2 { get; set; }
        }

        #endregion

        #region Metodos Auxiliares

        /// <summary>
        /// Converts a raw value into its SQL-ready form according to this instance's TipoCampo. The
        /// return type varies by branch (string, long, int or float), and callers turn it into text
        /// with ToString or Convert.ToString.
        /// </summary>
        public object ConverteValor(object valor)
        {
            object retorno;
            // Null becomes the string "Null", not a null reference, so callers always get an
            // object back.
            if (valor == null)
            {
                retorno = "Null";
            }
            else
            {
                long resultNumber;
                DateTime resultDate;
                string corrigeData;
                switch (this.TipoCampo)
                {
                    case TipoCampoEnum.String:
                        retorno = Convert.ToString(valor);
                        break;
                    case TipoCampoEnum.Inteiro:
                        // Text that does not parse as a 64-bit integer yields 0 instead of
                        // throwing, while "42" gives 42.
                        retorno = long.TryParse(Convert.ToString(valor), out resultNumber) ? resultNumber : 0;
                        break;
                    case TipoCampoEnum.DateTime:
                        // TryParse reads the text under the current culture. A parsed value is
                        // rebuilt field by field, zero-padded, as "yyyy-MM-dd HH:mm:ss" whatever
                        // the culture, so 7 March 2021 09:05:00 becomes CAST('2021-03-07 09:05:00'
                        // AS DATETIME). Unparsable text becomes "Null".
                        if (DateTime.TryParse(Convert.ToString(valor), out resultDate))
                        {
                            corrigeData = Convert.ToString(resultDate.Year).PadLeft(4, '0') + "-" +
                                Convert.ToString(resultDate.Month).PadLeft(2, '0') + "-" +
                                Convert.ToString(resultDate.Day).PadLeft(2, '0') + " " +
                                Convert.ToString(resultDate.Hour).PadLeft(2, '0') + ":" +
                                Convert.ToString(resultDate.Minute).PadLeft(2, '0') + ":" +
                                Convert.ToString(resultDate.Second).PadLeft(2, '0');
                            retorno = "CAST('" + corrigeData + "' AS DATETIME)";
                        }
                        else
                            retorno = "Null";
                        break;
                    case TipoCampoEnum.Date:
                        // Same as DateTime but drops the time part, giving CAST('2021-03-07' AS
                        // DATETIME) for the same date.
                        if (DateTime.TryParse(Convert.ToString(valor), out resultDate))
                        {
                            corrigeData = Convert.ToString(resultDate.Year).PadLeft(4, '0') + "-" +
                                Convert.ToString(resultDate.Month).PadLeft(2, '0') + "-" +
                                Convert.ToString(resultDate.Day).PadLeft(2, '0');
                            retorno = "CAST('" + corrigeData + "' AS DATETIME)";
                        }
                        else
                            retorno = "Null";
                        break;
                    case TipoCampoEnum.Checkbox:
                        retorno = Convert.ToString(valor);
                        // The boxed result is an int: "1" gives 1, and text that is not a number
                        // makes Convert.ToInt32 throw FormatException.
                        retorno = Convert.ToInt32(valor);
                        break;
                    case TipoCampoEnum.Decimal:
                        float resultFloat;
                        // Parsed as a single-precision float under the current culture, which
                        // decides whether "3,5" or "3.5" reads as 3.5; unparsable text gives 0.
                        retorno = float.TryParse(Convert.ToString(valor), out resultFloat) ? resultFloat : 0;
                        break;
                    default:
                        // Reached only for a TipoCampo value outside the enum.
                        throw new ArgumentOutOfRangeException();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Maps a comparison to the SQL operator used when building the filter text. Between yields
        /// the keyword "Between", and a value outside the enum throws.
        /// </summary>
        public static string GetSinalComparador(TipoComparacaoEnum comparacao)
        {
            string Sinal = String.Empty;

            switch (comparacao)
            {
                case TipoComparacaoEnum.Igual:
                    Sinal = "=";
                    break;
                case TipoComparacaoEnum.Maior:
                    Sinal = ">";
                    break;
                case TipoComparacaoEnum.MaiorIgual:
                    Sinal = ">=";
                    break;
                case TipoComparacaoEnum.Menor:
                    Sinal = "<";
                    break;
                case TipoComparacaoEnum.MenorIgual:
                    Sinal = "<=";
                    break;
                case TipoComparacaoEnum.Between:
                    Sinal = "Between";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ParametroRelatorio GetComparador");
            }

            return Sinal;
        }

        /// <summary>
        /// Same mapping as GetSinalComparador but for display in the operator combo, where Between
        /// shows as "entre".
        /// </summary>
        public static string GetSinalRender(TipoComparacaoEnum comparacao)
        {
            string Sinal = String.Empty;

            switch (comparacao)
            {
                case TipoComparacaoEnum.Igual:
                    Sinal = "=";
                    break;
                case TipoComparacaoEnum.Maior:
                    Sinal = ">";
                    break;
                case TipoComparacaoEnum.MaiorIgual:
                    Sinal = ">=";
                    break;
                case TipoComparacaoEnum.Menor:
                    Sinal = "<";
                    break;
                case TipoComparacaoEnum.MenorIgual:
                    Sinal = "<=";
                    break;
                case TipoComparacaoEnum.Between:
                    Sinal = "entre";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ParametroRelatorio GetSinalRender");
            }

            return Sinal;
        }

        /// <summary>
        /// Renders the filter field for one parameter as an HTML string: the company selection
        /// panel, a checkbox, free-text inputs, lookup inputs or combos. Every non-system branch
        /// ends inside an outer wrapper div that is closed just before returning.
        /// </summary>
        public static String GetParametroHtml(ParametroRelatorio parametroRelatorio)
        {
            StringBuilder builder = new StringBuilder();
            String id = parametroRelatorio.IdParametro;

            if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
            {
                // The company table stays hidden until the script below opens it as a dialog. All
                // checkboxes share the parameter id as name, so the form posts every checked
                // company under one key.
                if (parametroRelatorio.ParametroSistema == ParametroSistemaEnum.SelecaoEmpresas)
                {
                    builder.AppendLine("<div id='pnSelecaoEmpresas' style='display: none;'>");
                    builder.AppendLine("<div class='form-label' id='" + parametroRelatorio.IdParametro + "_label" +
                            parametroRelatorio.CampoReferente + "' ><input type='checkbox' name='btnSelecionarTodos' id='btnSelecionarTodos' style='margin-left: 13px;margin-right: 13px;' title='Selecionar Todos/Remover Seleção'/>" + 
                            parametroRelatorio.Label + "</div>");

                    // Monta o html com a lista de empresas
                    StringBuilder htmlEmpresa = new StringBuilder();
                    // Each entry maps a company id to its display name. The current company starts
                    // checked, so at least one company is selected by default.
                    Dictionary<int, string> empresas = new RepoEmpresa().GetEmpresasSistema();
                    if(empresas.Count > 0)
                    {
                        foreach (var item in empresas)
                        {
                            htmlEmpresa.AppendLine("<tr>");
                            if (item.Key == ConfigurationApplication.EmpresaAtual.IdEmpresa)
                                htmlEmpresa.AppendLine(String.Format("<td style='text-align: center;padding: 5px;'><input type='checkbox' name='{0}' value='{1}' checked/></td>", id, item.Key));
                            else
                                htmlEmpresa.AppendLine(String.Format("<td style='text-align: center;padding: 5px;'><input type='checkbox' name='{0}' value='{1}'/></td>", id, item.Key));
                            htmlEmpresa.AppendLine(String.Format("<td style='text-align: center;padding: 5px;'>{0}</td>", item.Key));
                            htmlEmpresa.AppendLine(String.Format("<td style='padding: 5px;'>{0}</td>", item.Value));
                            htmlEmpresa.AppendLine("</tr>");
                        }
                    }

                    builder.AppendLine("<table class='tabelaRelatorio' cellspacing='0' cellspadding='0' border='1px solid #ccc' width='100%'>");
                    builder.AppendLine(htmlEmpresa.ToString());
                    builder.AppendLine("</table>");
                    builder.AppendLine("<input class='btnPadrao btnGravar' type='button' value='Selecionar' id='btnSelecionarEmpresas' style='float: right; '>");
                    builder.AppendLine("</div>");

                    // Script que verifica o clique no check que seleciona todas as empresas
                    builder.AppendLine("<script type='text/javascript' language='javascript'>");
                    // The header checkbox copies its state to every company checkbox.
                    builder.AppendLine("$('#btnSelecionarTodos').click(function(){");
                    builder.AppendLine(String.Format("    $('input[name=\"{0}\"]').prop('checked', $(this).prop('checked'));", id));
                    builder.AppendLine("});");
                    builder.AppendLine("$('#btnSelecionarEmpresas').click(function(){");
                    builder.AppendLine("        $('#pnSelecaoEmpresas').dialog('close');");
                    builder.AppendLine("});");
                    // Used as the dialog's beforeClose handler: it returns false when no company
                    // is checked, which keeps the dialog open, and shows a warning.
                    builder.AppendLine("function fcnVerificaEmpresas()");
                    builder.AppendLine("{");
                    builder.AppendLine("if ($(\"input[name='" + id + "']:checked\").length == 0)");
                    builder.AppendLine("    {");
                    builder.AppendLine("        utils.ShowMessage('É necessário informar pelo menos uma empresa','Atenção');");
                    builder.AppendLine("        return false;");
                    builder.AppendLine("    }");
                    builder.AppendLine("}");
                    // The panel opens only through the shortcut Ctrl plus key code 117. Closing
                    // destroys the dialog, so it is built anew the next time.
                    builder.AppendLine("$(document).bind('keydown', function (e) {");
                    builder.AppendLine("    if (e.keyCode == 117 && e.ctrlKey == true) {");
                    builder.AppendLine("       $('#pnSelecaoEmpresas').dialog({");
                    builder.AppendLine("           modal: true,");
                    builder.AppendLine("           resizable: false,");
                    builder.AppendLine("           width: 400,");
                    builder.AppendLine("           title: 'Seleção de Empresas',");
                    builder.AppendLine("           position: ['center', 10],");
                    builder.AppendLine("           open: function(){$('#btnSelecionarEmpresas').focus();},");
                    builder.AppendLine("           beforeClose: fcnVerificaEmpresas,");
                    builder.AppendLine("           close: function(){$('#pnSelecaoEmpresas').dialog('destroy');}");
                    builder.AppendLine("       });");
                    builder.AppendLine("    }");
                    builder.AppendLine("});");
                    builder.AppendLine("</script>");

                    return builder.ToString();
                }
                else
                    return String.Empty;
            }
            else
            {
                // The outer wrapper differs: Comum fields flow according to FormaRenderizacaoTela,
                // while Pesquisa fields take the full width on their own row.
                if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Comum)
                {
                    // Qdo o parametro é Comum, o estilo visual é diferente da Pesquisa
                    if (parametroRelatorio.FormaRenderizacaoTela == ParametroRelatorio.FormaRenderizacaoTelaEnum.Abaixo)
                    {   
                        builder.AppendLine("<div class='left' style='background-color: transparent; width: auto; clear: both; margin-top: 10px;'>");
                    }
                    else
                    {
                        builder.AppendLine("<div class='left' style='background-color: transparent; width: auto; margin-left: 10px;'>");
                    }
                }
                else
                {
                    builder.AppendLine("<div class='left' style='background-color: transparent; width: 100%    ; clear: both;'>");
                }

                if (parametroRelatorio.FlagObrigatorio)
                {
                    builder.Append("<span class='campo-requerido'>*</span>");
                }

                // The selection square appears only for multi-value, non-checkbox parameters
                // without a fixed lookup list, and its class reflects FlagSelecionado.
                if (parametroRelatorio.Selecionavel() && !parametroRelatorio.RemoverSelecionavel)
                {
                    // Render a quadrado de seleção
                    builder.AppendLine(String.Format("<div id='seleciona_{0}' class='flagSelecao {1}' />", parametroRelatorio.IdParametro,
                        parametroRelatorio.FlagSelecionado ? "flagSelecaoSelecionado" : "flagSelecaoNaoSelecionado"));
                }

                // Checkbox parameters render only a div carrying the label as text and title, with
                // no operator combo, value inputs or add button.
                if (parametroRelatorio.TipoCampo == TipoCampoEnum.Checkbox)
                {
                    builder.AppendLine(String.Format("<div id='{0}' name='{0}' class='chk' title='{1}' style='font-size: 13px !important;'>{1}", id, parametroRelatorio.Label));
                }
                else
                {
                    // With IdParametro "cliente" and CampoReferente "cliente", the label id is
                    // "cliente_labelcliente".
                    builder.AppendLine("<div class='form-label' id='" + parametroRelatorio.IdParametro + "_label" +
                            parametroRelatorio.CampoReferente + "' >" + parametroRelatorio.Label + "</div>");

                    // Combo de parametros
                    if (!parametroRelatorio.FlagValorUnico)
                    {
                        builder.AppendLine("<select name='operador_" + id + "' id='operador_" + id + "' rel='" + id + "' class='operador left' style='height: 20px;'>");
                        // Enum.GetValues returns the members in value order, so without
                        // CondicaoFixa all six operators appear as =, >, >=, <, <=, entre. With
                        // CondicaoFixa only the matching name appears, and a name matching no
                        // member leaves the select empty.
                        Array values = Enum.GetValues(typeof(ParametroRelatorio.TipoComparacaoEnum));
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (String.IsNullOrEmpty(parametroRelatorio.CondicaoFixa))
                            {
                                builder.AppendLine(String.Format("<option value='{0}'>{1}</option>", values.GetValue(i), GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)values.GetValue(i))));
                            }
                            else
                            {
                                if (parametroRelatorio.CondicaoFixa == Convert.ToString(values.GetValue(i)))
                                {
                                    builder.AppendLine(String.Format("<option value='{0}'>{1}</option>", values.GetValue(i), GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)values.GetValue(i))));
                                }
                            }
                        }
                        builder.AppendLine("</select>");
                    }

                    // Campos de Valor do parametro
                    if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Comum)
                    {
                        // CSS class per type: numero for Inteiro, datepicker for Date,
                        // datetimepicker for DateTime, and money plus a decimal='2' attribute for
                        // Decimal; String gets none.
                        string classeCss = "";
                        string format = "";
                        switch (parametroRelatorio.TipoCampo)
                        {
                            case ParametroRelatorio.TipoCampoEnum.Inteiro:
                                classeCss += " numero";
                                break;
                            case ParametroRelatorio.TipoCampoEnum.Date:
                                classeCss += " datepicker";
                                break;
                            case ParametroRelatorio.TipoCampoEnum.DateTime:
                                classeCss += " datetimepicker";
                                break;
                            case ParametroRelatorio.TipoCampoEnum.Decimal:
                                classeCss += " money";
                                format = "decimal='2'";
                                break;
                        }

                        // Two inputs are always written, {id}_1 visible and {id}_2 hidden with
                        // display: none, seeded from ValorDefault1 and ValorDefault2. Both get "
                        // requerido" only when the parameter is both required and single-valued.
                        builder.AppendLine(string.Format("<input type='text' name='{0}_1' id='{0}_1' title='{1}' value='{4}' class='{2}{5}' style='height: 20px; float: left;' {3} title='{6}'/>",
                            id,
                            parametroRelatorio.Label,
                            classeCss,
                            format,
                            parametroRelatorio.ValorDefault1 ?? "",
                            parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? " requerido" : "",
                            parametroRelatorio.Label));

                        builder.AppendLine(string.Format("<input type='text' name='{0}_2' id='{0}_2' title='{1}' style='height: 20px; float: left; display: none;' value='{4}' class='{2}{5}' {3} title='{6}'/>",
                            id,
                            parametroRelatorio.Label,
                            classeCss,
                            format,
                            parametroRelatorio.ValorDefault2 ?? "",
                            parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? " requerido" : "",
                            parametroRelatorio.Label));

                    }
                    else // FrameworkMVC.Classes.Relatorio.ValueObjects.ParametroRelatorio.TipoParametroEnum.Pesquisa
                    {
                        // Each of the two lookup blocks (_1 visible, _2 hidden) holds a code
                        // input, a search button and a disabled description input, and its rel
                        // carries IdFormularioPesquisa. Single-value fields get a left offset of 0
                        // and multi-value ones 10.
                        if (parametroRelatorio.FormaRenderizacaoPesquisa == FormaRenderizacaoPesquisaEnum.Pesquisa)
                        {
                            builder.AppendLine(String.Format("<div class='form-item' style='width: 43%; left: {0}px; float: left;' id='{1}_1'>",
                                (parametroRelatorio.FlagValorUnico ? "0" : "10"),
                                id));

                            builder.AppendLine(String.Format("<div id='IdParamParametroRelatorio_{0}_1' rel='{1}' class='pesquisa'>",
                                id,
                                parametroRelatorio.IdFormularioPesquisa ?? ""));
                            builder.AppendLine("<div style='width:120px; float:left;'>");
                            // When IdFormularioPesquisa contains "entidade" in any letter case,
                            // the code input also gets the IdEntidade class and an onblur call to
                            // formataEntidade.
                            builder.AppendLine(string.Format(" <input type='text' id='idIdParamParametroRelatorio_{0}_1' name='idIdParamParametroRelatorio_{0}_1' style='width: 50%; height: 20px;' class='{1}{4}' value='{2}' {3} title='{5}'/>",
                                id,
                                (parametroRelatorio.IdFormularioPesquisa != null && parametroRelatorio.IdFormularioPesquisa.ToLower().Contains("entidade") ? "IdEntidade" : ""),
                                parametroRelatorio.ValorDefault1 ?? "",
                                (parametroRelatorio.IdFormularioPesquisa != null && parametroRelatorio.IdFormularioPesquisa.ToLower().Contains("entidade") ? "onblur='$(this).formataEntidade();'" : ""),
                                parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? " requerido" : "",
                                parametroRelatorio.Label));
                            builder.AppendLine(String.Format(" <input type='button' class='btnBusca' id='btnIdParamParametroRelatorio_{0}_1' style='width: 50%;'/>",
                                id));
                            builder.AppendLine("</div>");
                            builder.AppendLine("<div style='width:63%; float:left;margin-left: -30px;'>");
                            builder.AppendLine(String.Format(" <input type='text' id='dscIdParamParametroRelatorio_{0}_1' name='dscIdParamParametroRelatorio_{0}_1' disabled='disabled' style='width:100%; height: 20px;'/>",
                                id));
                            builder.AppendLine("</div>");
                            builder.AppendLine("</div>");
                            builder.AppendLine("</div>");

                            builder.AppendLine(String.Format("<div class='form-item' style='width: 43%; left: {0}px;  float: left; display: none;' id='{1}_2'>",
                                (parametroRelatorio.FlagValorUnico ? "0" : "10"),
                                id));
                            builder.AppendLine(String.Format("<div id='IdParamParametroRelatorio_{0}_2' rel='{1}' class='pesquisa'>",
                                id,
                                parametroRelatorio.IdFormularioPesquisa ?? ""));
                            builder.AppendLine("<div style='width:120px; float:left;'>");
                            builder.AppendLine(string.Format(" <input type='text' id='idIdParamParametroRelatorio_{0}_2' name='idIdParamParametroRelatorio_{0}_2' style='width: 50%; height: 20px;' class='{1}{4}' value='{2}' {3} title='{5}'/>",
                                id,
                                (parametroRelatorio.IdFormularioPesquisa != null && parametroRelatorio.IdFormularioPesquisa.ToLower().Contains("entidade") ? "IdEntidade" : ""),
                                parametroRelatorio.ValorDefault2 ?? "",
                                (parametroRelatorio.IdFormularioPesquisa != null && parametroRelatorio.IdFormularioPesquisa.ToLower().Contains("entidade") ? "onblur='$(this).formataEntidade();'" : ""),
                                parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? " requerido" : "",
                                parametroRelatorio.Label));
                            builder.AppendLine(String.Format(" <input type='button' class='btnBusca' id='btnIdParamParametroRelatorio_{0}_2' style='width: 50%;'/>",
                                id));
                            builder.AppendLine("</div>");
                            builder.AppendLine("<div style='width:63%; float:left;margin-left: -30px;'>");
                            builder.AppendLine(String.Format(" <input type='text' id='dscIdParamParametroRelatorio_{0}_2' name='dscIdParamParametroRelatorio_{0}_2' disabled='disabled' style='width:100%; height: 20px;'/>",
                                id));
                            builder.AppendLine("</div>");
                            builder.AppendLine("</div>");
                            builder.AppendLine("</div>");
                        }
                        else // FormaRenderizacaoPesquisaEnum.ComboBox
                        {
                            var options = new System.Text.StringBuilder();
                            var options2 = new System.Text.StringBuilder();
                            if (!string.IsNullOrEmpty(parametroRelatorio.ListaPesquisa))
                            {
                                var listaPesquisa = parametroRelatorio.ListaPesquisa;
                                // "A=Ativo;;I=Inativo" gives options A (Ativo), a blank option,
                                // then I (Inativo), and a trailing ';' also adds a blank option.
                                // Each combo marks as selected the option whose value equals its
                                // own default.
                                var itensLista = listaPesquisa.Split(';');
                                foreach (var ax in itensLista)
                                {
                                    if (string.IsNullOrEmpty(ax))
                                    {
                                        options.AppendLine("<option value=''></option>");
                                        options2.AppendLine("<option value=''></option>");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // An entry without '=' makes campoSql[1] throw, and
                                            // this is rethrown as IxviniaWebException. Text after
                                            // a second '=' is dropped.
                                            var campoSql = ax.Split('=');
                                            if (!string.IsNullOrEmpty(parametroRelatorio.ValorDefault1) && parametroRelatorio.ValorDefault1 == campoSql[0])
                                                options.AppendLine(string.Format("<option value='{0}' selected>{1}</option>", campoSql[0], campoSql[1]));
                                            else
                                                options.AppendLine(string.Format("<option value='{0}'>{1}</option>", campoSql[0], campoSql[1]));

                                            if (!string.IsNullOrEmpty(parametroRelatorio.ValorDefault2) && parametroRelatorio.ValorDefault2 == campoSql[0])
                                                options2.AppendLine(string.Format("<option value='{0}' selected>{1}</option>", campoSql[0], campoSql[1]));
                                            else
                                                options2.AppendLine(string.Format("<option value='{0}'>{1}</option>", campoSql[0], campoSql[1]));
                                        }
                                        catch (Exception e)
                                        {
                                            throw new IxviniaWebException("Valor na lista de Pesquisa com erro. Erro: " + e.Message);
                                        }
                                    }
                                }
                            }

                            // The first combo is visible and the second hidden, both carrying
                            // IdFormularioPesquisa in rel. Both get the requerido class only for
                            // required single-value parameters.
                            builder.AppendLine(string.Format("<select id='{0}_1' name='{0}_1' class='pesquisaCombo {3}' title='{1}' rel='{2}' style='height: 20px;float: left;'>",
                                id,
                                parametroRelatorio.Label,
                                parametroRelatorio.IdFormularioPesquisa ?? "",
                                parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? "requerido" : ""));
                            builder.AppendLine(options.ToString());
                            builder.AppendLine("</select>");

                            builder.AppendLine(string.Format("<select id='{0}_2' name='{0}_2' class='pesquisaCombo {3}' title='{1}' rel='{2}' style='height: 20px;float: left; display: none;'>",
                                id,
                                parametroRelatorio.Label,
                                parametroRelatorio.IdFormularioPesquisa ?? "",
                                parametroRelatorio.FlagObrigatorio && parametroRelatorio.FlagValorUnico ? "requerido" : ""));
                            builder.AppendLine(options2.ToString());
                            builder.AppendLine("</select>");
                        }
                    }

                    // Botao de adição somente para control exceto checkbox
                    if (!parametroRelatorio.FlagValorUnico)
                    {
                        // The add button gets class btnInsere for Comum fields and combos, or
                        // btnInserePesquisa with a -50px offset for lookup fields. pnlista_{id}
                        // holds the added entries and carries requerido whenever the parameter is
                        // mandatory.
                        builder.AppendLine(String.Format("<input type='button' class='btnPadrao btnNovo {0}' id='btnAdd_{1}' rel='{1}' style='background-repeat: no-repeat; width: 20px; height: 20px; padding: 0px; cursor: pointer; left: {2}px; top: -9px;'/>",
                            parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Comum || parametroRelatorio.FormaRenderizacaoPesquisa == FormaRenderizacaoPesquisaEnum.ComboBox ? "btnInsere" : "btnInserePesquisa",
                            id,
                            parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Comum || parametroRelatorio.FormaRenderizacaoPesquisa == FormaRenderizacaoPesquisaEnum.ComboBox ? "0" : "-50"));

                        builder.AppendLine(String.Format("<div id='pnlista_{0}' class='{1} ehdiv' title='{2}'></div>",
                            id,
                            parametroRelatorio.FlagObrigatorio ? "requerido" : "",
                            parametroRelatorio.Label));
                    }
                }
                // Closes the outer wrapper div opened at the start of the non-system branch.
                builder.AppendLine("</div>");
                return builder.ToString();
            }
        }

        /// <summary>
        /// True only for a parameter that takes several freely typed values: not a checkbox, not
        /// single-valued and with no ListaPesquisa. GetParametroHtml uses it to decide whether to
        /// draw the selection square.
        /// </summary>
        public Boolean Selecionavel()
        {
            return this.TipoCampo != TipoCampoEnum.Checkbox && !this.FlagValorUnico && string.IsNullOrEmpty(this.ListaPesquisa);
        }

        #endregion

        #endregion
    }
}
