/*
 * Runs a configured command object against SQL Server. GetSqlCommand picks the SQL text, matches
 * each declared parameter to a "name=value" string and converts it to the declared database type,
 * and the public methods then execute that command. ExecuteSelect can wrap the query for
 * ROW_NUMBER paging with a bracket-quoted ORDER BY, and ExecuteSelectTotalRows wraps it in a COUNT
 * so a grid can show its total. ExecuteNonQuery and both ExecuteSelect overloads ask
 * GravacaoLogComandoBase for a log id before running, pass it as @idLog when it is positive, and
 * process that log entry after the command completes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes;
using static FrameworkMVC.Classes.CampoFormulario;
using FrameworkMVC.Classes.ComandoServer;

namespace FrameworkMVC.Repositorio
{
    public class ExecutorComandoBase : ExecutorBase
    {
        /// <summary>
        /// Shared by every call: GetSqlCommand writes each converted value back into the Valor of
        /// this object's parameter items.
        /// </summary>
        private readonly ComandoBase _comandoBase;

        /// <summary>
        /// Takes the transaction flag from the command and the connection string from the
        /// ConexaoBanco object.
        /// </summary>
        public ExecutorComandoBase(ComandoBase comandoBase, ConexaoBanco conexao)
        {
            _comandoBase = comandoBase;
            FlagUtilizaTransacao = comandoBase.FlagUtilizaTransacao;
            ConnectionString = conexao.ConnectionString();
        }

        public ExecutorComandoBase(ComandoBase comandoBase, string connectionString)
        {
            _comandoBase = comandoBase;
            FlagUtilizaTransacao = comandoBase.FlagUtilizaTransacao;
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Wraps the select as a derived table named AuxCount, so "SELECT a FROM t" is counted as
        /// SELECT Count(*) FROM ( SELECT a FROM t ) as AuxCount; the result has one row and one
        /// column.
        /// </summary>
        private string GerarComandoTotalRows(string comandoSelect)
        {
            var sqlConsulta = new StringBuilder();

            sqlConsulta.AppendLine(" SELECT Count(*) as QtdRowsTotal ");
            sqlConsulta.AppendLine(" FROM  (  ");
            sqlConsulta.AppendLine(comandoSelect);
            sqlConsulta.AppendLine("       ) as AuxCount ");

            return sqlConsulta.ToString();
        }

        /// <summary>
        /// Quotes each comma-separated sort item and keeps a trailing direction, e.g. "nome desc,
        /// t.id" becomes "[nome] DESC, [t].[id]"; null, empty or blank input is returned unchanged.
        /// </summary>
        private static string FormatarCampoOrdem(string campoOrdem)
        {
            if (string.IsNullOrEmpty(campoOrdem) || campoOrdem.Trim().Length == 0)
                return campoOrdem;

            var itens = campoOrdem.Split(',');
            for (var i = 0; i < itens.Length; i++)
            {
                // Splitting on any whitespace lets "Nome   Cliente ASC" become "[Nome Cliente]
                // ASC", with the name words rejoined by single spaces.
                var partes = itens[i].Trim().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var direcao = string.Empty;
                var qtdPartesCampo = partes.Length;

                // A direction is taken only when at least one name word comes before it, so an
                // item that is just "desc" is quoted as [desc].
                if (partes.Length > 1 &&
                    (string.Equals(partes[partes.Length - 1], "ASC", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(partes[partes.Length - 1], "DESC", StringComparison.OrdinalIgnoreCase)))
                {
                    direcao = " " + partes[partes.Length - 1].ToUpperInvariant();
                    qtdPartesCampo--;
                }

                itens[i] = FormatarIdentificador(string.Join(" ", partes, 0, qtdPartesCampo)) + direcao;
            }

            return string.Join(", ", itens);
        }

        /// <summary>
        /// An all-digit value such as "2" stays bare so it still works as an ORDER BY column
        /// position; otherwise each dot-separated part is bracketed.
        /// </summary>
        private static string FormatarIdentificador(string campo)
        {
            if (campo.Length > 0 && campo.All(char.IsDigit))
                return campo;

            var nomes = campo.Split('.');
            for (var i = 0; i < nomes.Length; i++)
            {
                var nome = nomes[i].Trim();
                // A part that is already bracketed is unwrapped and unescaped first, so "[a]]b]"
                // turns back into "[a]]b]" and not a double-escaped name.
                if (nome.Length > 1 && nome.StartsWith("[") && nome.EndsWith("]"))
                    nome = nome.Substring(1, nome.Length - 2).Replace("]]", "]");
                nomes[i] = "[" + nome.Replace("]", "]]") + "]";
            }

            return string.Join(".", nomes);
        }

        /// <summary>
        /// Without paging, the select is only followed by the ORDER BY. With paging, pagenum is
        /// zero-based: pagenum 2 and pagesize 10 keep RowNum 21 to 30.
        /// </summary>
        private string GerarComandoGridAjax(string comandoSelect, int? pagenum, int? pagesize, string campoOrdem)
        {
            var sqlConsulta = new StringBuilder();
            campoOrdem = FormatarCampoOrdem(campoOrdem);

            // A null pagesize compares false here, so it takes the unpaged path just like -1.
            if (pagesize > -1)
            {
                sqlConsulta.AppendLine(" SELECT * ");
                sqlConsulta.AppendLine(" FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + campoOrdem + ") AS RowNum, * ");
                sqlConsulta.AppendLine(" FROM  (  ");
            }

            sqlConsulta.AppendLine(comandoSelect);

            if (pagesize > -1)
            {
                sqlConsulta.AppendLine("       ) AuxTable ");
                sqlConsulta.AppendLine("      ) AS RowConstrainedResult ");
                sqlConsulta.AppendLine(" WHERE   RowNum > " +
                                       Convert.ToString(pagenum*pagesize));
                sqlConsulta.AppendLine("     AND RowNum <= " + Convert.ToString(((pagenum + 1)*pagesize)));
                sqlConsulta.AppendLine(" ORDER BY RowNum ");
            }
            else
            {
                sqlConsulta.AppendLine(" ORDER BY " + campoOrdem);
            }

            return sqlConsulta.ToString();
        }

        private SqlCommand GetSqlCommand(string[] parametros)
        {
            // A ComandoFormulario whose Sql text is non-empty uses that text; every other case
            // uses ComandoSql. Connection and transaction come from ProviderSql.
            var sqlCommand = new SqlCommand
                {

                    CommandText = _comandoBase is ComandoFormulario
                                      ? !string.IsNullOrEmpty((_comandoBase as ComandoFormulario).Sql.ToString())
                                            ? (_comandoBase as ComandoFormulario).Sql.ToString()
                                            : _comandoBase.ComandoSql
                                      : _comandoBase.ComandoSql,
                    Connection = ProviderSql.GetConnection(),
                    Transaction = ProviderSql.GetTransaction()

                };

            foreach (var param in _comandoBase.ListaParametros)
            {
                var valorParametro = "";

                // When parametros is null, no lookup or missing check happens and every value
                // stays "", which the conversion below turns into DBNull or an empty string.
                if (parametros != null)
                {
                    var parametrosNaoInformados = string.Empty;
                    // Matches on the text before the first '='; the value is the piece between the
                    // first '=' and any next '='.
                    var paramCampoTemp = parametros.FirstOrDefault(x => x.Split('=')[0] == param.NomeParametro);//Encontrar o parametro
                    if (!string.IsNullOrEmpty(paramCampoTemp))
                    {
                        valorParametro = paramCampoTemp.Split('=')[1];//Pega o Valor
                    }
                    else
                    {
                        if (parametrosNaoInformados != string.Empty)
                            parametrosNaoInformados = parametrosNaoInformados + ", " + param.NomeParametro;
                        else
                            parametrosNaoInformados = param.NomeParametro;
                    }
                    // A parameter with no matching entry throws at once; the HTML-formatted
                    // message adds the command group only for ComandoServer.
                    if (parametrosNaoInformados != string.Empty)
                        if (_comandoBase is ComandoServer)
                            throw new Exception(
                                "Atenção ! A quantidade de parâmetros informados é diferente da quantidade de parâmetros esperada pelo servidor<br />Grupo:<b> " +
                                (_comandoBase as ComandoServer).GrupoComando + "</b><br />Comando:<b> " +
                                _comandoBase.NomeComando+ ".</b><br />Parâmetro(s) Faltante(s):<b> " + parametrosNaoInformados +
                                "</b>");
                        else
                            throw new Exception(
                                "Atenção ! A quantidade de parâmetros informados é diferente da quantidade de parâmetros esperada pelo servidor<br />Comando:<b> " +
                                 _comandoBase.NomeComando + ".</b><br />Parâmetro(s) Faltante(s):<b> " + parametrosNaoInformados +
                                "</b>");
                }

                //Converter para o tipo de dados adequado

                param.Valor = null;

                // Valor is cleared first, so a TipoBanco not handled here leaves it null.
                switch (param.TipoCampoBanco)
                {
                    case TipoBanco.Inteiro:
                        if (valorParametro != "")
                        {
                            int valorConveter;
                            // Text that fails to parse is stored as 0, not DBNull; only an empty
                            // string gives DBNull. The same holds for Decimal and Boolean.
                            int.TryParse(valorParametro, out valorConveter);
                            param.Valor = valorConveter;
                        }
                        else
                            param.Valor = DBNull.Value;
                        break;
                    case TipoBanco.Decimal:
                        if (valorParametro != "")
                        {
                            decimal valorConveter;
                            // Every '.' is removed before parsing, and text that still fails to
                            // parse is stored as 0.
                            decimal.TryParse(valorParametro.Replace(".", ""), out valorConveter);
                            param.Valor = valorConveter;
                        }
                        else
                            param.Valor = DBNull.Value;
                        break;
                    case TipoBanco.String:
                        // Strings are sent as given, so a missing value becomes "" and never
                        // DBNull.
                        param.Valor = Convert.ToString(valorParametro);
                        break;
                    case TipoBanco.DateTime:
                    case TipoBanco.Time:
                    case TipoBanco.Date:
                        DateTime valorConveterData;
                        DateTime.TryParse(valorParametro, out valorConveterData);
                        // A value that fails to parse, including "", leaves DateTime.MinValue and
                        // is sent as DBNull.
                        if (valorConveterData == DateTime.MinValue)
                            param.Valor = DBNull.Value;
                        else
                            param.Valor = valorConveterData;
                        break;
                    case TipoBanco.Boolean:
                        if (valorParametro != "")
                        {
                            bool valorConveter;
                            bool.TryParse(valorParametro, out valorConveter);
                            param.Valor = valorConveter;
                        }
                        else
                            param.Valor = DBNull.Value;
                        break;
                }

                sqlCommand.Parameters.AddWithValue(param.NomeParametro, param.Valor);
            }

            return sqlCommand;
        }

        public int ExecuteNonQuery(string[] parametros)
        {
            var command = GetSqlCommand(parametros);
            var gravacaoLog = new GravacaoLogComandoBase(_comandoBase, command.Connection);
            var idLog = gravacaoLog.GetIdLog();

            if (idLog > 0)
                command.Parameters.AddWithValue("idLog", idLog);

            // The connection is opened only when closed, so one that is already open, for example
            // under a transaction, is reused.
            if (command.Connection.State == ConnectionState.Closed)
                command.Connection.Open();

            var retorno = command.ExecuteNonQuery();

            if (idLog > 0)
                gravacaoLog.ProcessarGravarLog(idLog);

            return retorno;
        }

        /// <summary>
        /// Builds the command mainly for its connection, so missing parameters still throw before
        /// the given log id is processed.
        /// </summary>
        public void ProcessarLog(string[] parametros, int idLog)
        {
            var command = GetSqlCommand(parametros);
            var gravacaoLog = new GravacaoLogComandoBase(_comandoBase, command.Connection);

            gravacaoLog.ProcessarGravarLog(idLog);
        }
        public int ExecuteSelectTotalRows(string[] parametros)
        {
            var command = GetSqlCommand(parametros);
            var dataAdapter = new SqlDataAdapter();

            dataAdapter.SelectCommand = command;

            var comando = GerarComandoTotalRows(command.CommandText);
            dataAdapter.SelectCommand.CommandText = comando;

            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            return (int)dataTable.Rows[0][0];
        }


        /// <summary>
        /// A null limit or a limit of -1 forces pagesize to -1, which returns every row sorted by
        /// campoOrdem; otherwise the page is chosen by pagenum and pagesize.
        /// </summary>
        public DataTable ExecuteSelect(string[] parametros, int? limit, int? pagenum, int? pagesize, string campoOrdem)
        {
            var command = GetSqlCommand(parametros);
            var gravacaoLog = new GravacaoLogComandoBase(_comandoBase, command.Connection);

            var idLog = gravacaoLog.GetIdLog();

            if (idLog > 0)
                command.Parameters.AddWithValue("idLog", idLog);

            var dataTable = new DataTable();
            var dataAdapter = new SqlDataAdapter { SelectCommand = command };

            if (limit == null || Convert.ToInt32(limit) == -1)
                pagesize = -1;

            var comando = GerarComandoGridAjax(dataAdapter.SelectCommand.CommandText, pagenum, pagesize, campoOrdem);
            dataAdapter.SelectCommand.CommandText = comando;
            dataAdapter.Fill(dataTable);

            if (idLog > 0)
                gravacaoLog.ProcessarGravarLog(idLog);

            return dataTable;
        }

        /// <summary>
        /// Runs the command text unchanged, with no paging or added ORDER BY, and logs it the same
        /// way as the paged overload.
        /// </summary>
        public DataTable ExecuteSelect(string[] parametros)
        {
            var command = GetSqlCommand(parametros);
            var gravacaoLog = new GravacaoLogComandoBase(_comandoBase, command.Connection);

            var idLog = gravacaoLog.GetIdLog();

            if (idLog > 0)
                command.Parameters.AddWithValue("idLog", idLog);

            var dataTable = new DataTable();
            var dataAdapter = new SqlDataAdapter { SelectCommand = command };
            dataAdapter.Fill(dataTable);

            if (idLog > 0)
                gravacaoLog.ProcessarGravarLog(idLog);

            return dataTable;
        }
    }
}
