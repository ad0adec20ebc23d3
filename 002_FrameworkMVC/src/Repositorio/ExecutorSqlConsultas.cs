/*
 * Builds and runs SQL Server SELECT commands for one configured query (_consulta), returning the
 * rows as a DataTable or as a row count. The public Select* methods call
 * ObterComandoComParametros, which builds the text in steps. First GerarComandoLimitFiltro adds
 * grid filter conditions as literal values: ANDed per operator, or a single OR group for the
 * unified search. Next, @ parameter names found in the base SELECT become numbered @P parameters
 * or inline list values. Then the $ placeholders become comparison operators. Paging or counting
 * wraps this final text. The query, connection string and provider are shared by all calls and
 * read each time a command is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Each instance holds one query definition and one connection string at a time, and the
    /// constructor is protected internal, so instances come only from inside the assembly or from
    /// derived types.
    /// </summary>
    public class ExecutorSqlConsultas : ExecutorBase
    {
        #region LOCAIS

        /// <summary>
        /// Classe que abstrai a consulta ao banco
        /// </summary>
        private ConsultaSimples _consulta;

        /// <summary>
        /// Propriedade privada para armazenamento do string de conexão ao banco de dados
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Propriedade privada para armazenamento do provider para consulta
        /// </summary>
        private readonly ProviderSqlServer _provider;

        #endregion

        #region CONSTRUTOR

        /// <summary>
        /// CONSTRUTOR PADRÃO
        /// </summary>
        /// <param name="consulta"></param>
        /// <param name="connectionString"></param>
        protected internal ExecutorSqlConsultas(ConsultaSimples consulta, string connectionString)
        {
            // The query and the connection string can both be swapped later through the setters,
            // but the provider is fetched once here and kept (readonly) for the life of the
            // executor.
            _consulta = consulta;
            _connectionString = connectionString;
            _provider = FactoryProvider.GetProvider();
        }

        #endregion CONSTRUTOR

        /// <summary>
        /// Manipula a string de conexão utilizada, setando uma nova 
        /// </summary>
        /// <param name="newConnectionstring"></param>
        public void SetConnectionstring(string newConnectionstring)
        {
            // Only commands built after this call use the new string, because ObterCommandSelect
            // and ObterComandoComParametros copy it into each new connection at build time.
            _connectionString = newConnectionstring;
        }

        /// <summary>
        /// Permite alterar o acesso a dados utilizado para execução de operações no banco de dados
        /// </summary>
        public void SetarAcessoDados(ConsultaSimples consulta)
        {
            // The new query replaces the base SELECT, grid fields, key fields and parameter
            // definitions read by every later command build.
            _consulta = consulta;
        }


        #region METODOS QUE GERAM ESPECIFICIDAD

        /// <summary>
        /// Método que modifica o comando select base da consulta principal, para inclusão dos filtros do grid
        /// </summary>
        /// <param name="filtros"></param>
        /// <param name="limit"></param> 
        /// <returns></returns>
        private string GerarComandoLimitFiltro(List<Models.FiltrosFormulario> filtros, int? limit, bool pesquisaUnificada)
        {
            // With a null or empty filter list the base SELECT is returned untouched, so no WHERE
            // clause or marker replacement takes place.
            string selectLimitFiltro = _consulta.ComandoSelect;

            if ( (filtros != null) && (filtros.Count > 0) )
            {                       
                // The unified search ORs one shared value across every matched field, while the
                // normal path ANDs a separate operator condition for each filter.
                if (pesquisaUnificada)
                    selectLimitFiltro = MontaFiltrosSelectUnificado(filtros);
                else
                    selectLimitFiltro = MontaFiltrosSelect(filtros);
            }
                
            return selectLimitFiltro;
        }

        /// <summary>
        /// Duplica as aspas simples de um valor que será incluído como literal no comando SQL
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            // Doubling quotes keeps the value inside a single SQL string literal, e.g. O'Brien
            // becomes O''Brien; null stays null, and concatenating null yields an empty string.
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Formata um valor de campo não textual para inclusão no comando SQL: números e binários
        /// são mantidos como estão, demais valores são incluídos como literal entre aspas
        /// </summary>
        private static string FormatarLiteralValor(string valor)
        {
            // Null returns null; when that null is passed to string.Replace as the new value, the
            // placeholder is simply removed.
            if (valor == null)
                return null;

            string texto = valor.Trim();
            decimal numero;
            // Only a sign and a decimal point are allowed, under the invariant culture, e.g. "
            // -12.5 " is returned as -12.5 with no quotes, while "1,5" fails to parse and ends up
            // quoted as '1,5'.
            if (decimal.TryParse(texto, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
                return texto;

            // A hex literal such as 0x1F (prefix matched case-insensitively, all remaining
            // characters hex digits) is kept bare; "0x" alone fails the length test and gets
            // quoted.
            if (texto.Length > 2 && texto.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && texto.Substring(2).All(Uri.IsHexDigit))
                return texto;

            // Every other value becomes a quoted literal built from the original untrimmed text,
            // e.g. abc becomes 'abc'.
            return "'" + EscaparAspas(valor) + "'";
        }

        /// <summary>
        /// Verifica se a expressão de ordenação contém apenas nomes de campos, separadores e direções
        /// </summary>
        private static string ValidarCampoOrdem(string campoOrdem)
        {
            // Accepted characters are letters, digits, underscore, dot, square brackets, comma and
            // space, so "t.Nome DESC, [Id]" passes and "Nome--" throws; null is returned as is.
            if (campoOrdem != null && !campoOrdem.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '[' || c == ']' || c == ',' || c == ' '))
                throw new ArgumentException("Campo de ordenação inválido.", "campoOrdem");

            return campoOrdem;
        }

        /// <summary>
        /// Monta a cláusula where de um comando select de acordo com os filtros recebidos do formulario
        /// </summary>        
        public string MontaFiltrosSelect(List<Models.FiltrosFormulario> filtros)
        {
            string where = "";
            string and = "";
            where = " WHERE ";
            and = " AND ";
            bool primeiro = true;
            string selectLimitFiltro = _consulta.ComandoSelect;
            string operador;

            string[] operadorSplit;
            string operadorSplitIn;

            // Each filter is compared with every grid field by IdCampo, so a filter with no
            // matching field adds nothing, and one that matches several fields adds one condition
            // per field.
            foreach (FrameworkMVC.Models.FiltrosFormulario filtrosFormulario in filtros)
            {
                foreach (FrameworkMVC.Classes.Consulta.CampoConsulta campo in _consulta.CamposGrid)
                {
                    if (campo.IdCampo == filtrosFormulario.Campo)
                    {
                        // @ValorFiltro1 and @ValorFiltro2 are text tokens that are replaced
                        // further down by literal values; they never become command parameters. An
                        // operator name not listed here leaves operador empty.
                        operador = "";
                        if (filtrosFormulario.Operador == "Igual")
                            operador = " = @ValorFiltro1 ";
                        else if (filtrosFormulario.Operador == "Comece com")
                            operador = " LIKE '" + EscaparAspas(filtrosFormulario.Valor) + "%' ";
                        else if (filtrosFormulario.Operador == "Termine com")
                            operador = " LIKE '%" + EscaparAspas(filtrosFormulario.Valor) + "' ";
                        else if (filtrosFormulario.Operador == "Contenha")
                            operador = " LIKE '%" + EscaparAspas(filtrosFormulario.Valor) + "%' ";
                        else if (filtrosFormulario.Operador == "Maior")
                            operador = " > @ValorFiltro1 ";
                        else if (filtrosFormulario.Operador == "Maior Igual")
                            operador = " >= @ValorFiltro1";
                        else if (filtrosFormulario.Operador == "Menor")
                            operador = " < @ValorFiltro1";
                        else if (filtrosFormulario.Operador == "Menor Igual")
                            operador = " <= @ValorFiltro1";
                        else if (filtrosFormulario.Operador == "Diferente")
                            operador = " <> @ValorFiltro1";
                        else if (filtrosFormulario.Operador == "No Intervalo")
                            operador = " BETWEEN (@ValorFiltro1) AND (@ValorFiltro2) ";
                        else if (filtrosFormulario.Operador == "Nao Existe")
                            operador = " NOT IN ( @ValorFiltro1 )";
                        else if (filtrosFormulario.Operador == "Existe")
                            operador = " IN ( @ValorFiltro1 )";

                        // Text fields put every value in quotes; the LIKE operators already carry
                        // their value and have no token, so the replacements below leave them
                        // unchanged.
                        if (campo.Tipo == CampoFormulario.TipoBanco.String)
                        {
                            if ((filtrosFormulario.Operador == "Nao Existe") || (filtrosFormulario.Operador == "Existe"))
                            {
                                // For Existe and Nao Existe the value is read as a comma list,
                                // e.g. "a, b" becomes 'a', 'b' and produces IN ( 'a', 'b' ).
                                operadorSplit = filtrosFormulario.Valor.Split(',');

                                operadorSplitIn = "";
                                foreach (string str in operadorSplit)
                                {
                                    if (operadorSplitIn == "")
                                        operadorSplitIn += "'" + EscaparAspas(str.Trim()) + "'";
                                    else
                                        operadorSplitIn += ", '" + EscaparAspas(str.Trim()) + "'";
                                }

                                operador = operador.Replace("@ValorFiltro1", operadorSplitIn);
                            }
                            else
                                operador = operador.Replace("@ValorFiltro1", "'" + EscaparAspas(filtrosFormulario.Valor) + "'").Replace("@ValorFiltro2", "'" + EscaparAspas(filtrosFormulario.Valor2) + "'");
                        }
                        else if (campo.Tipo == CampoFormulario.TipoBanco.DateTime || campo.Tipo == CampoFormulario.TipoBanco.Date)
                            operador = operador.Replace("@ValorFiltro1", "'" + FormataDataStr(filtrosFormulario.Valor) + "'").Replace("@ValorFiltro2", "'" + FormataDataStr(filtrosFormulario.Valor2) + "'");
                        else
                        {
                            // Other types format each list item separately, e.g. "1, 2,x" becomes
                            // 1, 2, 'x', because numeric and hex items stay bare and everything
                            // else is quoted.
                            if ((filtrosFormulario.Operador == "Nao Existe") || (filtrosFormulario.Operador == "Existe"))
                                operador = operador.Replace("@ValorFiltro1", string.Join(", ", filtrosFormulario.Valor.Split(',').Select(v => FormatarLiteralValor(v)).ToArray()));
                            else
                                operador = operador.Replace("@ValorFiltro1", FormatarLiteralValor(filtrosFormulario.Valor)).Replace("@ValorFiltro2", FormatarLiteralValor(filtrosFormulario.Valor2));
                        }

                        // The column is written as Alias.CampoTabelaOriginal, falling back to
                        // CampoTabela when the original name is empty; e.g. alias c, field Nome,
                        // Igual with Ana gives c.Nome = 'Ana'. Later conditions are joined with
                        // AND.
                        if (primeiro)
                        {
                            and = and + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                            where = where + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;

                            primeiro = false;
                        }
                        else
                        {
                            and = and + " AND " + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                            where = where + " AND " + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                        }
                    }
                }
            }

            // The clause is inserted whenever the list has entries, even if none of them matched a
            // grid field.
            if (filtros.Count > 0)
            {
                // A marker counts only at an index above zero. The Substring lengths 11 and 14 are
                // the exact lengths of the two markers, so the marker is taken in the spelling
                // used in the text and every occurrence of that spelling is replaced.
                if ((selectLimitFiltro.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0) || (selectLimitFiltro.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0))
                {
                    var posicaoAuxWhere = selectLimitFiltro.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxWhere > 0)
                        selectLimitFiltro = selectLimitFiltro.Replace(selectLimitFiltro.Substring(posicaoAuxWhere, 11), where);

                    var posicaoAuxAndWhere = selectLimitFiltro.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxAndWhere > 0)
                        selectLimitFiltro = selectLimitFiltro.Replace(selectLimitFiltro.Substring(posicaoAuxAndWhere, 14), and);
                }
                else
                {
                    // Without markers the WHERE goes at the very end of the base SELECT, so that
                    // text must end at a point where a WHERE clause is valid.
                    selectLimitFiltro += where;
                }
            }
            return selectLimitFiltro;
        }

        /// <summary>
        /// Monta a cláusula where de um comando select de acordo com os filtros recebidos do formulario
        /// </summary>        
        public string MontaFiltrosSelectUnificado(List<Models.FiltrosFormulario> filtros)
        {
            // The and variant opens a parenthesis so that its OR chain stays grouped when it is
            // attached to an existing WHERE with AND; the where variant needs no grouping.
            string where = " WHERE ";
            string and = " AND (";
            bool primeiro = true;
            string selectLimitFiltro = _consulta.ComandoSelect;

            foreach (FrameworkMVC.Models.FiltrosFormulario filtrosFormulario in filtros)
            {
                foreach (FrameworkMVC.Classes.Consulta.CampoConsulta campo in _consulta.CamposGrid)
                {
                    if (campo.IdCampo == filtrosFormulario.Campo)
                    {
                        // Each type decides whether the one shared search value makes sense for
                        // this field; addCondicao false skips the field rather than producing an
                        // invalid comparison.
                        bool addCondicao = true;
                        string operador = "";
                        switch (campo.Tipo)
                        {
                            case CampoFormulario.TipoBanco.Binario:
                                // Binary fields are never searched.
                                addCondicao = false;
                                break;
                            case CampoFormulario.TipoBanco.Inteiro:
                                int valor = 0;
                                // The value is used only when it parses as an int, and the
                                // original text is placed in the SQL unchanged.
                                if (int.TryParse(filtrosFormulario.Valor, out valor))
                                    operador = " = " + filtrosFormulario.Valor;
                                else
                                    addCondicao = false;
                                break;
                            case CampoFormulario.TipoBanco.Decimal:
                                decimal valorD = 0;
                                // Dots are stripped and the text is parsed under the current
                                // culture, then written with the invariant culture; with a
                                // comma-decimal culture, 1.234,5 becomes 1234,5, parses to 1234.5
                                // and is written as = 1234.5.
                                if (decimal.TryParse(filtrosFormulario.Valor.Replace(".", ""), out valorD))
                                    operador = " = " + valorD.ToString(CultureInfo.InvariantCulture);
                                else
                                    addCondicao = false;
                                break;
                            case CampoFormulario.TipoBanco.String:
                                // Text fields always match as contains, with quotes doubled.
                                operador = " LIKE '%" + EscaparAspas(filtrosFormulario.Valor) + "%' ";
                                break;
                            case CampoFormulario.TipoBanco.DateTime:
                            case CampoFormulario.TipoBanco.Time:
                            case CampoFormulario.TipoBanco.Date:
                                DateTime dataValida = DateTime.Now; ;
                                // Any date, time or datetime match covers the whole parsed day,
                                // from 00:00:00 to 23:59:59 in yyyyMMdd form, so the time of day
                                // in the input is ignored.
                                if (DateTime.TryParse(filtrosFormulario.Valor, out dataValida))
                                {
                                    string valorPesquisa = dataValida.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                    operador = " BETWEEN CAST('" + valorPesquisa + " 00:00:00' AS DATETIME) AND CAST('" + valorPesquisa + " 23:59:59' AS DATETIME)";
                                }
                                else
                                    addCondicao = false;
                                break;
                            case CampoFormulario.TipoBanco.Boolean:
                                bool valorB = false;
                                // true or false in any letter case map to = 1 or = 0; any other
                                // text skips the field.
                                if (bool.TryParse(Convert.ToString(filtrosFormulario.Valor).ToLower(), out valorB))
                                {
                                    operador = valorB ? " = 1 " : " = 0 ";
                                }
                                else
                                    addCondicao = false;
                                break;
                        }

                        if (addCondicao)
                        {
                            // After the first condition, each new one is joined with OR, so a row
                            // matches when any searchable field matches the value.
                            if (primeiro)
                            {
                                and = and + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                                where = where + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                                primeiro = false;
                            }
                            else
                            {
                                and = and + " OR " + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                                where = where + " OR " + string.Format("{0}{1}", (!string.IsNullOrEmpty(campo.Alias) ? campo.Alias + "." : ""), (!string.IsNullOrEmpty(campo.CampoTabelaOriginal) ? campo.CampoTabelaOriginal : campo.CampoTabela)) + operador;
                            }
                        }
                    }
                }
            }
            and += " )";
            // Nothing was added between the parentheses, so no field could use the value; throwing
            // here stops the query from running with an empty condition group.
            if (and == " AND ( )")
                throw new Exception("Não existe nenhum critério possível para a pesquisa Solicitada.");
            // Markers are handled exactly as in MontaFiltrosSelect: substituted when found past
            // index zero, otherwise the plain WHERE is appended.
            if ((selectLimitFiltro.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0) || (selectLimitFiltro.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0))
            {
                var posicaoAuxWhere = selectLimitFiltro.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxWhere > 0)
                    selectLimitFiltro = selectLimitFiltro.Replace(selectLimitFiltro.Substring(posicaoAuxWhere, 11), where);

                var posicaoAuxAndWhere = selectLimitFiltro.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxAndWhere > 0)
                    selectLimitFiltro = selectLimitFiltro.Replace(selectLimitFiltro.Substring(posicaoAuxAndWhere, 14), and);
            }
            else
            {
                selectLimitFiltro += where;
            }
            return selectLimitFiltro;
        }

        #endregion METODOS QUE GERAM ESPECIFICIDADE PERTINENTES AO UTILITARIO

        #region COUNT

        /// <summary>
        /// Seleciona um DataTable com a quantidade total de rows de uma consulta sem parametros
        /// e filtros do grid especiais do tipo checkbox e combobox
        /// </summary>
        /// <param name="filtros">Filtros utilizados no select da consulta principal</param>
        /// <returns>Inteiro com a quantidade total de Rows Possiveis de Supridas</returns>
        public int SelectTotalRows(List<Models.FiltrosFormulario> filtros, bool pesquisaUnificada)
        {
            // The filtered, parameterised command is built with no limit, and its final text is
            // then wrapped in a COUNT; the parameters stay attached to the command, so they still
            // bind inside the wrapper.
            SqlCommand command = ObterComandoComParametros(filtros, null, pesquisaUnificada);
            SqlDataAdapter adapter = _provider.GetDataAdapter();
            adapter.SelectCommand = command;

            string comandoSelectTotalRows = GerarComandoTotalRows(adapter.SelectCommand.CommandText);
            adapter.SelectCommand.CommandText = comandoSelectTotalRows;

            DataTable table = new DataTable();
            adapter.Fill(table);

            // COUNT(*) comes back from SQL Server as an int in row 0, column 0, so the unboxing
            // cast matches.
            return ((int)table.Rows[0][0]);
        }

        /// <summary>
        /// Gera um comando SQL para a seleção da quantidade total de rows
        /// </summary>
        /// <param name="comandoSelect"></param>
        /// <returns></returns>
        private string GerarComandoTotalRows(string comandoSelect)
        {
            System.Text.StringBuilder selectString = new System.Text.StringBuilder();
            // The query is used as a derived table, so SQL Server requires each of its columns to
            // have a name and rejects an ORDER BY inside it unless TOP or OFFSET is also used.
            selectString.AppendLine(" SELECT Count(*) as QtdRowsTotal ");
            selectString.AppendLine(" FROM  (  ");
            selectString.AppendLine(comandoSelect);
            selectString.AppendLine("       ) as AuxCount ");

            return selectString.ToString();
        }

        #endregion COUNT

        #region SELECT

        /// <summary>
        /// Seleciona um DataTable contendo os registros passíveis de executar uma consulta.
        /// </summary>
        /// <returns>DataTable com os registros no banco</returns>
        public DataTable SelectAll()
        {
            // No filters, no limit and no unified search, so only the base SELECT with its @ and $
            // substitutions runs.
            return SelectAll(null, null, false);
        }
        /// <summary>
        /// Seleciona um DataTable contendo os registros passíveis de executar uma consulta com filtros.
        /// Chamada pelo Grid Padrao do Resultado da Consulta
        /// </summary>
        /// <param name="filtros"></param>
        /// <returns></returns>
        public DataTable SelectAll(List<Models.FiltrosFormulario> filtros, int? limit, bool pesquisaUnificada = false)
        {
            SqlCommand command = ObterComandoComParametros(filtros, limit, pesquisaUnificada);
            SqlDataAdapter adapter = _provider.GetDataAdapter();
            adapter.SelectCommand = command;

            DataTable result = new DataTable();
            // Fill opens the closed connection built by the provider and closes it again when it
            // finishes.
            adapter.Fill(result);
            return result;
        }

        /// <summary>
        /// Seleciona um DataTable contendo os registros passíveis de executar uma consulta com paginação e ordenação.
        /// </summary>
        /// <returns>DataTable com os registros no banco</returns>
        public DataTable SelectAll(List<Models.FiltrosFormulario> filtros, int? pagenum, int? pagesize, string campoOrdem, bool pesquisaUnificada)
        {
            // The filtered command is built first and the paging wrapper is applied to its
            // finished text, so the filters and parameters are already inside the inner query.
            SqlCommand command = ObterComandoComParametros(filtros, null, pesquisaUnificada);
            SqlDataAdapter adapter = _provider.GetDataAdapter();
            adapter.SelectCommand = command;

            string comandoSelectGridAjax = GerarComandoGridAjax(adapter.SelectCommand.CommandText, pagenum, pagesize, campoOrdem);
            adapter.SelectCommand.CommandText = comandoSelectGridAjax;

            DataTable result = new DataTable();
            adapter.Fill(result);
            return result;
        }

        /// <summary>
        /// Gera um comando Sql com a ordemação, TOP e OFFSET
        /// </summary>
        /// <param name="comandoSelect"></param>
        /// <param name="pagenum"></param>
        /// <param name="pagesize"></param>
        /// <param name="campoOrdem"></param>
        /// <returns></returns>
        private string GerarComandoGridAjax(string comandoSelect, int? pagenum, int? pagesize, string campoOrdem)
        {
            System.Text.StringBuilder selectString = new System.Text.StringBuilder();
            // The order expression is concatenated straight into ORDER BY, so it is checked first;
            // a disallowed character throws ArgumentException before anything runs.
            campoOrdem = ValidarCampoOrdem(campoOrdem);

            // Paging applies only when pagesize is set and not negative. pagenum is zero-based:
            // pagenum 2 with pagesize 10 keeps RowNum 21 to 30, and pagesize 0 selects no rows.
            if ((pagesize > -1) && (pagesize != null) )
            {
                selectString.AppendLine(" SELECT * ");
                selectString.AppendLine(" FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + campoOrdem + ") AS RowNum, * ");
                selectString.AppendLine(" FROM  (  ");
            }

            selectString.AppendLine(comandoSelect );

            if ((pagesize > -1) && (pagesize != null) )
            {
                selectString.AppendLine("       ) AuxTable ");
                selectString.AppendLine("      ) AS RowConstrainedResult ");
                selectString.AppendLine(" WHERE   RowNum > " + Convert.ToString(pagenum * pagesize));
                selectString.AppendLine("     AND RowNum <= " + Convert.ToString((pagenum + 1) * pagesize));
                selectString.AppendLine(" ORDER BY RowNum ");
            }
            else
                selectString.AppendLine(" ORDER BY " + campoOrdem);
            return selectString.ToString();
        }

        /// <summary>
        /// Executa o comando informado e retorna os registros selecionados
        /// </summary>
        /// <returns>DataTable contendo os registros selecionados pelo comando</returns>
        public DataTable SelectSequencia(string comando)
        {
            // The text runs as given, with no parameters, no WHERE added and none of the @ or $
            // scanning of the filtered path.
            SqlDataAdapter adapter = ObterDataAdapter(comando, null);

            DataTable result = new DataTable();
            adapter.Fill(result);

            return result;
        }

        /// <summary>
        /// Realiza a seleção de um registro a partir da chave do mesmo
        /// </summary>
        /// <param name="idObjeto"></param>
        /// <returns></returns>
        public DataTable Select(string idObjeto)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>();

            // Only the first key field is used because of the break at the end of the loop. The id
            // text is converted to that field's type, and Convert throws if the text does not fit.
            foreach (var chave in _consulta.CamposChave)
            {
                object valor = null;
                switch (chave.CampoConsulta.Tipo)
                {
                    case CampoFormulario.TipoBanco.Inteiro:
                        valor = Convert.ToInt32(idObjeto);
                        break;
                    case CampoFormulario.TipoBanco.Decimal:
                        valor = Convert.ToDecimal(idObjeto);
                        break;
                    case CampoFormulario.TipoBanco.String:
                        valor = Convert.ToString(idObjeto);
                        break;
                    case CampoFormulario.TipoBanco.DateTime:
                    case CampoFormulario.TipoBanco.Time:
                    case CampoFormulario.TipoBanco.Date:
                        valor = Convert.ToDateTime(idObjeto);
                        break;
                    case CampoFormulario.TipoBanco.Boolean:
                        valor = Convert.ToBoolean(idObjeto);
                        break;
                }
                // The column name is used both as the parameter name and as the column in the
                // generated condition; e.g. key Id of type Inteiro with "42" gives Id = @Id bound
                // to 42.
                parametros.Add(chave.CampoConsulta.CampoTabela, valor);
                break;
            }            

            // The generated condition is attached to ComandoSelectPorId, not to the grid SELECT.
            SqlDataAdapter adapter = ObterDataAdapter( _consulta.ComandoSelectPorId, parametros);
            DataTable result = new DataTable();
            adapter.Fill(result);

            return result;
        }

        #endregion SELECT

        /// <summary>
        /// Obtem o SELECT de consulta.
        /// </summary>
        /// <param name="parametros"></param>
        /// <returns></returns>
        private SqlCommand ObterCommandSelect(string comando, Dictionary<string, object> parametros)
        {
            SqlCommand command = _provider.GetCommand();
            // A timeout of 0 makes ADO.NET wait for the command with no limit.
            command.CommandTimeout = 0;
            string where = "";
            string and = "";

            // A null dictionary leaves the text unchanged; a non-null one adds one equality
            // condition per entry, joined with AND.
            if (parametros != null)
            {
                where = " WHERE ";
                and = " AND ";

                bool primeiro = true;

                foreach (KeyValuePair<string, object> parametro in parametros)
                {
                    command.Parameters.AddWithValue(parametro.Key, parametro.Value);

                    if (primeiro)
                    {
                        and += parametro.Key + " = @" + parametro.Key;
                        where += parametro.Key + " = @" + parametro.Key;
                        primeiro = false;
                    }
                    else
                    {
                        and += " AND " + parametro.Key + " = @" + parametro.Key;
                        where += " AND " + parametro.Key + " = @" + parametro.Key;
                    }
                }

                // The same marker rules as the filter builders apply: substitute a marker found
                // past index zero, otherwise append the WHERE at the end.
                if (comando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0 || comando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    var posicaoAuxWhere = comando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxWhere > 0)
                        comando = comando.Replace(comando.Substring(posicaoAuxWhere, 11), where);

                    var posicaoAuxAndWhere = comando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxAndWhere > 0)
                        comando = comando.Replace(comando.Substring(posicaoAuxAndWhere, 14), and);
                }
                else
                {
                    comando += where;
                }
            }

            command.CommandText = comando;
            // The provider supplies a new connection and the current connection string is copied
            // into it; the connection is not opened here, and Fill opens it.
            command.Connection = _provider.GetConnection();
            command.Connection.ConnectionString = _connectionString;
            return command;
        }

        /// <summary>
        /// Obtem o comando apartir do comando SQL configurado, com base nos valores recebidos no form HTML5
        /// com máscara e tratamentos de acordo com o tipo YES
        /// </summary>
        /// <returns></returns>
        private SqlCommand ObterComandoComParametros(List<Models.FiltrosFormulario> filtros, int? limit, bool pesquisaUnificada)
        {
            // The order matters. Parameter names come from the unfiltered base SELECT, the filter
            // text is added next, and the names are then replaced in the combined text, so filter
            // literals are never scanned for parameters.
            SqlCommand command = _provider.GetCommand();
            command.CommandTimeout = 0;

            IEnumerable<string> listaNomeParametros = ObterNomeParametrosComando();
            IEnumerable<string> listaNomeCondicoesParametros = ObterNomeCondicoesParametrosComando();

            string novoComandoSql = GerarComandoLimitFiltro(filtros, limit, pesquisaUnificada);

            // The index advances for every name found, including names that end up with no
            // parameter, so the numbers can skip (for example @P1 then @P3).
            int parameterIndex = 1;
            foreach (string nomeParametro in listaNomeParametros)
            {
                //Cria um parâmetro e alimenta com o valor específico.
                var parametro = CriarParametro(nomeParametro);

                if (parametro != null)
                {
                    //Ajusta os parâmetros com o motor de banco de dados escolhido.
                    parametro.ParameterName = string.Format("@P{0}", parameterIndex);
                    command.Parameters.Add(parametro);

                    // parametroTmp is the text that replaces the original name, which is usually
                    // just the new @P name.
                    string parametroTmp = parametro.ParameterName;

                    ParametroConsulta parametroConsulta = ObterParametroComando(nomeParametro);
                    if (parametroConsulta != null)
                    {
                        // For LikeAnywhere and LikeStart a trailing wildcard is appended. Combined
                        // with the $ text from CriarCondicaoParametro, this gives like '%' + @P1 +
                        // '%' or like @P1 + '%', while LikeEnd gives like '%' + @P1.
                        if ((!string.IsNullOrEmpty(parametroConsulta.ValorCondicao)) && (parametroConsulta.GetCondicoes().Any(x => x.Key == parametroConsulta.ValorCondicao)))
                        {
                            var condicao = parametroConsulta.GetCondicoes().FirstOrDefault(x => x.Key == parametroConsulta.ValorCondicao);
                            if ((condicao.Key == ParametroConsulta.ETipoCondicao.LikeAnywhere.ToString()) || (condicao.Key == ParametroConsulta.ETipoCondicao.LikeStart.ToString()))
                            {
                                parametroTmp = parametroTmp + " + '%'";
                            }
                        }
                    }

                    novoComandoSql = _provider.AlterParameterNameCommandText(nomeParametro, parametroTmp, novoComandoSql);
                }
                else
                {
                    //Aqui trata os tipos complexos. 
                    var parametroComplexo = TratarParametroComplexo(nomeParametro, ref novoComandoSql);
                    if (parametroComplexo != null)
                    {
                        parametroComplexo.ParameterName = string.Format("@P{0}", parameterIndex);
                        command.Parameters.Add(parametroComplexo);
                        novoComandoSql = _provider.AlterParameterNameCommandText(nomeParametro, parametroComplexo.ParameterName, novoComandoSql);
                    }
                }
                parameterIndex++;
            }

            // The $ placeholders become comparison operators; a name with no matching definition
            // returns null and is left in the text.
            foreach (string nomeCondicaoParametro in listaNomeCondicoesParametros)
            {
                var condicao = CriarCondicaoParametro(nomeCondicaoParametro);
                if (condicao != null)
                {
                    novoComandoSql = _provider.AlterParameterNameCommandText(nomeCondicaoParametro, condicao, novoComandoSql);
                }
            }


            // The provider's ParseCommandText produces the final text, after all parameter and
            // condition substitutions are done.
            command.CommandText = _provider.ParseCommandText(novoComandoSql);
            command.Connection = _provider.GetConnection();
            command.Connection.ConnectionString = _connectionString;

            return command;
        }

        /// <summary>
        /// Obtém os nomes dos parâmetros usados no comando a partir do próprio texto do comando.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> ObterNomeParametrosComando()
        {
            try
            {
                List<string> lstParametros = new List<string>();
                // A # is inserted before every @ and the text is split on #, so each piece after
                // the first begins with @ and holds one name followed by other SQL.
                var tmpCommand = _consulta.ComandoSelect.Replace("@", "#@");

                var rows = tmpCommand.Split('#');
                foreach (var row in rows)
                {
                    int posicao = row.IndexOf("@");
                    if (posicao >= 0)
                    {
                        string nomeParametro = row;
                        var indexFim = 0;

                        if (nomeParametro.IndexOf(" ", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(" ", StringComparison.Ordinal);
                            // The name ends at the first space, comma, closing parenthesis, CR or
                            // LF. Because each piece starts with @, the Substring from index 0
                            // takes the name, e.g. "@Id AND Nome " gives @Id and "@Nome)" gives
                            // @Nome.
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf(",", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(",", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf(")", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(")", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf("\r", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf("\r", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf("\n", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf("\n", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        // Any leftover separators are stripped to cover names cut by an earlier
                        // delimiter test. Every occurrence in the text is added, so a name used
                        // twice appears twice.
                        nomeParametro = nomeParametro
                                                   .Replace("\r", "")
                                                   .Replace("\n", "")
                                                   .Replace("\t", "")
                                                   .Replace(",", "")
                                                   .Replace(")", "")
                                                   .Replace(" ", "");

                        lstParametros.Add(nomeParametro);
                    }

                }

                return lstParametros;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a general Exception carrying only the inner message.
                throw new Exception(string.Format("Ocorreram problemas ao obter os nomes dos parametros do comando texto. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Obtém os nomes dos parâmetros de condição usados no comando a partir do próprio texto do comando.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> ObterNomeCondicoesParametrosComando()
        {
            try
            {
                List<string> lstParametros = new List<string>();                
                // Same technique as ObterNomeParametrosComando, using & before every $; empty
                // pieces are dropped and the names keep their leading $.
                var tmpCommand = _consulta.ComandoSelect.Replace("$", "&$");

                var rows = tmpCommand.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var row in rows)
                {
                    int posicao = row.IndexOf("$");
                    if (posicao >= 0)
                    {
                        string nomeParametro = row;
                        var indexFim = 0;

                        if (nomeParametro.IndexOf(" ", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(" ", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf(",", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(",", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf(")", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf(")", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf("\r", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf("\r", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        if (nomeParametro.IndexOf("\n", StringComparison.Ordinal) != -1)
                        {
                            indexFim = nomeParametro.IndexOf("\n", StringComparison.Ordinal);
                            nomeParametro = nomeParametro.Substring(posicao, indexFim);
                        }

                        nomeParametro = nomeParametro
                                                   .Replace("\r", "")
                                                   .Replace("\n", "")
                                                   .Replace("\t", "")
                                                   .Replace(",", "")
                                                   .Replace(")", "")
                                                   .Replace(" ", "");

                        lstParametros.Add(nomeParametro);
                    }

                }

                return lstParametros;
            }
            catch (Exception ex)
            {
                // Failures are rethrown as ApplicationException carrying the inner message.
                throw new ApplicationException(string.Format("Erro ao obter as condições dos parâmetros do comando SQL. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Cria um parâmetro de acordo com o provider (SQL ou OLE) com base no nome do parâmetro passado.
        /// </summary>
        /// <param name="nomeParametro"></param>
        private SqlParameter CriarParametro(string nomeParametro)
        {
            try
            {
                SqlParameter p1 = _provider.GetParameter();
                ParametroConsulta parametroConsulta = null;

                // The lookup strips an inicial or final suffix, so a range pair such as
                // @DataInicial and @DataFinal share one definition.
                parametroConsulta = ObterParametroComando(nomeParametro);

                if (parametroConsulta != null)
                {
                    // Returning null tells ObterComandoComParametros to hand the name to
                    // TratarParametroComplexo.
                    if (parametroConsulta.TipoComplexo != TipoComplexoParametroEnum.Comum)
                    {
                        return null;
                    }
                    else
                    {
                        // For a range the name containing final (any letter case) takes Valor2,
                        // and every other name takes Valor1.
                        if ((parametroConsulta.EhBetween) && (nomeParametro.ToLower().Contains("final")))
                            p1.Value = parametroConsulta.Valor2;
                        else
                        {
                            p1.Value = parametroConsulta.Valor1;
                        }
                    }
                    switch (parametroConsulta.TipoParametro)
                    {
                        case TipoParametroEnum.Integer:
                            p1.DbType = DbType.Int32;
                            if (p1.Value == null)
                            {
                                // A missing integer is sent as 0.
                                p1.Value = 0;
                            }
                            break;
                        case TipoParametroEnum.Decimal:
                            p1.DbType = DbType.Decimal;
                            if (p1.Value == null)
                            {
                                p1.Value = 0;
                            }
                            else
                            {
                                // Dots become commas before the current-culture conversion, e.g.
                                // 12.5 becomes 12,5, which a comma-decimal culture reads as 12.5.
                                p1.Value = Convert.ToDecimal(p1.Value.ToString().Replace(".", ","));
                            }
                            break;
                        case TipoParametroEnum.DateTime:
                            p1.DbType = DbType.DateTime;
                            if (p1.Value == null)
                            {
                                // A missing range end widens the range: the lower bound becomes
                                // the minimum SQL Server datetime and the upper bound a fixed
                                // far-future value, so an open side filters nothing.
                                if (parametroConsulta.EhBetween)
                                {
                                    if (nomeParametro.ToLower().Contains("inicial"))
                                    {
                                        p1.Value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                                    }
                                    else if (nomeParametro.ToLower().Contains("final"))
                                    {
                                        p1.Value = new DateTime(6000, 1, 1);
                                    }
                                }
                                else
                                {
                                    p1.Value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                                }
                            }
                            break;
                        case TipoParametroEnum.String:
                            p1.DbType = DbType.String;
                            if (p1.Value == null)
                            {
                                // A missing string is sent as an empty string.
                                p1.Value = "";
                            }
                            break;
                    }
                }
                else
                {
                    // A name in the text with no definition is an error; the catch below wraps it
                    // again, so its message appears with both prefixes.
                    throw new ApplicationException(string.Format("Parâmetro: {0} não encontrado na lista de parâmetros da Visão. Verifique se os nome no comando e na lista estão corretos.", nomeParametro));
                }

                return p1;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao criar o parametro OleDB. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Recupera um ParametroComando da lista de parâmetros da consulta.
        /// </summary>
        /// <param name="nomeParametro"></param>
        /// <returns></returns>
        private ParametroConsulta ObterParametroComando(string nomeParametro)
        {
            ParametroConsulta parametroConsulta;
            string nomeParametroPesquisa = nomeParametro;

            // inicial is searched first and final only if inicial is absent, and the suffix is cut
            // at its last occurrence, e.g. @DataInicial is looked up as @Data.
            if (nomeParametro.ToLower().Contains("inicial") || nomeParametro.ToLower().Contains("final"))
            {
                var indexAlt = nomeParametro.ToLower().LastIndexOf("inicial", StringComparison.Ordinal);
                if (indexAlt == -1)
                    indexAlt = nomeParametro.ToLower().LastIndexOf("final", StringComparison.Ordinal);

                nomeParametroPesquisa = nomeParametro.Substring(0, indexAlt);
            }

            // Definition names match with or without the leading @.
            parametroConsulta = _consulta.Parametros.FirstOrDefault(x => x.NomeParametro == nomeParametroPesquisa || x.NomeParametro == nomeParametroPesquisa.Replace("@", ""));

            if (parametroConsulta == null)
                parametroConsulta = _consulta.Parametros.FirstOrDefault(x => x.NomeParametro == nomeParametro || x.NomeParametro == nomeParametro.Replace("@", ""));

            return parametroConsulta;
        }

        /// <summary>
        /// Cria uma condição para ser usada na construção do parâmetro.
        /// </summary>
        /// <param name="nomeCondicao"></param>
        /// <returns></returns>
        private string CriarCondicaoParametro(string nomeCondicao)
        {
            ParametroConsulta parametroConsulta = null;
            var retorno = nomeCondicao;

            var nomeCondicaoPesquisa = nomeCondicao;

            // Definition names match with or without the leading $.
            parametroConsulta = _consulta.Parametros.FirstOrDefault(x => x.NomeParametro == nomeCondicaoPesquisa || x.NomeParametro == nomeCondicaoPesquisa.Replace("$", ""));

            if (parametroConsulta == null)
                parametroConsulta = _consulta.Parametros.FirstOrDefault(x => x.NomeParametro == nomeCondicao || x.NomeParametro == nomeCondicao.Replace("$", ""));

            if (parametroConsulta != null)
            {
                // An empty condition is set to Igual on the shared definition itself, so later
                // builds on this query read Igual too.
                if (string.IsNullOrEmpty(parametroConsulta.ValorCondicao))
                {
                    parametroConsulta.ValorCondicao = ParametroConsulta.ETipoCondicao.Igual.ToString();
                }

                // Enum.Parse is case-sensitive here and throws for a name that is not an
                // ETipoCondicao member.
                ParametroConsulta.ETipoCondicao tipoCondicao = (ParametroConsulta.ETipoCondicao)Enum.Parse(typeof(ParametroConsulta.ETipoCondicao), parametroConsulta.ValorCondicao);

                string condicao = string.Empty;

                switch (tipoCondicao)
                {
                    case ParametroConsulta.ETipoCondicao.Igual:
                        condicao = "=";
                        break;
                    case ParametroConsulta.ETipoCondicao.Maior:
                        condicao = ">";
                        break;
                    case ParametroConsulta.ETipoCondicao.MaiorIgual:
                        condicao = ">=";
                        break;
                    case ParametroConsulta.ETipoCondicao.Menor:
                        condicao = "<";
                        break;
                    case ParametroConsulta.ETipoCondicao.MenorIgual:
                        condicao = "<=";
                        break;
                    case ParametroConsulta.ETipoCondicao.LikeEnd:
                        // LikeEnd and LikeAnywhere emit the same prefix; they differ only by the
                        // trailing + '%' added in ObterComandoComParametros.
                        condicao = "like '%' + ";
                        break;
                    case ParametroConsulta.ETipoCondicao.LikeStart:
                        condicao = "like ";
                        break;
                    case ParametroConsulta.ETipoCondicao.LikeAnywhere:
                        condicao = "like '%' + ";
                        break;
                }

                return condicao;
            }

            return null;
        }

        /// <summary>
        /// Obtém o tratamento dos parâmetros com tipos complexos
        /// </summary>
        /// <param name="nomeParametro"></param>
        /// <param name="comandoSql"></param>
        private SqlParameter TratarParametroComplexo(string nomeParametro, ref string comandoSql)
        {
            SqlParameter parameter = null;

            string nomeParametroPesquisa = string.Empty;

            // Same suffix stripping as ObterParametroComando but with no fallback to the full
            // name, so an unmatched stripped name yields no parameter.
            if (nomeParametro.ToLower().Contains("inicial") || nomeParametro.ToLower().Contains("final"))
            {
                var indexAlt = nomeParametro.ToLower().LastIndexOf("inicial", StringComparison.Ordinal);
                if (indexAlt == -1)
                    indexAlt = nomeParametro.ToLower().LastIndexOf("final", StringComparison.Ordinal);

                nomeParametroPesquisa = nomeParametro.Substring(0, indexAlt);
            }
            else
            {
                nomeParametroPesquisa = nomeParametro;
            }

            var parametroConsulta = _consulta.Parametros.FirstOrDefault(x => x.NomeParametro == nomeParametroPesquisa || x.NomeParametro == nomeParametroPesquisa.Replace("@", ""));
            if (parametroConsulta != null)
            {
                var valores = string.Empty;

                //Aqui consigo comparar se o tipo de parametro é complexo. Se for, chamo o método específico para tratá-lo.
                switch (parametroConsulta.TipoComplexo)
                {
                    case TipoComplexoParametroEnum.ComboBox:
                        parameter = _provider.GetParameter();
                        // An empty selection becomes null here and is replaced below by a type
                        // default.
                        parameter.Value = string.IsNullOrEmpty(parametroConsulta.Valor1) ? null : parametroConsulta.Valor1;
                        break;
                    case TipoComplexoParametroEnum.Pesquisa:
                        parameter = _provider.GetParameter();
                        if (parametroConsulta.EhBetween)
                        {
                            // For ranges the inicial name takes Valor1 and the other name takes
                            // Valor2, with empty values turned into null.
                            parameter.Value = nomeParametro.ToLower().Contains("inicial") ? string.IsNullOrEmpty(parametroConsulta.Valor1) ? null : parametroConsulta.Valor1 : string.IsNullOrEmpty(parametroConsulta.Valor2) ? null : parametroConsulta.Valor2;
                        }
                        else
                            parameter.Value = string.IsNullOrEmpty(parametroConsulta.Valor1) ? null : parametroConsulta.Valor1;
                        break;
                    case TipoComplexoParametroEnum.ListaFixa:
                    case TipoComplexoParametroEnum.ListaDinamica:
                        // List values go straight into the text in place of the name, and
                        // parameter stays null, so the caller adds no parameter for them.
                        valores = TratarValorTipoComplexoLista(parametroConsulta);
                        comandoSql = _provider.AlterParameterNameCommandText(nomeParametro, valores, comandoSql);
                        break;
                }

                // Null values are replaced by '' for strings and 0 for numbers; other types keep
                // null.
                if (parameter != null && parameter.Value == null)
                {
                    switch (parametroConsulta.TipoParametro)
                    {
                        case TipoParametroEnum.String:
                            parameter.Value = "";
                            break;
                        case TipoParametroEnum.Integer:
                            parameter.Value = 0;
                            break;
                        case TipoParametroEnum.Decimal:
                            parameter.Value = 0;
                            break;
                        default:
                            break;
                    }
                }

            }

            return parameter;
        }


        /// <summary>
        /// Obtém uma string numérica separadas por vírgula ou de valores de texto separados por vírgula para casos em que o tipo do dado é Array ou ListaFixa
        /// </summary>
        /// <param name="parametroComando"></param>
        /// <returns></returns>
        private string TratarValorTipoComplexoLista(ParametroConsulta parametroComando)
        {
            // The result is meant to sit inside an IN list. String items are quoted with their
            // quotes doubled, and other items go through FormatarLiteralValor.
            List<string> lstComValoresSelecionados = parametroComando.ValoresSelecionados;

            var count = 1;
            var queryValoresLista = "";
            if (lstComValoresSelecionados.Count > 0)
            {
                foreach (var valor in lstComValoresSelecionados)
                {
                    //Verifico se o valor que as duas condições base (verifica se o valor recebido não é nulo ou vazio
                    // e se o tipe é inteiro faz a chamado.
                    var valorTemp = (string.IsNullOrWhiteSpace(valor)) && (parametroComando.TipoParametro == TipoParametroEnum.Integer) ? "0" : valor;

                    queryValoresLista += string.Format("{1}{0}{1}", (TipoParametroEnum.String == parametroComando.TipoParametro) ? EscaparAspas(valorTemp) : FormatarLiteralValor(valorTemp), (TipoParametroEnum.String == parametroComando.TipoParametro) ? "'" : "");

                    // A comma follows every item except the last.
                    if (count < lstComValoresSelecionados.Count())
                    {
                        queryValoresLista += string.Format("{0}", ",");
                    }
                    count++;
                }
            }
            else
            {
                // An empty selection yields '' or 0 so the IN list is never left empty.
                queryValoresLista = string.Format("{0}", (TipoParametroEnum.String == parametroComando.TipoParametro) ? "''" : "0");
            }

            return queryValoresLista;
        }


        /// <summary>
        /// Obtem o Data Adapter para consulta, utilizando os tipos de conexoes.
        /// </summary>
        /// <returns></returns>
        private SqlDataAdapter ObterDataAdapter(string comando, Dictionary<string, object> parametros)
        {
            // The plain path used by SelectSequencia and Select: a command from ObterCommandSelect
            // wrapped in a provider adapter, with no @ or $ scanning.
            SqlCommand command = ObterCommandSelect(comando, parametros);
            SqlDataAdapter adapter = _provider.GetDataAdapter();
            adapter.SelectCommand = command;

            return adapter;
        }
    }

}
