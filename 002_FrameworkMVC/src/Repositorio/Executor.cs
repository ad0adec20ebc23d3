using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Models;
using System.Globalization;
using FrameworkMVC.Code;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Every action method reads _formulario and _formularioValues, so an executor made with the
    /// transaction-only constructor needs SetFormularioValues before its first action.
    /// </summary>
    public class Executor : ExecutorBase
    {
        /// <summary>
        /// Raised with the current form values and the kind of change: Inclusao by both Insert
        /// overloads, Alteracao by Update and Exclusao by Delete. When no handler is attached,
        /// nothing is raised.
        /// </summary>
        public event DelegateSalvarLog OnSalvarLog;
        public delegate void DelegateSalvarLog(FormularioValues formularioValues, ServiceLog.Modelo.LogUsuario.ETipoLog tipoLog);
        /// <summary>
        /// Taken from _formularioValues.Formulario and kept alongside it; it supplies the command
        /// texts, fields, key definitions and log table that every action uses.
        /// </summary>
        private Formulario _formulario;
        private FormularioValues _formularioValues;

        #region Metodos Auxiliares Protected
        /// <summary>
        /// The parameter is passed by ref but only read here. SetValorCampo calls made later by
        /// Insert write generated keys into the stored values object.
        /// </summary>
        public void SetFormularioValues(ref FormularioValues formularioValues)
        {
            IxviniaWebException.LancarSeNulo(formularioValues, "Formulário não pode ser nulo ao criar um novo executor", formularioValues);

            _formularioValues = formularioValues;
            if (_formularioValues != null)
                _formulario = formularioValues.Formulario;
        }

        /// <summary>
        /// The connection string comes from the application's current connection rather than from
        /// the caller, and the transaction flag comes from the argument instead of from a form.
        /// </summary>
        protected internal Executor(bool utilizaTransacao)
        {
            IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual, "Conexão atual está nula, realize o logon novamente");

            var connectionString = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            ConnectionString = connectionString;
            FlagUtilizaTransacao = utilizaTransacao;
        }

        /// <summary>
        /// When formularioValues is null, or its form is null, only the connection string is set
        /// and FlagUtilizaTransacao is not assigned here. Otherwise the flag is copied from the
        /// form.
        /// </summary>
        protected internal Executor(ref FormularioValues formularioValues, string connectionString)
        {
            _formularioValues = formularioValues;
            if (_formularioValues != null)
                _formulario = formularioValues.Formulario;
            ConnectionString = connectionString;

            if (_formulario != null)
            {
                FlagUtilizaTransacao = _formulario.FlagUtilizaTransacao;
                ConnectionString = connectionString;
            }
        }
        #endregion

        #region Metodos Comandos/Parametros SQL

        /// <summary>
        /// Wraps the select in an outer COUNT(*) aliased AuxCount, so the total covers the same
        /// filtered rows that the paged Select goes through. With filters, the incoming text is
        /// replaced by the filtered form select run through ObterCommandSelect. Only that command's
        /// text is kept; the parameters it binds are dropped, and the caller's adapter already
        /// holds parameters with the same names from the same values.
        /// </summary>
        private string GerarComandoTotalRows(string comandoSelect, List<FiltrosFormulario> filtros, bool pesquisaUnificada)
        {
            if ((filtros != null) && (filtros.Count > 0))
            {
                comandoSelect = ObterCommandSelect(pesquisaUnificada ? MontaFiltrosSelectUnificado(filtros) : MontaFiltrosSelect(filtros), _formularioValues.GetListaValoresCampos()).CommandText;
            }

            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine(" SELECT Count(*) as QtdRowsTotal ");
            sqlBuilder.AppendLine(" FROM  (  ");
            sqlBuilder.AppendLine(comandoSelect);
            sqlBuilder.AppendLine("       ) as AuxCount ");

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Pages with ROW_NUMBER over campoOrdem, and pagenum counts from zero. For example,
        /// pagenum 2 and pagesize 10 give RowNum &gt; 20 AND RowNum &lt;= 30, which is rows 21 to
        /// 30. campoOrdem is inserted as text into the ORDER BY clause, so it has to be a valid
        /// column or expression of the inner select. The limit argument does not change the text.
        /// </summary>
        private string GerarComandoGridAjax(string comandoSelect, List<FiltrosFormulario> filtros, int? limit, int? pagenum, int? pagesize, string campoOrdem, bool pesquisaUnificada)
        {
            if ((filtros != null) && (filtros.Count > 0))
            {
                comandoSelect = ObterCommandSelect(pesquisaUnificada ? MontaFiltrosSelectUnificado(filtros) : MontaFiltrosSelect(filtros), _formularioValues.GetListaValoresCampos()).CommandText;
            }

            StringBuilder sqlBuilder = new StringBuilder();
            // A pagesize of 0 still takes this branch and produces RowNum > 0 AND RowNum <= 0, an
            // empty page. pagenum needs a value here, because both bounds are multiplied by it.
            if ((pagesize != null) && (pagesize > -1))
            {
                sqlBuilder.AppendLine(" SELECT * ");
                sqlBuilder.AppendLine(" FROM ( SELECT ROW_NUMBER() OVER ( ORDER BY " + campoOrdem + ") AS RowNum, * ");
                sqlBuilder.AppendLine(" FROM  (  ");
            }

            sqlBuilder.AppendLine(comandoSelect);

            if ((pagesize != null) && (pagesize > -1))
            {
                sqlBuilder.AppendLine("       ) AuxTable ");
                sqlBuilder.AppendLine("      ) AS RowConstrainedResult ");
                sqlBuilder.AppendLine(" WHERE   RowNum > " + Convert.ToString(pagenum * pagesize));
                sqlBuilder.AppendLine("     AND RowNum <= " + Convert.ToString((pagenum + 1) * pagesize));
                sqlBuilder.AppendLine(" ORDER BY RowNum ");

            }
            else
            {
                // Without paging, the rows are only sorted, and the ORDER BY is appended after the
                // whole select.
                sqlBuilder.AppendLine(" ORDER BY " + campoOrdem);
            }
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Gives the form select, or its filtered version, with a row limit. For example, limit 50
        /// turns "SELECT a FROM t" into "SELECT TOP 50  a FROM t": the six letters of the first
        /// SELECT are removed and "SELECT TOP 50 " is inserted at the same position. A null or
        /// negative limit leaves the text as it is.
        /// </summary>
        private string GerarComandoLimitFiltro(List<FiltrosFormulario> filtros, int? limit)
        {
            string sqlLimitRows = _formulario.ComandoSelect;
            var selectIndex = 0;

            if ((filtros != null) && (filtros.Count > 0))
            {
                sqlLimitRows = MontaFiltrosSelect(filtros);
            }

            if ((limit != null) && (limit > -1))
            {
                // Troca o primeiro SELECT por SELECT TOP
                if (sqlLimitRows.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    selectIndex = sqlLimitRows.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
                    var selectIndex2 = sqlLimitRows.IndexOf("SELECT TOP", StringComparison.OrdinalIgnoreCase);
                    // The text is left alone only when it starts with SELECT TOP at position 0. A
                    // SELECT TOP found further in does not stop a TOP from being added to the
                    // first SELECT.
                    if (selectIndex2 == -1 || selectIndex2 != 0)
                    {
                        sqlLimitRows = sqlLimitRows.Remove(selectIndex, 6);
                        sqlLimitRows = sqlLimitRows.Insert(selectIndex, "SELECT TOP " + Convert.ToString(limit) + " ");
                    }
                }
            }

            return sqlLimitRows;
        }

        public DataTable SelectPesquisa(CampoFormularioPesquisa campoPesquisa)
        {
            SqlDataAdapter dtAdapter;
            if (!string.IsNullOrEmpty(campoPesquisa.SelectPesquisa))
                dtAdapter = ObterDataAdapter(campoPesquisa.SelectPesquisa, (Dictionary<CampoFormulario, object>)null);
            else
            {
                dtAdapter = ObterDataAdapter(campoPesquisa.FormularioPesquisa.ComandoSelectPorId, (Dictionary<CampoFormulario, object>)null);
            }

            var dicionarioDeParametros = campoPesquisa.GetDictionaryParametrosPesquisa();
            if (dicionarioDeParametros.Any())
            {
                foreach (var parametro in dicionarioDeParametros)
                {
                    // The value dictionary is rebuilt for every parameter name, so each lookup
                    // sees the lookup field's current values.
                    var dicionarioDeValores = campoPesquisa.GetDictionaryValoresPesquisa();
                    if (dicionarioDeValores.ContainsKey(parametro.Key))
                    {
                        dtAdapter.SelectCommand.Parameters.AddWithValue(parametro.Key,
                                                                         dicionarioDeValores[parametro.Key]);
                    }
                }
            }

            var dtSelectPesquisa = new DataTable();
            dtAdapter.Fill(dtSelectPesquisa);

            return dtSelectPesquisa;
        }

        private IEnumerable<string> ObterNomeParametrosComando(string comando)
        {
            try
            {
                var nomesParametros = new List<string>();
                var comandoSql = comando.Replace("@", "#@");
                string[] arr = comandoSql.Split('#');

                foreach (var linha in arr)
                {
                    var posicao = linha.IndexOf("@");
                    if (posicao >= 0)
                    {
                        string par = linha;

                        // Removenome do parametro os caracter de quebra de linha seguidos pelo alias do campo
                        int indice = 0;
                        // posicao is always 0 at this point, so each Substring keeps the part of
                        // the piece that comes before the delimiter it found.
                        if (par.IndexOf(" ", StringComparison.Ordinal) != -1)
                        {
                            indice = par.IndexOf(" ", StringComparison.Ordinal);
                            par = par.Substring(posicao, indice);
                        }
                        if (par.IndexOf(",", StringComparison.Ordinal) != -1)
                        {
                            indice = par.IndexOf(",", StringComparison.Ordinal);
                            par = par.Substring(posicao, indice);
                        }
                        if (par.IndexOf(")", StringComparison.Ordinal) != -1)
                        {
                            indice = par.IndexOf(")", StringComparison.Ordinal);
                            par = par.Substring(posicao, indice);
                        }
                        if (par.IndexOf("\r", StringComparison.Ordinal) != -1)
                        {
                            indice = par.IndexOf("\r", StringComparison.Ordinal);
                            par = par.Substring(posicao, indice);
                        }
                        if (par.IndexOf("\n", StringComparison.Ordinal) != -1)
                        {
                            indice = par.IndexOf("\n", StringComparison.Ordinal);
                            par = par.Substring(posicao, indice);
                        }

                        // Removes any break, tab, comma, parenthesis or space still left after the
                        // cuts above.
                        par = par.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace(",", "").Replace(")", "").Replace(" ", "");

                        nomesParametros.Add(par);
                    }
                }

                return nomesParametros;
            }
            catch (Exception ex)
            {
                // Only the inner message is passed on; the inner exception itself is not attached
                // to the new one.
                throw new Exception(string.Format("Ocorreram problemas ao obter os nomes dos parametros do comando texto. {0}", ex.Message));
            }
        }


        #endregion

        #region Comandos de Ação

        public DataTable SelectPorChave()
        {
            var listaParametros = _formularioValues.GetListaValoresCamposChave();
            var dtAdapter = ObterDataAdapter(_formulario.ComandoSelect, listaParametros);

            var dtSelect = new DataTable();
            dtAdapter.Fill(dtSelect);

            return dtSelect;
        }

        /// <summary>
        /// The adapter binds all field values and builds their WHERE conditions first. Its text is
        /// then wrapped for paging, and the parameters already bound stay on the command for the
        /// rewritten text to use.
        /// </summary>
        public DataTable Select(List<FiltrosFormulario> filtros, int? limit, int? pagenum, int? pagesize, string campoOrdem, bool pesquisaUnificada)
        {
            var listaParametros = _formularioValues.GetListaValoresCampos();

            var dtAdapter = ObterDataAdapter(_formulario.ComandoSelect, listaParametros);
            var sqlSelect = GerarComandoGridAjax(dtAdapter.SelectCommand.CommandText, filtros, limit, pagenum, pagesize, campoOrdem, pesquisaUnificada);
            dtAdapter.SelectCommand.CommandText = sqlSelect;

            var dtSelect = new DataTable();
            dtAdapter.Fill(dtSelect);

            return dtSelect;
        }

        /// <summary>
        /// The same binding as the paged Select, but the text is wrapped in COUNT(*); the single
        /// cell holds the number of rows without paging.
        /// </summary>
        public int SelectTotalRows(List<FiltrosFormulario> filtros, bool pesquisaUnificada)
        {
            var listaParametros = _formularioValues.GetListaValoresCampos();
            var dtAdapter = ObterDataAdapter(_formulario.ComandoSelect, listaParametros);
            var sqlSelect = GerarComandoTotalRows(dtAdapter.SelectCommand.CommandText, filtros, pesquisaUnificada);
            dtAdapter.SelectCommand.CommandText = sqlSelect;

            var dtSelect = new DataTable();
            dtAdapter.Fill(dtSelect);

            // SQL Server's COUNT(*) returns int, so the cell unboxes directly to int.
            return (int)dtSelect.Rows[0][0];
        }

        public DataTable Select(List<FiltrosFormulario> filtros, int? limit)
        {
            var listaParametros = _formularioValues.GetListaValoresCampos();

            var sqlSelect = GerarComandoLimitFiltro(filtros, limit);
            var dtAdapter = ObterDataAdapter(sqlSelect, listaParametros);

            var dtSelect = new DataTable();
            dtAdapter.Fill(dtSelect);

            return dtSelect;
        }

        /// <summary>
        /// Builds one parameter per form field and generates a value for each key field according
        /// to its key type before the insert runs. The generated value is also written back into
        /// the form values, so the log and the caller see it. An empty ComandoInsert counts as
        /// success and does nothing.
        /// </summary>
        public bool Insert(int? idLog)
        {
            if (string.IsNullOrEmpty(_formulario.ComandoInsert)) return true;

            var listaParametros = new Dictionary<string, object>();
            var comandoTratado = _formulario.ComandoInsert;

            foreach (var campo in _formulario.CamposFormulario)
            {
                var valorCampo = _formularioValues.GetValorCampo(campo.CampoTabela);

                // A field takes part in key generation only when its Id matches one of the form's
                // key definitions.
                foreach (var campoChave in _formulario.CamposChave)
                {
                    if (campo.Id == campoChave.CampoFormulario.Id)
                    {
                        switch (campoChave.TipoChaveBanco)
                        {
                            case CampoChave.TipoChaveCampo.Sequencia:
                                // The sequence row is read first to decide which configured
                                // command runs: the update when the row exists, the insert when it
                                // does not. It is then read again, and the first cell of the fresh
                                // read becomes the key, so that read has to return a row.
                                var dtSeq = SelectSequencia(campoChave.SelectSequencia);

                                if (dtSeq.Rows.Count > 0)
                                    UpdateSequencia(campoChave.UpdateSequencia);
                                else
                                    InsertSequencia(campoChave.InsertSequencia);

                                dtSeq = SelectSequencia(campoChave.SelectSequencia);
                                valorCampo = dtSeq.Rows[0][0];
                                var campoValor = new CampoValor(campo.CampoTabela, valorCampo.ToString());
                                _formularioValues.SetValorCampo(campoValor);

                                break;
                            case CampoChave.TipoChaveCampo.AutoIncremento:
                                // Adding SCOPE_IDENTITY() makes ExecuteScalar in ExecutarComando
                                // return the identity that this insert created, as a decimal.
                                comandoTratado += " SELECT SCOPE_IDENTITY()";
                                break;
                            case CampoChave.TipoChaveCampo.Simples:
                                break;
                            case CampoChave.TipoChaveCampo.SequenciaProcedure:
                                var comandoSequence = new StringBuilder();
                                comandoSequence.Clear();
                                comandoSequence.AppendLine("Declare @SequenciaInternaProximaSequenciaFw int");
                                // For this key type, SelectSequencia holds the procedure to run.
                                // Its return value is captured in a local variable and selected,
                                // so the first cell is the new key.
                                comandoSequence.AppendLine(string.Format("Exec @SequenciaInternaProximaSequenciaFw = {0}", campoChave.SelectSequencia));
                                comandoSequence.AppendLine("Select @SequenciaInternaProximaSequenciaFw");

                                var dtSeqProc = SelectSequencia(comandoSequence.ToString());
                                valorCampo = dtSeqProc.Rows[0][0];
                                var campoValorProc = new CampoValor(campo.CampoTabela, valorCampo.ToString());
                                _formularioValues.SetValorCampo(campoValorProc);

                                break;
                        }
                    }
                }

                // The parameter name is CampoTabela, and Dictionary.Add throws on a repeat, so the
                // form's fields need distinct table names.
                listaParametros.Add(campo.CampoTabela, valorCampo);
            }

            // Antes de Executar a inclusão pegar a chave e passar por updatelog (historicoRegistro)
            var retComando = ExecutarComando(comandoTratado, listaParametros, TipoOperacaoEnum.Insert, idLog);

            //Atualização da chave após a Inclusão caso seja autoIncremento
            var foundKeyItem = _formulario.CamposChave.FirstOrDefault(x => x.TipoChaveBanco == CampoChave.TipoChaveCampo.AutoIncremento);
            // Only the first auto-increment key receives the identity, and it is stored as
            // invariant text.
            if (foundKeyItem != null)
            {
                var campoValor = new CampoValor(foundKeyItem.CampoFormulario.CampoTabela, retComando.ToString(CultureInfo.InvariantCulture));
                _formularioValues.SetValorCampo(campoValor);
            }

            // Raised after the insert has run, so handlers see the values with the generated keys
            // in place.
            if (OnSalvarLog != null)
            {
                OnSalvarLog(_formularioValues, ServiceLog.Modelo.LogUsuario.ETipoLog.Inclusao);
            }

            // When the insert returns no scalar, ExecutarComando gives 1, so a successful insert
            // without an identity also returns true.
            return retComando > 0;
        }

        /// <summary>
        /// The key types are handled as in the other overload, but the loop runs over key
        /// definitions instead of over all fields. A Simples key adds no parameter here, so its
        /// value has to be in parametros.
        /// </summary>
        public bool Insert(Dictionary<string, object> parametros, int? idLog)
        {
            if (string.IsNullOrEmpty(_formulario.ComandoInsert)) return true;

            var listaParametros = new Dictionary<string, object>();
            var comandoTratado = _formulario.ComandoInsert;

            object valorCampo = new object();
            foreach (var campoChave in _formulario.CamposChave)
            {
                switch (campoChave.TipoChaveBanco)
                {
                    case CampoChave.TipoChaveCampo.Sequencia:
                        var dtSeq = SelectSequencia(campoChave.SelectSequencia);

                        if (dtSeq.Rows.Count > 0)
                            UpdateSequencia(campoChave.UpdateSequencia);
                        else
                            InsertSequencia(campoChave.InsertSequencia);

                        dtSeq = SelectSequencia(campoChave.SelectSequencia);
                        valorCampo = dtSeq.Rows[0][0];
                        var campoValor = new CampoValor(campoChave.CampoFormulario.CampoTabela, valorCampo.ToString());
                        _formularioValues.SetValorCampo(campoValor);

                        listaParametros.Add(campoChave.CampoFormulario.CampoTabela, valorCampo);

                        break;
                    case CampoChave.TipoChaveCampo.AutoIncremento:
                        comandoTratado += " SELECT SCOPE_IDENTITY()";
                        break;
                    case CampoChave.TipoChaveCampo.Simples:
                        break;
                    case CampoChave.TipoChaveCampo.SequenciaProcedure:
                        var comandoSequence = new StringBuilder();
                        comandoSequence.Clear();
                        comandoSequence.AppendLine("Declare @SequenciaInternaProximaSequenciaFw int");
                        comandoSequence.AppendLine(string.Format("Exec @SequenciaInternaProximaSequenciaFw = {0}", campoChave.SelectSequencia));
                        comandoSequence.AppendLine("Select @SequenciaInternaProximaSequenciaFw");

                        var dtSeqProc = SelectSequencia(comandoSequence.ToString());
                        valorCampo = dtSeqProc.Rows[0][0];
                        var campoValorProc = new CampoValor(campoChave.CampoFormulario.CampoTabela, valorCampo.ToString());
                        _formularioValues.SetValorCampo(campoValorProc);

                        listaParametros.Add(campoChave.CampoFormulario.CampoTabela, valorCampo);

                        break;
                }
            }


            // verificação de parâmetros para verificar se não foram ja adicionados por campo chave
            foreach (var itemParametro in parametros)
            {
                // A name that key generation has already added is skipped, so a generated key
                // always takes priority over a value the caller passed.
                var addValue = true;
                foreach (var itemListaParametro in listaParametros)
                {
                    if (itemParametro.Key == itemListaParametro.Key)
                        addValue = false;
                }

                if (addValue)
                    listaParametros.Add(itemParametro.Key, itemParametro.Value);
            }


            // Antes de Executar a inclusão pegar a chave e passar por updatelog (historicoRegistro)
            var retComando = ExecutarComando(comandoTratado, listaParametros, TipoOperacaoEnum.Insert, idLog);

            //Atualização da chave após a Inclusão caso seja autoIncremento
            var foundKeyItem = _formulario.CamposChave.FirstOrDefault(x => x.TipoChaveBanco == CampoChave.TipoChaveCampo.AutoIncremento);
            if (foundKeyItem != null)
            {
                var campoValor = new CampoValor(foundKeyItem.CampoFormulario.CampoTabela, retComando.ToString(CultureInfo.InvariantCulture));
                _formularioValues.SetValorCampo(campoValor);
            }

            if (OnSalvarLog != null)
            {
                OnSalvarLog(_formularioValues, ServiceLog.Modelo.LogUsuario.ETipoLog.Inclusao);
            }

            return retComando > 0;
        }

        /// <summary>
        /// Binds only the form fields whose "@" + CampoTabela appears in the command and whose
        /// value is not null. It runs through the string-key adapter path, so no WHERE is added and
        /// the transaction is attached when one is in use.
        /// </summary>
        public DataTable SelectSequencia(string comando)
        {
            var listaParametros = ObterNomeParametrosComando(comando);
            var dicParametros = new Dictionary<string, object>();

            if (listaParametros != null)
            {
                foreach (var campo in _formulario.CamposFormulario)
                {
                    // The '@' is added because ObterNomeParametrosComando returns names that still
                    // carry it.
                    if (!listaParametros.Contains("@" + campo.CampoTabela))
                        continue;
                    var valorCampo = _formularioValues.GetValorCampo(campo.CampoTabela);
                    if (valorCampo != null)
                    {
                        dicParametros.Add(campo.CampoTabela, valorCampo);
                    }
                }
            }

            var dtAdapter = ObterDataAdapter(comando, dicParametros);

            var dtSelect = new DataTable();
            dtAdapter.Fill(dtSelect);

            return dtSelect;
        }

        /// <summary>
        /// A null or empty command counts as success. Parameters are matched as in SelectSequencia,
        /// and no operation type is passed, so this command is never written to the operation log.
        /// </summary>
        public bool UpdateSequencia(string comando)
        {
            if (comando != null && comando != "")
            {
                var listaParametros = ObterNomeParametrosComando(comando);
                var dicParametros = new Dictionary<string, object>();

                if (listaParametros != null)
                {
                    foreach (var campo in _formulario.CamposFormulario)
                    {
                        if (!listaParametros.Contains("@" + campo.CampoTabela))
                            continue;
                        var valorCampo = _formularioValues.GetValorCampo(campo.CampoTabela);
                        if (valorCampo != null)
                        {
                            dicParametros.Add(campo.CampoTabela, valorCampo);
                        }
                    }
                }

                var retComando = ExecutarComando(comando, dicParametros);

                return (retComando > 0);
            }
            else
                return true;
        }

        public bool InsertSequencia(string comando)
        {
            if (comando != null && comando != "")
            {
                // No parameters are bound, so the configured insert has to be complete as written.
                var retComando = ExecutarComando(comando, null);

                return (retComando > 0);
            }
            else
                return true;
        }

        /// <summary>
        /// Every form field becomes a parameter with its current value, keys included, and the work
        /// then goes to the overload below.
        /// </summary>
        public bool Update(int? idLog)
        {
            var listaParametros = new Dictionary<string, object>();

            // Pega todos os campos do Formulario para passar como parametros ao ExecutarComando.
            foreach (var campo in _formularioValues.Formulario.CamposFormulario)
            {
                var valorCampo = _formularioValues.GetValorCampo(campo.CampoTabela);
                listaParametros.Add(campo.CampoTabela, valorCampo);
            }

            return Update(listaParametros, idLog);
        }

        /// <summary>
        /// An empty ComandoUpdate counts as success and raises no event. The event is raised before
        /// the command runs, so handlers have already run even if the update then throws.
        /// </summary>
        public bool Update(Dictionary<string, object> listaParametros, int? idLog)
        {
            if (string.IsNullOrEmpty(_formulario.ComandoUpdate)) return true;

            if (OnSalvarLog != null)
            {
                OnSalvarLog(_formularioValues, ServiceLog.Modelo.LogUsuario.ETipoLog.Alteracao);
            }

            var retComando = ExecutarComando(_formulario.ComandoUpdate, listaParametros, TipoOperacaoEnum.Update, idLog);

            return (retComando > 0);
        }

        public bool Delete(int? idLog)
        {
            if (string.IsNullOrEmpty(_formulario.ComandoDelete)) return true;

            // Parameters are keyed by CampoTabela, and ToDictionary throws when two fields share
            // one.
            var listaParametros = _formularioValues.GetListaValoresCampos().ToDictionary(campoValor => campoValor.Key.CampoTabela, campoValor => campoValor.Value);

            if (OnSalvarLog != null)
            {
                OnSalvarLog(_formularioValues, ServiceLog.Modelo.LogUsuario.ETipoLog.Exclusao);
            }

            var retComando = ExecutarComando(_formulario.ComandoDelete, listaParametros, TipoOperacaoEnum.Delete, idLog);

            return (retComando > 0);
        }

        /// <summary>
        /// Runs the given text with no parameters. A non-null idLog lets it be logged as a delete,
        /// and the log check then reads _formulario.TabelaLog.
        /// </summary>
        public int DeleteSql(string sql, int? idLog)
        {
            return ExecutarComando(sql, null, TipoOperacaoEnum.Delete, idLog);
        }

        /// <summary>
        /// No operation type is passed, so this text is never written to the operation log. Its
        /// result follows the scalar rules of ExecutarComando.
        /// </summary>
        public int ComandoSql(string sql, Dictionary<string, object> parametros)
        {
            return ExecutarComando(sql, parametros);
        }
        #endregion

        #region Métodos Privados de Execução de Comando

        /// <summary>
        /// The log record is written before the command runs, from the same parameter dictionary.
        /// The method returns the command's first cell as an int, or 1 when there is no result. The
        /// first cell has to be a decimal, as SCOPE_IDENTITY() gives; any other boxed type makes
        /// the unboxing throw. Any failure is rethrown as ApplicationException with only its
        /// message.
        /// </summary>
        private int ExecutarComando(string comando, Dictionary<string, object> parametros, TipoOperacaoEnum? tipoOperacao = null, int? seqLog = null)
        {
            try
            {
                using (var cmd = ObterCommand(comando, parametros))
                {
                    SqlCommand cmdSalvarLog = ProviderSql.GetCommand();
                    //Verificar se o tipo de operação é diferente de Select, caso sim gravar o log da operação e os valores utilizados
                    if (seqLog != null && tipoOperacao != null && tipoOperacao != TipoOperacaoEnum.Select && !string.IsNullOrEmpty(_formulario.TabelaLog) && MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                    {
                        MvcApplication.GravacaoLogFormulario.SetFormularioGravacao(_formulario, cmdSalvarLog, (TipoOperacaoEnum)tipoOperacao, parametros);
                        MvcApplication.GravacaoLogFormulario.ProcessarGravarLog((int)seqLog);
                    }

                    // Inside a transaction the connection is neither opened nor closed here, so
                    // its state stays with whoever owns the transaction.
                    if (!FlagUtilizaTransacao && cmd.Connection.State == ConnectionState.Closed)
                        cmd.Connection.Open();

                    var ret = cmd.ExecuteScalar();

                    if (!FlagUtilizaTransacao && cmd.Connection.State == ConnectionState.Open)
                        cmd.Connection.Close();

                    if (ret != null)
                        return (int)(decimal)ret;

                    return 1;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}", ex.Message));
            }
        }

        private SqlCommand ObterCommandSelect(string comando, Dictionary<CampoFormulario, object> parametros)
        {
            var cmd = ProviderSql.GetCommand();
            cmd.CommandTimeout = 0;

            var where = "";
            var filtro = "";

            if ((parametros != null) && parametros.Any())
            {
                where = " WHERE ";
                filtro = " AND ";
                var primeiro = true;

                foreach (var parametro in parametros)
                {
                    // A binary field's value has to be a SqlBinary. A non-null one is bound as
                    // VarBinary with its own length, and a null one as DBNull.
                    if (parametro.Key.Tipo == CampoFormulario.TipoBanco.Binario)
                    {
                        if (!((System.Data.SqlTypes.SqlBinary)parametro.Value).IsNull)
                        {
                            cmd.Parameters.Add(parametro.Key.CampoTabela, System.Data.SqlDbType.VarBinary, ((System.Data.SqlTypes.SqlBinary)parametro.Value).Length).Value = parametro.Value;
                        }
                        else
                            cmd.Parameters.Add(parametro.Key.CampoTabela, System.Data.SqlDbType.VarBinary).Value = DBNull.Value;
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue(parametro.Key.CampoTabela, parametro.Value);
                    }

                    var sqlParNulo = false;
                    // Every non-null, non-Boolean value has to implement INullable, as the
                    // System.Data.SqlTypes types do, or the cast throws. Boolean fields never
                    // count as null.
                    if (parametro.Key.Tipo != CampoFormulario.TipoBanco.Boolean && (parametro.Value == null || ((System.Data.SqlTypes.INullable)parametro.Value).IsNull))
                    {
                        sqlParNulo = true;
                    }

                    // && binds tighter than ||. A field with both flags is always filtered, and
                    // with a null value it becomes "is null". A key field without those flags is
                    // filtered only when its value is not null.
                    if (parametro.Key.FlagParametro && parametro.Key.FlagFiltro || _formulario.CamposChave.Any(x => x.CampoFormulario.CampoTabela == parametro.Key.CampoTabela) && !sqlParNulo)
                    {

                        // The first {0} is replaced before {2} brings in " = @{0}", so the last
                        // Replace fills only the parameter name. For example, alias "c", original
                        // column "Codigo" and CampoTabela "CodCliente" give "c.Codigo =
                        // @CodCliente".
                        filtro = filtro + string.Format("{0}", (primeiro) ? "" : " AND ") + "{0}{1}{2}"
                            .Replace("{0}", (string.IsNullOrEmpty(parametro.Key.Alias) ? "" : parametro.Key.Alias + "."))
                            .Replace("{1}", (string.IsNullOrEmpty(parametro.Key.CampoTabelaOriginal) ? parametro.Key.CampoTabela : parametro.Key.CampoTabelaOriginal))
                            .Replace("{2}", (!sqlParNulo ? " = @{0}" : " is null "))
                            .Replace("{0}", parametro.Key.CampoTabela);

                        where = where + string.Format("{0}", (primeiro) ? "" : " AND ") + "{0}{1}{2}"
                            .Replace("{0}", (string.IsNullOrEmpty(parametro.Key.Alias) ? "" : parametro.Key.Alias + "."))
                            .Replace("{1}", (string.IsNullOrEmpty(parametro.Key.CampoTabelaOriginal) ? parametro.Key.CampoTabela : parametro.Key.CampoTabelaOriginal))
                            .Replace("{2}", (!sqlParNulo ? " = @{0}" : " is null "))
                            .Replace("{0}", parametro.Key.CampoTabela);

                        if (primeiro)
                            primeiro = false;
                    }
                }

                // When no field qualified, both pieces become a single space, so the markers
                // disappear and nothing is appended.
                if (primeiro)
                {
                    where = " ";
                    filtro = " ";
                }

                if (comando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0 || comando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    var posicaoAuxWhere = comando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxWhere > 0)
                        comando = comando.Replace(comando.Substring(posicaoAuxWhere, 11), where);
                    var posicaoAuxAndWhere = comando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                    if (posicaoAuxAndWhere > 0)
                        comando = comando.Replace(comando.Substring(posicaoAuxAndWhere, 14), filtro);
                }
                else
                {
                    // Without markers, the conditions go at the very end, so the form select has
                    // to end where a WHERE clause can follow.
                    comando += where;
                }
            }
            else
            {
                // With no values at all, the markers are replaced by exact-case text only, unlike
                // the case-insensitive search used above.
                comando = comando.Replace("/*%WHERE%*/", " WHERE 1 = 1 ")
                    .Replace("/*%ANDWHERE%*/", "");
            }

            cmd.CommandText = comando;
            cmd.Connection = ProviderSql.GetConnection();

            return cmd;
        }

        /// <summary>
        /// Binds each entry by name with AddWithValue, so each key has to match a parameter name in
        /// the text; a null dictionary binds nothing. The shared transaction is attached when one
        /// is in use.
        /// </summary>
        private SqlCommand ObterCommand(string comando, Dictionary<string, object> parametros)
        {
            var cmd = ProviderSql.GetCommand();
            cmd.CommandTimeout = 0;

            if (parametros != null)
            {
                foreach (var parametro in parametros)
                {
                    cmd.Parameters.AddWithValue(parametro.Key, parametro.Value);
                }
            }

            cmd.CommandText = comando;

            if (FlagUtilizaTransacao)
            {
                cmd.Transaction = ProviderSql.GetTransaction();
            }

            return cmd;
        }

        /// <summary>
        /// This overload is chosen for CampoFormulario keys and sends the command through
        /// ObterCommandSelect, which adds WHERE conditions.
        /// </summary>
        private SqlDataAdapter ObterDataAdapter(string comando, Dictionary<CampoFormulario, object> parametros)
        {
            var dtAdapter = ProviderSql.GetDataAdapter();

            var cmd = ObterCommandSelect(comando, parametros);

            dtAdapter.SelectCommand = cmd;
            return dtAdapter;
        }

        /// <summary>
        /// This overload is chosen for string keys and sends the command through ObterCommand, so
        /// the text runs as written with plain named parameters.
        /// </summary>
        public SqlDataAdapter ObterDataAdapter(string comando, Dictionary<string, object> parametros)
        {
            var cmd = ObterCommand(comando, parametros);

            var dtAdapter = ProviderSql.GetDataAdapter();
            dtAdapter.SelectCommand = cmd;

            return dtAdapter;
        }

        #endregion

        #region metodos de trigger

        /// <summary>
        /// Every field value is passed to the trigger SQL by its CampoTabela name. The trigger
        /// interprets the returned table into a ConfirmResult, and errors are reported with the
        /// trigger id.
        /// </summary>
        public ConfirmResult ExecutarTrigger(TriggerFormulario trigger)
        {
            ConfirmResult retTrigger;
            try
            {
                var listaParametros = _formularioValues.GetListaValoresCampos().ToDictionary(campoValor => campoValor.Key.CampoTabela, campoValor => campoValor.Value);
                var dtAdapter = ObterDataAdapter(trigger.ComandoSql, listaParametros);

                var dtSelect = new DataTable();
                dtAdapter.Fill(dtSelect);

                retTrigger = trigger.AnalisaRetornoTrigger(dtSelect);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao executar a trigger {0}. Exceção: {1}", trigger.IdTrigger, ex.Message));
            }

            return retTrigger;
        }

        #endregion

        #region metodos de montagem de filtros

        /// <summary>
        /// Doubling single quotes lets a value sit inside a '...' literal; for example, O'Neil
        /// becomes O''Neil. A null value stays null.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Text that parses as an invariant-culture number is returned trimmed and without quotes,
        /// for example " 12.5 " gives 12.5. Anything else is quoted and escaped without trimming,
        /// for example abc gives 'abc'. A null value stays null.
        /// </summary>
        private static string FormatarValorLiteral(string valor)
        {
            if (valor == null)
                return null;

            decimal numero;
            var valorAjustado = valor.Trim();
            if (decimal.TryParse(valorAjustado, NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
                return valorAjustado;

            return "'" + EscaparAspas(valor) + "'";
        }

        public string MontaFiltrosSelect(List<FiltrosFormulario> filtros)
        {
            string strWhere = "";
            string strFiltro = "";

            strWhere = " WHERE ";
            strFiltro = " AND ";
            var _primeiro = true;
            string sqlComando = _formulario.ComandoSelect;

            foreach (var _itemFiltro in filtros)
            {
                foreach (var _itemCampo in _formulario.CamposFormulario)
                {
                    if (_itemCampo.Id == _itemFiltro.Campo)
                    {
                        // Recupera o Filtro a ser aplicado
                        string strFiltroLine = "";
                        // Operators are matched by exact text. The LIKE forms embed the escaped
                        // value directly, and the rest leave @ValorFiltro1 or @ValorFiltro2 to be
                        // replaced with literals below.
                        if (_itemFiltro.Operador == "Igual")
                            strFiltroLine = " = @ValorFiltro1 ";

                        if (_itemFiltro.Operador == "Comece com")
                            strFiltroLine = " LIKE '" + EscaparAspas(_itemFiltro.Valor) + "%' ";

                        if (_itemFiltro.Operador == "Termine com")
                            strFiltroLine = " LIKE '%" + EscaparAspas(_itemFiltro.Valor) + "' ";

                        if (_itemFiltro.Operador == "Contenha")
                            strFiltroLine = " LIKE '%" + EscaparAspas(_itemFiltro.Valor) + "%' ";

                        if (_itemFiltro.Operador == "Maior")
                            strFiltroLine = " > @ValorFiltro1 ";

                        if (_itemFiltro.Operador == "Maior Igual")
                            strFiltroLine = " >= @ValorFiltro1";

                        if (_itemFiltro.Operador == "Menor")
                            strFiltroLine = " < @ValorFiltro1";

                        if (_itemFiltro.Operador == "Menor Igual")
                            strFiltroLine = " <= @ValorFiltro1";

                        if (_itemFiltro.Operador == "Diferente")
                            strFiltroLine = " <> @ValorFiltro1";

                        if (_itemFiltro.Operador == "No Intervalo")
                            strFiltroLine = " BETWEEN (@ValorFiltro1) AND (@ValorFiltro2) ";

                        if (_itemFiltro.Operador == "Nao Existe")
                            strFiltroLine = " NOT IN ( @ValorFiltro1 )";
                        if (_itemFiltro.Operador == "Existe")
                            strFiltroLine = " IN ( @ValorFiltro1 )";

                        // For string fields, an IN list is split on commas, and each item is
                        // trimmed, escaped and quoted; for example "A, B'C" becomes IN ( 'A',
                        // 'B''C' ). Other operators get the value, and the second value for
                        // BETWEEN, as single quoted literals.
                        if (_itemCampo.Tipo == CampoFormulario.TipoBanco.String)
                        {
                            if (_itemFiltro.Operador == "Nao Existe" || _itemFiltro.Operador == "Existe")
                            {
                                var ids = _itemFiltro.Valor.Split(',');
                                string filtroins = "";
                                foreach (var _id in ids)
                                {
                                    if (filtroins == "")
                                        filtroins = filtroins + "'" + EscaparAspas(_id.Trim()) + "'";
                                    else
                                        filtroins = filtroins + ", '" + EscaparAspas(_id.Trim()) + "'";
                                }
                                strFiltroLine = strFiltroLine.Replace("@ValorFiltro1", filtroins);
                            }
                            else
                                strFiltroLine = strFiltroLine.Replace("@ValorFiltro1", "'" + EscaparAspas(_itemFiltro.Valor) + "'").Replace("@ValorFiltro2", "'" + EscaparAspas(_itemFiltro.Valor2) + "'");
                        }
                        else
                            if ((_itemCampo.Tipo == CampoFormulario.TipoBanco.DateTime) || (_itemCampo.Tipo == CampoFormulario.TipoBanco.Date))
                                strFiltroLine = strFiltroLine.Replace("@ValorFiltro1", "'" + FormataDataStr(_itemFiltro.Valor) + "'").Replace("@ValorFiltro2", "'" + FormataDataStr(_itemFiltro.Valor2) + "'");
                            else
                            {
                                // Other types go through FormatarValorLiteral, so numbers stay
                                // unquoted and any other text is quoted. For IN lists, each
                                // comma-separated item is handled on its own.
                                if ((_itemFiltro.Operador == "Nao Existe" || _itemFiltro.Operador == "Existe") && _itemFiltro.Valor != null)
                                {
                                    var ids = _itemFiltro.Valor.Split(',');
                                    strFiltroLine = strFiltroLine.Replace("@ValorFiltro1", string.Join(", ", ids.Select(_id => FormatarValorLiteral(_id.Trim()))));
                                }
                                else
                                    strFiltroLine = strFiltroLine.Replace("@ValorFiltro1", FormatarValorLiteral(_itemFiltro.Valor)).Replace("@ValorFiltro2", FormatarValorLiteral(_itemFiltro.Valor2));
                            }

                        // The column is written as alias.column, preferring CampoTabelaOriginal
                        // over CampoTabela. Only the first condition comes without a leading AND.
                        if (_primeiro)
                        {
                            strFiltro = strFiltro + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                            strWhere = strWhere + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                            _primeiro = false;
                        }
                        else
                        {
                            strFiltro = strFiltro + " AND " + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                            strWhere = strWhere + " AND " + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                        }
                    }
                }
            }

            if (sqlComando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0 || sqlComando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0)
            {
                var posicaoAuxWhere = sqlComando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxWhere > 0)
                {
                    sqlComando = sqlComando.Replace(sqlComando.Substring(posicaoAuxWhere, 11), strWhere);
                    sqlComando += " /*%ANDWHERE%*/";
                }
                var posicaoAuxAndWhere = sqlComando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxAndWhere > 0 && posicaoAuxWhere <= 0)
                {
                    sqlComando = sqlComando.Replace(sqlComando.Substring(posicaoAuxAndWhere, 14), strFiltro);
                    sqlComando += " /*%ANDWHERE%*/";
                }
            }
            else
            {
                // With no markers, WHERE and the conditions go at the end, followed by the marker.
                sqlComando += strWhere + " /*%ANDWHERE%*/";
            }

            return sqlComando;
        }

        /// <summary>
        /// Tries one search value against several fields and joins the matches with OR. Each
        /// field's type decides how the value is parsed, and a field whose type cannot use the
        /// value is left out. In the AND form the group is wrapped in parentheses. If no field
        /// takes the value, the method throws instead of returning an unfiltered select.
        /// </summary>
        public string MontaFiltrosSelectUnificado(List<FiltrosFormulario> filtros)
        {
            string strWhere = " WHERE ";
            string strFiltro = " AND (";
            var _primeiro = true;

            string sqlComando = _formulario.ComandoSelect;

            foreach (var _itemFiltro in filtros)
            {
                foreach (var _itemCampo in _formulario.CamposFormulario)
                {
                    if (_itemCampo.Id == _itemFiltro.Campo)
                    {
                        var flagApply = true;
                        // Recupera o Filtro a ser aplicado
                        string strFiltroLine = "";

                        switch (_itemCampo.Tipo)
                        {
                            case CampoFormulario.TipoBanco.Binario:
                                flagApply = false;
                                break;
                            // int.TryParse uses the current culture, and the value is written as
                            // typed; for example "42" gives " = 42".
                            case CampoFormulario.TipoBanco.Inteiro:
                                int intFiltro = 0;
                                if (int.TryParse(_itemFiltro.Valor, out intFiltro))
                                    strFiltroLine = " = " + _itemFiltro.Valor;
                                else
                                    flagApply = false;
                                break;
                            case CampoFormulario.TipoBanco.Decimal:
                                decimal decimalFiltro = 0;
                                // Dots are removed before parsing with the current culture, and
                                // the result is written in invariant form. Under a culture that
                                // uses a comma for decimals, "1.234,5" becomes "1234,5", parses to
                                // 1234.5, and gives " = 1234.5".
                                if (decimal.TryParse(_itemFiltro.Valor.Replace(".", ""), out decimalFiltro))
                                    strFiltroLine = " = " + decimalFiltro.ToString(CultureInfo.InvariantCulture);
                                else
                                    flagApply = false;
                                break;
                            case CampoFormulario.TipoBanco.String:
                                strFiltroLine = " LIKE '%" + EscaparAspas(_itemFiltro.Valor) + "%' ";
                                break;
                            case CampoFormulario.TipoBanco.DateTime:
                            case CampoFormulario.TipoBanco.Time:
                            case CampoFormulario.TipoBanco.Date:
                                DateTime dateFiltro;
                                // Matches the whole parsed day, from 00:00:00 to 23:59:59, written
                                // as yyyyMMdd so SQL Server reads it the same way under any
                                // language setting. Time fields use the same whole-day range taken
                                // from the parsed value's date.
                                if (DateTime.TryParse(_itemFiltro.Valor, out dateFiltro))
                                {
                                    var date = dateFiltro.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                    strFiltroLine = " BETWEEN CAST('" + date + " 00:00:00' AS DATETIME) AND CAST('" + date + " 23:59:59' AS DATETIME)";
                                }
                                else
                                    flagApply = false;
                                break;
                            case CampoFormulario.TipoBanco.Boolean:
                                bool boolFiltro;
                                var valorfiltro = Convert.ToString(_itemFiltro.Valor).ToLower();
                                // Only text that bool.TryParse accepts, true or false, applies,
                                // and it becomes the bit comparison " = 1 " or " = 0 ".
                                if (bool.TryParse(valorfiltro, out boolFiltro))
                                {
                                    strFiltroLine = (boolFiltro) ? " = 1 " : " = 0 ";
                                }
                                else
                                    flagApply = false;
                                break;
                        }

                        if (flagApply)
                        {
                            if (_primeiro)
                            {
                                strFiltro = strFiltro + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                                strWhere = strWhere + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                                _primeiro = false;
                            }
                            else
                            {
                                // Matches after the first are joined with OR, so the row qualifies
                                // when any of the fields matches.
                                strFiltro = strFiltro + " OR " + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                                strWhere = strWhere + " OR " + string.Format("{0}{1}", (!string.IsNullOrEmpty(_itemCampo.Alias) ? _itemCampo.Alias + "." : ""), (!string.IsNullOrEmpty(_itemCampo.CampoTabelaOriginal) ? _itemCampo.CampoTabelaOriginal : _itemCampo.CampoTabela)) + strFiltroLine;
                            }
                        }
                    }
                }
            }

            strFiltro = strFiltro + " )";

            // " AND (" followed directly by " )" gives exactly " AND ( )", which means no field
            // accepted the search value.
            if (strFiltro == " AND ( )")
                throw new Exception("Não existe nenhum critério possível para a pesquisa Solicitada.");

            if (sqlComando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase) > 0 || sqlComando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase) > 0)
            {
                var posicaoAuxWhere = sqlComando.IndexOf("/*%WHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxWhere > 0)
                    sqlComando = sqlComando.Replace(sqlComando.Substring(posicaoAuxWhere, 11), strWhere + " /*%ANDWHERE%*/");

                var posicaoAuxAndWhere = sqlComando.IndexOf("/*%ANDWHERE%*/", StringComparison.OrdinalIgnoreCase);
                if (posicaoAuxAndWhere > 0 && posicaoAuxWhere <= 0)
                    sqlComando = sqlComando.Replace(sqlComando.Substring(posicaoAuxAndWhere, 14), strFiltro + " /*%ANDWHERE%*/");
            }
            else
            {
                // With no markers, WHERE and the OR conditions are appended to the end, followed
                // by the marker for ObterCommandSelect.
                sqlComando += strWhere + " /*%ANDWHERE%*/";
            }

            return sqlComando;
        }



        #endregion

    }
}
