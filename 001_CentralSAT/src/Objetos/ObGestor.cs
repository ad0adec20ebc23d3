/*
 * Opens a working session against one of two back ends chosen by Parametros.TipoSistema: a direct
 * database connection through FactoryDAO (value 1) or a web API through FactoryAPI (value 2).
 * inicializar creates the log and the back end, decodes the general configuration JSON into the
 * global Parametros.ConfiguracaoSAT and loads the issuer record from the system data. The
 * parameterless overload also creates the SAT tables and their default rows, once per process. The
 * query methods send SQL text to whichever back end IsWebApi selects. DefineConfiguracaoEmitente
 * reads obEmitenteSistema, so VerificaEmitenteSistema must have loaded it first; finalizar closes
 * the connection and the log.
 */
namespace CentralSAT.Objetos
{
    #region using

    using CentralSAT.DataBase.Ixvinia2003;
    using CentralSAT.DataBase.IxviniaWeb;
    using CentralSAT.Interface;
    using CentralSAT.SAT.Comunicadores;
    using CentralSAT.Suporte;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    #endregion using

    /// <summary>
    /// Holds the back-end handles, configuration strings and issuer objects for one session; its
    /// alert and dialog helpers talk to the user through WDAlert and message boxes.
    /// </summary>
    public class ObGestor
    {
        #region properties

        /// <summary>
        /// Replaced by a new LogFile on each inicializar call; finalizar closes it, so it must
        /// exist before finalizar runs.
        /// </summary>
        public LogFile log;
        /// <summary>
        /// Set only in database mode (TipoSistema 1) and stays null in API mode.
        /// </summary>
        public FactoryDAO gerDB;
        /// <summary>
        /// Set only in API mode (TipoSistema 2); every API call in this class goes through its
        /// executaConsulta with the operation name "ExecuteQuery".
        /// </summary>
        public FactoryAPI gerAPI;

        public ObRequisicao obRequisicao;
        public FactoryComSAT fcomSAT;
        /// <summary>
        /// Static, so it is shared by every instance; the first parameterless inicializar that
        /// reaches the table check sets it to false for the rest of the process.
        /// </summary>
        public static bool ExecutaVerificacaoconf = true;

        /// <summary>
        /// Raw JSON text of the general configuration, kept alongside its decoded form in
        /// Parametros.ConfiguracaoSAT.
        /// </summary>
        public string strConfiguracaoGeral;
        /// <summary>
        /// Raw JSON text of the stored issuer configuration, filled by DefineConfiguracaoEmitente.
        /// </summary>
        public string strConfiguracaoEmitente;

        /// <summary>
        /// Issuer data decoded from the stored configuration; outside development mode
        /// DefineConfiguracaoEmitente overwrites it with obEmitenteSistema's values.
        /// </summary>
        public ObEmitenteSistema ConfiguracaoEmitente;
        /// <summary>
        /// Issuer record read from the system data; it is the reference that ConfiguracaoEmitente
        /// is compared against.
        /// </summary>
        public ObEmitenteSistema obEmitenteSistema;
        /// <summary>
        /// True once the WDAlert window has been started; inicializar resets it so the next alert
        /// starts the window again.
        /// </summary>
        private bool frmLigado = false;
        #endregion properties

        #region outros

        /// <summary>
        /// Decides which back end the query methods use; it keeps its earlier value if TipoSistema
        /// is neither 1 nor 2.
        /// </summary>
        public bool IsWebApi = false;

