using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Models;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Grava o log das alterações feitas pelos formulários nas tabelas LogUsuarioCabecalho,
    /// LogUsuario e LogUsuarioChaves do banco do cliente. Na inclusão grava as chaves do registro;
    /// na alteração e exclusão grava também os valores anteriores das colunas alteradas.
    /// </summary>
    public class GravacaoLogFormulario
    {
        protected SqlCommand SqlCommand { get; set; }

        protected string TabelaLog { get; set; }

        protected string IdFormulario { get; set; }

        protected TipoOperacaoEnum TipoOperacao { get; set; }

        protected Dictionary<string, object> ParametrosGravacao { get; set; }

        public void SetFormularioGravacao(Formulario formulario, SqlCommand sqlCommand, TipoOperacaoEnum tipoOperacao, Dictionary<string, object> parametros)
        {
            SetFormularioGravacao(formulario.TabelaLog, formulario.Id, sqlCommand, tipoOperacao, parametros);
        }

        public void SetFormularioGravacao(string tabelaLog, string idFormulario, SqlCommand sqlCommand, TipoOperacaoEnum tipoOperacao, Dictionary<string, object> parametros)
        {
            TabelaLog = tabelaLog;
            IdFormulario = idFormulario;
            SqlCommand = sqlCommand;
            TipoOperacao = tipoOperacao;
            ParametrosGravacao = parametros ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Próximo NumSequencia do log (os comandos gravam só o cabeçalho, por isso conta as duas tabelas).
        /// </summary>
        public int GetSequenciaLog(SqlCommand sqlCommand)
        {
            sqlCommand.CommandText = "select isnull(max(NumSequencia), 0) + 1 from (select NumSequencia from LogUsuario union all select NumSequencia from LogUsuarioCabecalho) seq";
            sqlCommand.Parameters.Clear();
            var dt = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dt);
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// Chaves da tabela de log com os valores atuais, no formato Chave1=valor1#Chave2=valor2.
        /// </summary>
        public string GetLogString()
        {
            return string.Join("#", GetChaves().Select(x => x.Key + "=" + x.Value));
        }

        public virtual void ProcessarGravarLog(int seqLog)
        {
            var chavesUtilizadas = GetChaves();
            if (chavesUtilizadas.Count == 0)
                return;

            var campos = string.Join("#", chavesUtilizadas.Select(x => x.Key + "=" + x.Value));

            if (TipoOperacao != TipoOperacaoEnum.Insert)
            {
                SqlCommand.CommandText = string.Format("SELECT * FROM {0} Where {1}", TabelaLog, string.Join(" And ", chavesUtilizadas.Keys.Select(x => x + " = @" + x)));
                SqlCommand.Parameters.Clear();
                foreach (var chave in chavesUtilizadas.Keys)
                    SqlCommand.Parameters.AddWithValue(chave, ParametrosGravacao[chave]);

                var dtLog = new DataTable();
                new SqlDataAdapter { SelectCommand = SqlCommand }.Fill(dtLog);
                if (dtLog.Rows.Count == 0)
                    return;

                foreach (DataColumn coluna in dtLog.Columns)
                {
                    if (!ParametrosGravacao.ContainsKey(coluna.ColumnName))
                        continue;

                    var valorNovo = Convert.ToString(ParametrosGravacao[coluna.ColumnName]);
                    if (valorNovo.ToLower() == "null")
                        valorNovo = string.Empty;

                    var valorAnterior = Convert.ToString(dtLog.Rows[0][coluna]);
                    if (valorAnterior != valorNovo)
                        campos += "#" + coluna.ColumnName + "=" + valorAnterior;
                }
            }

            InsereCabecalhoLog(seqLog, SqlCommand, "");
            var seqInserida = InsereLogUsuario(TipoOperacao, campos, TabelaLog, SqlCommand, seqLog, "");
            InsereChavesLog(TabelaLog, SqlCommand, seqLog, chavesUtilizadas, "", seqInserida);
        }

        public virtual void InsereCabecalhoLog(object seqLog, SqlCommand sqlCommand, string baseLog)
        {
            Executar(sqlCommand, " Insert into " + Tabela(baseLog, "LogUsuarioCabecalho") +
                " (Empresa, NumSequencia, DataMovimento, NomeClienteRede, EnderecoIp, DataExe, NomeExe, PathExe, StatusTransacao, TransacaoEmpresas) " +
                " Values (@Empresa, @NumSequencia, getdate(), @NomeClienteRede, @EnderecoIp, getdate(), @NomeExe, @PathExe, 1, '') ",
                new Dictionary<string, object>
                {
                    { "Empresa", ConfigurationApplication.EmpresaAtual.IdEmpresa },
                    { "NumSequencia", seqLog },
                    { "NomeClienteRede", Environment.MachineName },
                    { "EnderecoIp", GetIp() },
                    { "NomeExe", Assembly.GetExecutingAssembly().GetName().Name },
                    { "PathExe", GetPath() }
                });
        }

        public virtual void InsereChavesLog(string tabela, SqlCommand sqlCommand, int seqLog, Dictionary<string, string> chavesUtilizadas, string baseLog, int seqInserida)
        {
            foreach (var chave in chavesUtilizadas)
            {
                Executar(sqlCommand, " Insert Into " + Tabela(baseLog, "LogUsuarioChaves") +
                    " (NumSequencia, SequenciaAux, Tabela, Campo, Valor, StatusTransacao, TransacaoEmpresas) " +
                    " Values (@NumSequencia, @SequenciaAux, @Tabela, @Campo, @Valor, 1, '') ",
                    new Dictionary<string, object>
                    {
                        { "NumSequencia", seqLog },
                        { "SequenciaAux", seqInserida },
                        { "Tabela", tabela },
                        { "Campo", chave.Key },
                        { "Valor", chave.Value }
                    });
            }
        }

        /// <summary>
        /// Grava a linha do LogUsuario e retorna a SequenciaAux usada (linhas já gravadas com o mesmo NumSequencia + 1).
        /// </summary>
        public virtual int InsereLogUsuario(TipoOperacaoEnum tipoLog, string campos, string tabela, SqlCommand sqlCommand, int seqLog, string baseLog)
        {
            sqlCommand.CommandText = "select (count(*) + 1) Sequencia from " + Tabela(baseLog, "LogUsuario") + " where NumSequencia = @NumSequencia";
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("NumSequencia", seqLog);
            var dt = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dt);
            var seqInserida = Convert.ToInt32(dt.Rows[0][0]);

            Executar(sqlCommand, " Insert Into " + Tabela(baseLog, "LogUsuario") +
                " (NumSequencia, FlagPrincipal, Tabela, Empresa, TipoLog, CodUsuario, DataMovimento, Programa, Observacao, Campos, SequenciaAux, StatusTransacao, TransacaoEmpresas) " +
                " Values (@NumSequencia, 0, @Tabela, @Empresa, @TipoLog, @CodUsuario, getdate(), @Programa, '', @Campos, @SequenciaAux, 1, '') ",
                new Dictionary<string, object>
                {
                    { "NumSequencia", seqLog },
                    { "Tabela", tabela },
                    { "Empresa", ConfigurationApplication.EmpresaAtual.IdEmpresa },
                    { "TipoLog", tipoLog },
                    { "CodUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario },
                    { "Programa", Convert.ToString(IdFormulario) },
                    { "Campos", campos },
                    { "SequenciaAux", seqInserida }
                });

            return seqInserida;
        }

        protected string GetIp()
        {
            return HttpContext.Current != null ? HttpContext.Current.Request.UserHostAddress : string.Empty;
        }

        protected string GetPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Chaves primárias da tabela de log presentes nos parâmetros, com seus valores.
        /// </summary>
        private Dictionary<string, string> GetChaves()
        {
            return UtilsLogFormulario.BuscaPksTabela(SqlCommand, TabelaLog)
                .Where(x => ParametrosGravacao.ContainsKey(x))
                .ToDictionary(x => x, x => Convert.ToString(ParametrosGravacao[x]));
        }

        private static string Tabela(string baseLog, string tabela)
        {
            return string.IsNullOrEmpty(baseLog) ? tabela : baseLog + ".dbo." + tabela;
        }

        private static void Executar(SqlCommand sqlCommand, string sql, Dictionary<string, object> parametros)
        {
            sqlCommand.CommandText = sql;
            sqlCommand.Parameters.Clear();
            foreach (var parametro in parametros)
                sqlCommand.Parameters.AddWithValue(parametro.Key, parametro.Value);

            if (sqlCommand.Connection.State == ConnectionState.Closed)
                sqlCommand.Connection.Open();

            sqlCommand.ExecuteNonQuery();
        }
    }
}