        /// <summary>
        /// Appends path to Parametros.EnderecoLog to name the log file. Returns true only when a
        /// back end opened without failure; it never runs the table check that the parameterless
        /// overload runs.
        /// </summary>
        public bool inicializar(String path)
        {
            // Starts as a failure, so a TipoSistema other than 1 or 2, or a set FalhaConexaoWebApi
            // flag, makes the method return false without loading configuration.
            bool err = true;
            log = new LogFile(Parametros.EnderecoLog + path);
            if (!Parametros.FalhaConexaoWebApi)
            {
                if (Parametros.TipoSistema == 1)
                {
                    IsWebApi = false;
                    gerDB = FactoryDAO.getInstancia(Parametros.TipoBanco, log);
                    err = gerDB.falhou;
                }
                else if (Parametros.TipoSistema == 2)
                {
                    IsWebApi = true;
                    gerAPI = new FactoryAPI(log);
                    err = gerAPI.falhou;
                }
            }

            if (!err)
            {
                // The decoded result goes into the global Parametros.ConfiguracaoSAT, which
                // SetMensagemAlert later reads for AlertaExecucao.
                strConfiguracaoGeral = ConfiguracaoFactory.getInstancia(this).getConfiguracaoGeral(Parametros.IdEmpresa, this);
                Parametros.ConfiguracaoSAT = Funcoes.DecodeJSON(strConfiguracaoGeral);
                VerificaEmitenteSistema();
                frmLigado = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs to Parametros.EnderecoLog as given. Same flow as the overload above, except that
        /// the tables and default rows are checked before the configuration is read, so a freshly
        /// created SAT row can be read right away.
        /// </summary>
        public bool inicializar()
        {
            bool err = true;
            log = new LogFile(Parametros.EnderecoLog);
            if (!Parametros.FalhaConexaoWebApi)
            {
                if (Parametros.TipoSistema == 1)
                {
                    IsWebApi = false;
                    gerDB = FactoryDAO.getInstancia(Parametros.TipoBanco, log);
                    err = gerDB.falhou;
                }
                else if (Parametros.TipoSistema == 2)
                {
                    IsWebApi = true;
                    gerAPI = new FactoryAPI(log);
                    err = gerAPI.falhou;
                }

                // The flag is cleared before the check, so the tables are checked at most once per
                // process, even if the check fails.
                if (ExecutaVerificacaoconf && !Parametros.FalhaConexaoWebApi)
                {
                    ExecutaVerificacaoconf = false;
                    verificaTabelasconf();
                }
            }

            if (!err && !Parametros.FalhaConexaoWebApi)
            {
                strConfiguracaoGeral = ConfiguracaoFactory.getInstancia(this).getConfiguracaoGeral(Parametros.IdEmpresa, this);
                Parametros.ConfiguracaoSAT = Funcoes.DecodeJSON(strConfiguracaoGeral);
                VerificaEmitenteSistema();
                frmLigado = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the issuer at most once per instance: a non-null obEmitenteSistema returns at
        /// once, and nothing happens while FalhaConexaoWebApi is set.
        /// </summary>
        public void VerificaEmitenteSistema()
        {
            if (!Parametros.FalhaConexaoWebApi)
            {
                if (obEmitenteSistema != null)
                    return;

                obEmitenteSistema = ConfiguracaoFactory.getInstancia(this).getConfiguracaoEmitenteSistema(Parametros.IdEmpresa, this);
                if (obEmitenteSistema == null)
                {
                    // One warning per call; the issuer stays null until the configuration names
                    // a stored company.
                    DisparaWarning("Não foram encontrados os dados da Empresa " + Parametros.IdEmpresa + "\r\n\r\nVerifique o Id da Empresa no arquivo de configuração");
                }
            }
        }

        /// <summary>
        /// Works in two stages, each logging and rethrowing its own failure. Stage one decodes the
        /// stored issuer JSON into ConfiguracaoEmitente. Stage two, outside development mode, makes
        /// the stored data match obEmitenteSistema and saves it.
        /// </summary>
        public void DefineConfiguracaoEmitente()
        {
            strConfiguracaoEmitente = ConfiguracaoFactory.getInstancia(this).getConfiguracaoEmitente(Parametros.IdEmpresa, this);

            try
            {
                dynamic objeto = Funcoes.DecodeJSON(strConfiguracaoEmitente);
                // An existing ConfiguracaoEmitente object is reused and overwritten field by
                // field. If the decoded JSON is null, the object keeps its earlier values, or
                // starts empty.
                if (ConfiguracaoEmitente == null)
                {
                    ConfiguracaoEmitente = new ObEmitenteSistema();
                }
                if (objeto != null)
                {
                    ConfiguracaoEmitente.CNPJ_CLI = objeto.CNPJ_CLI;
                    ConfiguracaoEmitente.Cidade = objeto.Cidade;
                    ConfiguracaoEmitente.Endereco = objeto.Endereco;
                    ConfiguracaoEmitente.IE = objeto.IE;
                    ConfiguracaoEmitente.IM = objeto.IM;
                    ConfiguracaoEmitente.NomeFantasia = objeto.NomeFantasia;
                    ConfiguracaoEmitente.RazaoSocial = objeto.RazaoSocial;
                    ConfiguracaoEmitente.Telefone = objeto.Telefone;
                    ConfiguracaoEmitente.Logo = objeto.Logo;
                }
            }
            catch (Exception ex)
            {
                this.log.write("FALHA ESTR EMITENTE: ", ex);
                throw ex;
            }

            try
            {
                // For example, if the stored CNPJ_CLI differs from the system record's, all eight
                // compared fields are copied and the JSON is written back; if all eight match,
                // nothing is written. Logo is neither compared nor copied, so the stored logo
                // survives.
                if (Parametros.IsDesenvolvimento == false)
                {
                    if ((ConfiguracaoEmitente.CNPJ_CLI != obEmitenteSistema.CNPJ_CLI) || (ConfiguracaoEmitente.Cidade != obEmitenteSistema.Cidade) || (ConfiguracaoEmitente.Endereco != obEmitenteSistema.Endereco) || (ConfiguracaoEmitente.IE != obEmitenteSistema.IE) || (ConfiguracaoEmitente.IM != obEmitenteSistema.IM) || (ConfiguracaoEmitente.NomeFantasia != obEmitenteSistema.NomeFantasia) || (ConfiguracaoEmitente.RazaoSocial != obEmitenteSistema.RazaoSocial) || (ConfiguracaoEmitente.Telefone != obEmitenteSistema.Telefone))
                    {
                        ConfiguracaoEmitente.CNPJ_CLI = obEmitenteSistema.CNPJ_CLI;
                        ConfiguracaoEmitente.Cidade = obEmitenteSistema.Cidade;
                        ConfiguracaoEmitente.Endereco = obEmitenteSistema.Endereco;
                        ConfiguracaoEmitente.IE = obEmitenteSistema.IE;
                        ConfiguracaoEmitente.IM = obEmitenteSistema.IM;
                        ConfiguracaoEmitente.NomeFantasia = obEmitenteSistema.NomeFantasia;
                        ConfiguracaoEmitente.RazaoSocial = obEmitenteSistema.RazaoSocial;
                        ConfiguracaoEmitente.Telefone = obEmitenteSistema.Telefone;
                        // Re-encodes the whole object, including the kept Logo, before it replaces
                        // the stored issuer configuration.
                        String JSON = Funcoes.EncodeJSON(ConfiguracaoEmitente);
                        ConfiguracaoFactory.atualizaConfiguracaoEmitente(JSON, this);
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.write("FALHA ESTR EMITENTE ETAPA 2: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clears the configuration string and the stored issuer but not obEmitenteSistema, so a
        /// later inicializar on the same instance reuses the loaded issuer without reading it
        /// again.
        /// </summary>
        public void finalizar()
        {
            // gerDB exists only in database mode, and not when inicializar found the connection-failure
            // flag set, so only a database connection that was opened is closed.
            if (gerDB != null)
            {
                this.gerDB.fecharConexao();
            }
            this.log.fechar();
            strConfiguracaoGeral = null;
            ConfiguracaoEmitente = null;
        }

        /// <summary>
        /// Starts the WDAlert window only on the first alert after inicializar; later alerts only
        /// update its fields.
        /// </summary>
        private void iniciarFormAlertExec()
        {
            if (frmLigado == false)
            {
                frmLigado = true;
                WDAlert.iniciar();
            }
        }

        /// <summary>
        /// The window is updated only when AlertaExecucao is true in the configuration that
        /// inicializar decoded, but ObLogExecucao gets every message. Each shown message pauses the
        /// calling thread for 60 ms.
        /// </summary>
        public void SetMensagemAlert(String msg, int etapa)
        {
            if (Parametros.ConfiguracaoSAT.AlertaExecucao == true)
            {
                iniciarFormAlertExec();
                // Step -1 is what SetTituloAlert passes for titles.
                WDAlert.etapa = etapa;
                WDAlert.mensagem = msg + "\r\n";
                Thread.Sleep(60);
            }
            ObLogExecucao.AddMessage(msg);
        }

        public void SetTituloAlert(String msg)
        {
            // Marks the text as a title with [tit] on both sides and sends it through the normal
            // message path with step -1.
            SetMensagemAlert("[tit]" + msg + "[tit]", -1);
        }

        public void DisparaWarning(string msg)
        {
            // Modal, so the calling thread waits until the user closes the box.
            MessageBox.Show(msg, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Returns true only when the user answers Yes.
        /// </summary>
        public bool DisparaQuestion(String msg)
        {
            DialogResult _resultado;
            _resultado = MessageBox.Show(msg, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (_resultado == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as ExecuteQuery but with no parameters.
        /// </summary>
        public DataTable ExecuteQuery1(String query)
        {
            // With the failure flag set, the result is an empty table, not null.
            if (Parametros.FalhaConexaoWebApi)
            {
                return new DataTable();
            }

            if (IsWebApi)
            {
                QuerySelectSatBO Dados = new QuerySelectSatBO();
                Dados.Token = Parametros.TokenAcessoSAT;
                Dados.IdEmpresa = Parametros.IdEmpresa;
                Dados.Query = query;
                Dados = gerAPI.executaConsulta<QuerySelectSatBO>("ExecuteQuery", Dados);
                // An unsuccessful API reply falls through to the null return, so callers see null
                // for an API failure and an empty table when the failure flag is set.
                if (Dados.Retorno.Sucesso == true)
                {
                    return Dados.dt;
                }
            }
            else
            {
                // In database mode the result comes straight from gerDB, and the null return below
                // is never reached.
                return this.gerDB.executeQuery1(query);
            }
            return null;
        }

        /// <summary>
        /// Same routing as ExecuteQuery1, with the parameter dictionary sent as Param in API mode;
        /// verificaTabelasconf also uses it, with null parameters, to run its DDL batches.
        /// </summary>
        public DataTable ExecuteQuery(String query, Dictionary<String, Object> parametros)
        {
            // With a failed web API connection no query is sent to either back end; callers get a
            // table without rows.
            if (Parametros.FalhaConexaoWebApi)
            {
                return new DataTable();
            }

            if (IsWebApi)
            {
                QuerySelectSatBO Dados = new QuerySelectSatBO();
                Dados.Token = Parametros.TokenAcessoSAT;
                Dados.IdEmpresa = Parametros.IdEmpresa;
                Dados.Query = query;
                Dados.Param = parametros;
                Dados = gerAPI.executaConsulta<QuerySelectSatBO>("ExecuteQuery", Dados);
                if (Dados.Retorno.Sucesso == true)
                {
                    return Dados.dt;
                }
            }
            else
            {
                return this.gerDB.executeQuery(query, parametros);
            }
            return null;
        }

        /// <summary>
        /// Runs an insert and returns the new identity value, or -1 when the API reports failure.
        /// Unlike the two query methods, it does not check FalhaConexaoWebApi first.
        /// </summary>
        public Int32 InsertReturnId(String query, Dictionary<String, Object> parametros)
        {
            if (IsWebApi)
            {
                QuerySelectSatBO Dados = new QuerySelectSatBO();
                Dados.Token = Parametros.TokenAcessoSAT;
                Dados.IdEmpresa = Parametros.IdEmpresa;
                // Appends a SQL Server SCOPE_IDENTITY select, so the same batch returns the
                // identity made by this insert; for example, a new row with id 42 comes back as
                // Rows[0][0] = 42.
                Dados.Query = query + "; SELECT CAST(SCOPE_IDENTITY() as int)";
                Dados.Param = parametros;
                Dados = gerAPI.executaConsulta<QuerySelectSatBO>("ExecuteQuery", Dados);
                if (Dados.Retorno.Sucesso == true)
                {
                    return Convert.ToInt32(Dados.dt.Rows[0][0]);
                }
            }
            else
            {
                return this.gerDB.InsertReturnId(query, parametros);
            }
            return -1;
        }

        /// <summary>
        /// Runs five SQL Server batches in order: three conditional CREATE TABLEs, then the default
        /// SAT and EMITENTE configuration rows for Parametros.IdEmpresa. Any exception skips the
        /// remaining batches, logs, warns the user and returns false.
        /// </summary>
        protected bool verificaTabelasconf()
        {
            try
            {
                // Returns at once for Firebird, because every batch below uses SQL Server syntax.
                if (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.FIREBIRD)
                {
                    return true;
                }

                String Comandos;
                StringBuilder build_sql = new StringBuilder();
                // A table counts as present when INFORMATION_SCHEMA.columns has any column row
                // with this table name.
                build_sql.AppendLine(" if not exists (select * from INFORMATION_SCHEMA.columns ");
                build_sql.AppendLine("     where table_name = 'SatConfiguracoes') ");
                build_sql.AppendLine("     CREATE TABLE [dbo].[SatConfiguracoes]( ");
                build_sql.AppendLine(" \t[IdConfiguracao] [int] IDENTITY(1,1) NOT NULL, ");
                build_sql.AppendLine("     [IdEmpresa] [int] NOT NULL, ");
                build_sql.AppendLine("     [Nome] [varchar](200) NULL, ");
                build_sql.AppendLine(" \t[Configuracao] ");
                build_sql.AppendLine("         [varchar](max) NULL ");
                build_sql.AppendLine(" ) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY]");
                Comandos = build_sql.ToString();
                ExecuteQuery(Comandos, null);

                build_sql.Clear();
                build_sql.AppendLine(" if not exists(select * from INFORMATION_SCHEMA.columns ");
                build_sql.AppendLine("     where table_name = 'SatImpressao') ");
                build_sql.AppendLine("     CREATE TABLE [dbo].[SatImpressao]( ");
                build_sql.AppendLine(" \t[CodUsuario] [numeric](5, 0) NOT NULL, ");
                build_sql.AppendLine("     [Empresa] [numeric](2, 0) NOT NULL, ");
                build_sql.AppendLine("     [Impressora] [varchar](100) NOT NULL, ");
                build_sql.AppendLine(" CONSTRAINT[PK_SatImpressao] PRIMARY KEY CLUSTERED ");
                build_sql.AppendLine(" ( ");
                build_sql.AppendLine(" [CodUsuario] ASC, ");
                build_sql.AppendLine(" [Empresa] ASC ");
                build_sql.AppendLine(" )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ");
                build_sql.AppendLine(" ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY] ");
                build_sql.AppendLine(" ) ON[PRIMARY] ");
                Comandos = build_sql.ToString();
                ExecuteQuery(Comandos, null);

                build_sql.Clear();
                build_sql.AppendLine("  if not exists(select * from INFORMATION_SCHEMA.columns ");
                build_sql.AppendLine("     where table_name = 'SatTransacoes') ");
                build_sql.AppendLine("     CREATE TABLE [dbo].[SatTransacoes]( ");
                build_sql.AppendLine(" \t[Identificador] [int] IDENTITY(1,1) NOT NULL, ");
                build_sql.AppendLine("     [XmlRequisicao] [varchar](max) NULL, ");
                build_sql.AppendLine(" \t[XmlResposta] [varchar](max) NULL, ");
                build_sql.AppendLine(" \t[Operacao] [int] NOT NULL, ");
                build_sql.AppendLine("     [Status] [int] NOT NULL, ");
                build_sql.AppendLine("     [NumeroSessao] [int] NULL, ");
                build_sql.AppendLine(" \t[NumeroCupom] [int] NULL, ");
                build_sql.AppendLine(" \t[CodControle] [int] NULL, ");
                build_sql.AppendLine(" \t[IdEmpresa] [int] NULL, ");
                build_sql.AppendLine(" \t[CodigoRetorno] [varchar](10) NULL, ");
                build_sql.AppendLine(" \t[MensagemRetorno] [varchar](500) NULL, ");
                build_sql.AppendLine(" \t[CodigoRetornoSEFAZ] [varchar](10) NULL, ");
                build_sql.AppendLine(" \t[MensagemRetornoSEFAZ] [varchar](500) NULL, ");
                build_sql.AppendLine(" \t[CodigoProximaEtapa] [varchar](10) NULL, ");
                build_sql.AppendLine(" \t[MensagemProximaEtapa] [varchar](500) NULL, ");
                build_sql.AppendLine(" \t[DataHoraCadastro] [datetime] NULL, ");
                build_sql.AppendLine(" \t[DataHoraResposta] [datetime] NULL, ");
                build_sql.AppendLine("  CONSTRAINT[PK_Transacoes] PRIMARY KEY CLUSTERED ");
                build_sql.AppendLine(" ( ");
                build_sql.AppendLine("    [Identificador] ASC ");
                build_sql.AppendLine(" )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, ");
                build_sql.AppendLine(" IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY] ");
                build_sql.AppendLine(" ) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY] ");
                Comandos = build_sql.ToString();
                ExecuteQuery(Comandos, null);

                build_sql.Clear();
                // The default row goes in only when no 'SAT' row exists for this company, so
                // existing configuration is never overwritten; the company id is concatenated into
                // the SQL text.
                build_sql.AppendLine(" if not exists (SELECT [IdConfiguracao] ");
                build_sql.AppendLine("       ,[IdEmpresa] ");
                build_sql.AppendLine("       ,[Nome] ");
                build_sql.AppendLine("       ,[Configuracao] ");
                build_sql.AppendLine("   FROM [SatConfiguracoes] WHERE Nome = 'SAT' AND IdEmpresa = " + Parametros.IdEmpresa + ") ");
                build_sql.AppendLine("     INSERT INTO SatConfiguracoes(IdEmpresa, Nome, Configuracao) ");
                // This JSON becomes the general configuration that inicializar decodes; its
                // AlertaExecucao true means SetMensagemAlert shows the alert window until the
                // setting is changed.
                build_sql.Append("     VALUES(" + Parametros.IdEmpresa + ", 'SAT', '{\"NumeroAtivacao\":\"12345678\",\"TempoEspera\":\"1000\"");
                build_sql.Append(",\"SistemaComunicador\":2,\"BancoIntegracao\":\"IXVINIA2003\",\"VerificaImpressao\":true,");
                build_sql.Append("\"AlertaExecucao\":true,\"CNPJ_SH\":\"12345678000195\",");
                build_sql.Append("\"NomeAplicativo\":\"SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT\",\"UF\":35}') ");
                Comandos = build_sql.ToString();
                ExecuteQuery(Comandos, null);

                build_sql.Clear();
                build_sql.AppendLine(" if not exists(SELECT [IdConfiguracao] ");
                build_sql.AppendLine("       ,[IdEmpresa] ");
                build_sql.AppendLine("       ,[Nome] ");
                build_sql.AppendLine("       ,[Configuracao] ");
                build_sql.AppendLine("   FROM [SatConfiguracoes] WHERE Nome = 'EMITENTE' AND IdEmpresa = " + Parametros.IdEmpresa + ") ");
                build_sql.AppendLine("     INSERT INTO SatConfiguracoes(IdEmpresa, Nome, Configuracao) ");
                // These fields are the ones DefineConfiguracaoEmitente decodes; outside
                // development mode its second stage replaces all but Logo with the system issuer's
                // values.
                build_sql.Append("  VALUES(" + Parametros.IdEmpresa + ", 'EMITENTE', '{\"CNPJ_CLI\":\"11111111111111\",\"IE\":\"000052619494\",");
                build_sql.Append("\"IM\":\"\",\"RazaoSocial\":\"Empresa Teste\",\"NomeFantasia\":\"Empresa Teste Fantasia\",");
                build_sql.Append("\"Endereco\":\"Rua de Testes\",\"Cidade\":\"Ribeirão Preto\",\"Telefone\":\"(16) 333333-33333\",");
                build_sql.Append("\"Logo\":\"\"}') ");
                Comandos = build_sql.ToString();
                ExecuteQuery(Comandos, null);
            }
            catch (Exception e)
            {
                // Only thrown exceptions reach here; an unsuccessful API reply inside ExecuteQuery
                // returns null without raising anything.
                this.log.write("[verificaTabelasconf] FALHA-EXCECAO: ", e);
                DisparaWarning("[verificaTabelasconf] FALHA - Mensagem: " + e.Message);
                return false;
            }
            return true;
        }

        #endregion outros
    }
}
