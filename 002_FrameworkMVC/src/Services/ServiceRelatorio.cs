/*
 * Builds report output from a stored report definition. Each public method fetches the report
 * through a new RepoFactory and calls SetComandoConfiguracaoGeral. It then fills the report's
 * parameters from the logged-in company and user and from caller input, and only then runs
 * ProcessadorRelatorioSql, because the SQL text is built from those parameter values. From there
 * the paths split. GerarPdf and GerarArquivo run the SQL into a DataSet and export through
 * DevExpress. GerarMatricial passes the SQL and encoded relation strings to a native print library
 * and reads back plain text. EditarLayout and EditarLayoutRB package the SQL and relations for a
 * layout editor, either in session or as an XML download. The only state shared between calls is
 * the three constructor fields; the methods also read ConfigurationApplication and some write to
 * the HttpContext session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Utils.Criptografia;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Code;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Relatorios.Models;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Services
{
    /// <summary>
    /// Holds only the report id, layout id and dynamic flag, so one instance can serve several
    /// calls; every method reloads the report definition from the repository rather than caching
    /// it.
    /// </summary>
    public class ServiceRelatorio
    {
        /// <summary>
        /// Report id used to fetch the definition in every method except EditarLayout, which takes
        /// the id from its DTO instead.
        /// </summary>
        private readonly string _idRelatorio;
        /// <summary>
        /// Layout id matched against each report layout's Id; it also names the DevExpress report
        /// and the downloaded file.
        /// </summary>
        private readonly string _idLayout;
        /// <summary>
        /// Passed to NewRepoRelatorio to choose the repository; the methods do not branch on it
        /// themselves, but on the runtime type of the report that comes back.
        /// </summary>
        private readonly bool _dinamico;

        /// <summary>
        /// Native entry point used by GerarMatricial. The string arrays are paired with explicit
        /// counts, so the counts must match the array lengths. The BStr out value is opened
        /// afterwards as a file path.
        /// </summary>
        [DllImport("dllReportBuilder.dll", CharSet = CharSet.Unicode)]
        static extern int Imprimir(string server, string database, string usuario, string senha, string idRelatorio,
            string idLayout, string pastaTempRelatorio, string[] aSqls, string[] aUserName, int qtdSqls,
            string[] aLigacoes, int qtdLigacoes, int qtdLinhas, int qtdColunas,
            [MarshalAs(UnmanagedType.BStr)] out string msg);

        /// <summary>
        /// Native encoder applied to each connection field (server, database, user, password) with
        /// the key from RepoCriptografia before the values leave this class. Its result is
        /// marshalled back as a BStr.
        /// </summary>
        [DllImport("IxviNiaSenhas.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern String CodificaString(string Str, String Chave);

        /// <summary>
        /// Returns a brand-new RepoFactory, constructed with false, on every access; nothing is
        /// shared between calls.
        /// </summary>
        private RepoFactory GetRepoFactory { get { return new RepoFactory(false); } }

        /// <summary>
        /// Only stores the values. No lookup happens until one of the generation methods runs, so
        /// an unknown report or layout id surfaces there.
        /// </summary>
        public ServiceRelatorio(string idRelatorio, string idLayout, bool dinamico)
        {
            _idRelatorio = idRelatorio;
            _idLayout = idLayout;
            _dinamico = dinamico;
        }

        /// <summary>
        /// Produces a PDF stream for the configured layout. The steps are: reject non-chart
        /// layouts, fill parameters, run every command into one DataSet, link the tables, build the
        /// XtraReport, then export. The caller receives a MemoryStream positioned at 0.
        /// </summary>
        public Stream GerarPdf(string[] parametros)
        {
            var relatorioBase = GetRepoFactory.NewRepoRelatorio(_dinamico).GetRelatorio(_idRelatorio);
            // Exact type comparison: any runtime type other than Relatorio itself is handled by
            // the RelatorioDinamico branch.
            if (relatorioBase.GetType() == typeof(Relatorio))
            {
                var relatorioLayouts = (relatorioBase as Relatorio).LayoutsRelatorio;
                // The report is refused only when a layout with this id exists and is not Grafico.
                // If no layout has the id, nothing is thrown here and generation continues.
                if (
                        relatorioLayouts.Where(layout => layout.Id == _idLayout)
                            .Any(layout => layout.TipoRelatorio != LayoutRelatorioBase.ETipoRelatorio.Grafico))
                    throw new IxviniaWebException("O relatório que está tentando ser impresso não á compatível com a geração de arquivo Pdf.");
            }
            else
            {
                var relatorioLayouts = (relatorioBase as RelatorioDinamico).LayoutsRelatorio;
                if (
                        relatorioLayouts.Where(layout => layout.Id == _idLayout)
                            .Any(layout => layout.TipoRelatorio != LayoutRelatorioBase.ETipoRelatorio.Grafico))
                    throw new IxviniaWebException("O relatório que está tentando ser impresso não á compatível com a geração de arquivo Pdf.");
            }

            // Must run before the parameter loop, which reads ListaParametrosRelatorio on the
            // object this call has prepared.
            relatorioBase.SetComandoConfiguracaoGeral();
            // With constraints off, loading the command results and adding the relations below
            // does not trigger key or foreign-key checks.
            var ds = new DataSet { EnforceConstraints = false };
            foreach (
                var parametroRelatorioAtual in
                    relatorioBase.ListaParametrosRelatorio)
            {
                // System parameters ignore caller input except SelecaoEmpresas. All other
                // parameters are matched by id against the "id=value" strings in parametros.
                if (parametroRelatorioAtual.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    switch (parametroRelatorioAtual.ParametroSistema)
                    {
                        // Always overwritten with the session company, even if parametros carries
                        // a value for the same id.
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            parametroRelatorioAtual.Valor =
                                ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            parametroRelatorioAtual.Valor =
                                ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;

                        // Expects entries such as "EMPRESAS=1,2,3", giving Valor "1,2,3". The
                        // parameter is forced to a single String value so the whole list is passed
                        // as one text. Split keeps only the text before a second '='; for example,
                        // "P=a=b" yields "a". A matching entry without '=' makes index 1 throw.
                        // With duplicate ids, the last one wins.
                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            foreach (string parametroRelatorio in parametros)
                            {
                                string line = parametroRelatorio;
                                string[] itensParametro = line.Split('=');
                                if (parametroRelatorioAtual.IdParametro == itensParametro[0])
                                {
                                    parametroRelatorioAtual.Valor = itensParametro[1];
                                    parametroRelatorioAtual.FlagValorUnico = true;
                                    parametroRelatorioAtual.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Ordinary parameters only take Valor from the input, and later duplicates
                    // overwrite earlier ones. Parameters with no matching entry keep whatever
                    // value the repository loaded.
                    foreach (string parametroRelatorio in parametros)
                    {
                        string line = parametroRelatorio;
                        string[] itensParametro = line.Split('=');
                        if (parametroRelatorioAtual.IdParametro == itensParametro[0])
                        {
                            parametroRelatorioAtual.Valor = itensParametro[1];
                        }
                    }

                }
            }
            // Each command is turned into SQL from the already-filled parameters and rules, then
            // executed into the shared DataSet under its command Id. The relation loop looks
            // tables up by those same Ids. A new executor is created per command on the current
            // connection string.
            foreach (var comandoRelatorio in relatorioBase.ListaComandosRelatorio)
            {
                var processador =
                    new ProcessadorRelatorioSql(
                        relatorioBase.ListaRegrasRelatorio,
                        relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
                string sql = processador.Analisar();
                var ecs = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                ecs.ExecutarDataSet(sql, comandoRelatorio.Id, null, ds);
            }
            // Each link becomes one DataRelation named "Pai#Filho", for example "PEDIDO#ITENS",
            // built from paired parent and child columns in declared order. ComandoPai and
            // ComandoFilho must name commands loaded above, and each field must be an existing
            // column, or building the relation fails. Passing false skips creating constraints,
            // and two links with the same parent and child pair would give duplicate relation
            // names.
            foreach (var relacaoAtual in relatorioBase.ListaLigacoesRelatorio)
            {
                var pais = new List<DataColumn>();
                var filhos = new List<DataColumn>();
                foreach (var itemLigacaoRelatorio in relacaoAtual.ItemsLigacao)
                {
                    pais.Add(ds.Tables[relacaoAtual.ComandoPai].Columns[itemLigacaoRelatorio.CampoPai]);
                    filhos.Add(ds.Tables[relacaoAtual.ComandoFilho].Columns[itemLigacaoRelatorio.CampoFilho]);
                }
                var ligacaoRelatorios = new DataRelation(string.Format("{0}#{1}", relacaoAtual.ComandoPai, relacaoAtual.ComandoFilho), pais.ToArray(), filhos.ToArray(), false);
                ds.Relations.Add(ligacaoRelatorios);
            }

            // Finds the matching layout. If several share the id, the last one wins. flag marks
            // that a compiled layout exists and chooses the storage path below.
            var flag = false;
            var layoutXml = "";
            if (relatorioBase.GetType() == typeof(Relatorio))
            {
                foreach (var singleDataSet in (relatorioBase as Relatorio).LayoutsRelatorio)
                {
                    if (singleDataSet.Id == _idLayout)
                    {
                        // The compiled XML is stored in session under "XmlCompilado" before the
                        // report is built, even when it is empty.
                        System.Web.HttpContext.Current.Session["XmlCompilado"] = singleDataSet.XmlCompilado;
                        layoutXml = singleDataSet.Xml;
                        if (!string.IsNullOrEmpty(singleDataSet.XmlCompilado))
                            flag = true;
                    }
                }
            }
            else
            {
                foreach (var singleDataSet in (relatorioBase as RelatorioDinamico).LayoutsRelatorio)
                {
                    if (singleDataSet.Id == _idLayout)
                    {
                        System.Web.HttpContext.Current.Session["XmlCompilado"] = singleDataSet.XmlCompilado;
                        layoutXml = singleDataSet.Xml;
                        if (!string.IsNullOrEmpty(singleDataSet.XmlCompilado))
                            flag = true;
                    }
                }
            }
            XtraReport report;
            // Compiled path: registers a fresh CustomReportStorage as the global DevExpress report
            // storage on every call, then asks it for the report by layout id with the filled
            // DataSet.
            if (flag)
            {
                var reportStorageGlobal = new CustomReportStorage();
                ReportStorageExtension.RegisterExtensionGlobal(reportStorageGlobal);
                report = reportStorageGlobal.GetReport(_idLayout, ds);
            }
            else
            {
                // XML path: an empty layout string leaves a blank XtraReport that still gets the
                // name, script reference and data.
                report = new XtraReport();
                if (!string.IsNullOrEmpty(layoutXml))
                {
                    // The layout text is re-encoded as UTF-8 bytes because LoadLayout reads from a
                    // stream.
                    var streamLayout = Encoding.UTF8.GetBytes(layoutXml);
                    var msLayout = new MemoryStream(streamLayout);
                    report.LoadLayout(msLayout);
                }
                report.Name = _idLayout;
                // Lets report scripts in the layout call code from the named assembly.
                report.ScriptReferencesString = "FrameworkMVC.FuncoesRelatorio.dll";
                report.DataSource = ds;
            }
            // The export writes to memory and the stream is rewound, so the caller can read or
            // copy it from the start. Disposal is left to the caller.
            var psReport = new MemoryStream();
            report.ExportToPdf(psReport);
            psReport.Seek(0, SeekOrigin.Begin);
            return psReport;
        }

        /// <summary>
        /// Same pipeline as GerarPdf without the chart-only check, followed by export to the
        /// requested format. The data loading, relation building and layout selection steps mirror
        /// GerarPdf line for line, so a change to one usually needs the same change in the other.
        /// </summary>
        public Stream GerarArquivo(string[] parametros, EnumTipoArquivoExportacao tipoArquivoExportacao)
        {
            var relatorioBase = GetRepoFactory.NewRepoRelatorio(_dinamico).GetRelatorio(_idRelatorio);
            relatorioBase.SetComandoConfiguracaoGeral();
            var ds = new DataSet { EnforceConstraints = false };
            foreach (
                var parametroRelatorioAtual in
                    relatorioBase.ListaParametrosRelatorio)
            {
                // Same parameter rules as GerarPdf: session company and user override input,
                // SelecaoEmpresas becomes a single String value, and other parameters take the
                // text after '=' from the matching "id=value" entry.
                if (parametroRelatorioAtual.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    switch (parametroRelatorioAtual.ParametroSistema)
                    {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            parametroRelatorioAtual.Valor =
                                ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            parametroRelatorioAtual.Valor =
                                ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            foreach (string parametroRelatorio in parametros)
                            {
                                string line = parametroRelatorio;
                                string[] itensParametro = line.Split('=');
                                if (parametroRelatorioAtual.IdParametro == itensParametro[0])
                                {
                                    parametroRelatorioAtual.Valor = itensParametro[1];
                                    parametroRelatorioAtual.FlagValorUnico = true;
                                    parametroRelatorioAtual.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    foreach (string parametroRelatorio in parametros)
                    {
                        string line = parametroRelatorio;
                        string[] itensParametro = line.Split('=');
                        if (parametroRelatorioAtual.IdParametro == itensParametro[0])
                        {
                            parametroRelatorioAtual.Valor = itensParametro[1];
                        }
                    }

                }
            }
            // Runs every processed command into the shared DataSet, one table per command Id.
            foreach (var comandoRelatorio in relatorioBase.ListaComandosRelatorio)
            {
                var processador =
                    new ProcessadorRelatorioSql(
                        relatorioBase.ListaRegrasRelatorio,
                        relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
                string sql = processador.Analisar();
                var ecs = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                ecs.ExecutarDataSet(sql, comandoRelatorio.Id, null, ds);
            }
            // Builds the "Pai#Filho" relations without constraints; every referenced table and
            // column must already exist in the DataSet.
            foreach (var relacaoAtual in relatorioBase.ListaLigacoesRelatorio)
            {
                var pais = new List<DataColumn>();
                var filhos = new List<DataColumn>();
                foreach (var itemLigacaoRelatorio in relacaoAtual.ItemsLigacao)
                {
                    pais.Add(ds.Tables[relacaoAtual.ComandoPai].Columns[itemLigacaoRelatorio.CampoPai]);
                    filhos.Add(ds.Tables[relacaoAtual.ComandoFilho].Columns[itemLigacaoRelatorio.CampoFilho]);
                }
                var ligacaoRelatorios = new DataRelation(string.Format("{0}#{1}", relacaoAtual.ComandoPai, relacaoAtual.ComandoFilho), pais.ToArray(), filhos.ToArray(), false);
                ds.Relations.Add(ligacaoRelatorios);
            }

            // Same layout selection as GerarPdf: the last layout with a matching id wins, its
            // compiled XML goes to session, and flag selects the storage path.
            var flag = false;
            var layout = "";
            if (relatorioBase.GetType() == typeof(Relatorio))
            {
                foreach (var singleDataSet in (relatorioBase as Relatorio).LayoutsRelatorio)
                {
                    if (singleDataSet.Id == _idLayout)
                    {
                        System.Web.HttpContext.Current.Session["XmlCompilado"] = singleDataSet.XmlCompilado;
                        layout = singleDataSet.Xml;
                        if (!string.IsNullOrEmpty(singleDataSet.XmlCompilado))
                            flag = true;
                    }
                }
            }
            else
            {
                foreach (var singleDataSet in (relatorioBase as RelatorioDinamico).LayoutsRelatorio)
                {
                    if (singleDataSet.Id == _idLayout)
                    {
                        System.Web.HttpContext.Current.Session["XmlCompilado"] = singleDataSet.XmlCompilado;
                        layout = singleDataSet.Xml;
                        if (!string.IsNullOrEmpty(singleDataSet.XmlCompilado))
                            flag = true;
                    }
                }
            }
            XtraReport report;
            // A compiled layout is served by the globally registered CustomReportStorage together
            // with the DataSet.
            if (flag)
            {
                var reportStorageGlobal = new CustomReportStorage();
                ReportStorageExtension.RegisterExtensionGlobal(reportStorageGlobal);
                report = reportStorageGlobal.GetReport(_idLayout, ds);
            }
            else
            {
                // Otherwise the report is built from the layout XML, if any, and named after the
                // layout id.
                report = new XtraReport();
                if (!string.IsNullOrEmpty(layout))
                {
                    var streamLayout = Encoding.UTF8.GetBytes(layout);
                    var msLayout = new MemoryStream(streamLayout);
                    report.LoadLayout(msLayout);
                }
                report.Name = _idLayout;
                report.ScriptReferencesString = "FrameworkMVC.FuncoesRelatorio.dll";
            }
            var psReport = new MemoryStream();
            // Each enum member maps to the matching DevExpress export method, each with default
            // options.
            switch (tipoArquivoExportacao)
            {
                case EnumTipoArquivoExportacao.csv:
                    report.ExportToCsv(psReport);
                    break;
                case EnumTipoArquivoExportacao.html:
                    report.ExportToHtml(psReport);
                    break;
                case EnumTipoArquivoExportacao.image:
                    report.ExportToImage(psReport);
                    break;
                case EnumTipoArquivoExportacao.mht:
                    report.ExportToMht(psReport);
                    break;
                case EnumTipoArquivoExportacao.pdf:
                    report.ExportToPdf(psReport);
                    break;
                case EnumTipoArquivoExportacao.rtf:
                    report.ExportToRtf(psReport);
                    break;
                case EnumTipoArquivoExportacao.text:
                    report.ExportToText(psReport);
                    break;
                case EnumTipoArquivoExportacao.xls:
                    report.ExportToXls(psReport);
                    break;
                case EnumTipoArquivoExportacao.xlsx:
                    report.ExportToXlsx(psReport);
                    break;
                // Values outside the listed members, such as an undefined cast integer, end here.
                default:
                    throw new ArgumentOutOfRangeException("tipoArquivoExportacao");
            }

            // Rewound so the caller reads the exported file from its start.
            psReport.Seek(0, SeekOrigin.Begin);
            return psReport;
        }

        /// <summary>
        /// Produces fixed-width text through the native library instead of DevExpress. SQL is built
        /// here but executed by Imprimir. The result is an anonymous object with two
        /// StringBuilders: arquivoTexto, which carries the printer setup and page-break commands,
        /// and arquivoTextoTela, which carries the same lines with page breaks only. Any failure is
        /// rethrown as IxviniaWebException with the temp folder appended.
        /// </summary>
        public object GerarMatricial(string[] parametros)
        {
            string pasta = String.Empty;
            try
            {
                // Assigned first inside the try, so the outer error message can report the folder
                // handed to the native call.
                pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp\\");
                var relatorioBase = GetRepoFactory.NewRepoRelatorio(_dinamico).GetRelatorio(_idRelatorio);
                relatorioBase.SetComandoConfiguracaoGeral();
                LayoutRelatorioBase layout;
                // FirstOrDefault yields null when no layout has the id. The later reads of layout
                // properties then throw, and the outer catch wraps that error.
                if (relatorioBase.GetType() == typeof(Relatorio))
                    layout =
                        ((Relatorio)relatorioBase).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
                else
                    layout =
                        ((RelatorioDinamico)relatorioBase).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
                var ds = new DataSet { EnforceConstraints = false };

                LayoutRelatorioBase rlLayout = null;
                foreach (ParametroRelatorio parametroRelatorio in relatorioBase.ListaParametrosRelatorio)
                {
                    if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                    {
                        switch (parametroRelatorio.ParametroSistema)
                        {
                            case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                                parametroRelatorio.Valor =
                                    ConfigurationApplication.EmpresaAtual.IdEmpresa;
                                break;

                            case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                                parametroRelatorio.Valor =
                                    ConfigurationApplication.UsuarioAtual.IdUsuario;
                                break;

                            case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                                foreach (string parametroExecucao in parametros)
                                {
                                    string line = parametroExecucao;
                                    string[] itensParametro = line.Split('=');
                                    if (parametroRelatorio.IdParametro == itensParametro[0])
                                    {
                                        parametroRelatorio.Valor = itensParametro[1];
                                        parametroRelatorio.FlagValorUnico = true;
                                        parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        foreach (string parametroExecucao in parametros)
                        {
                            string line = parametroExecucao;
                            string[] itensParametro = line.Split('=');
                            if (parametroRelatorio.IdParametro == itensParametro[0])
                            {
                                parametroRelatorio.Valor = itensParametro[1];
                            }
                        }

                    }
                }

                // comandos and cnomes grow in step, so index i in both arrays refers to the same
                // command when passed to Imprimir.
                var comandos = new List<string>();
                var cnomes = new List<string>();
                var cligacoes = new List<string>();

                foreach (var comandoRelatorio in relatorioBase.ListaComandosRelatorio)
                {
                    var processador =
                        new ProcessadorRelatorioSql(
                            relatorioBase.ListaRegrasRelatorio,
                            relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
                    string sql = processador.Analisar();

                    comandos.Add(sql);
                    cnomes.Add(comandoRelatorio.Id);
                }

                // Encodes each link as "Pai|Filho%campoPai*campoFilho&...". For example, two field
                // pairs give "PEDIDO|ITENS%ID*ID_PEDIDO&EMP*EMP", and a link with no fields gives
                // "PEDIDO|ITENS%".
                foreach (var ligacaoRelatorio in relatorioBase.ListaLigacoesRelatorio)
                {
                    string tmpCLigacao = (ligacaoRelatorio.ComandoPai + "|" + ligacaoRelatorio.ComandoFilho);
                    var itemsLigacaoItemLigacaos =
                        ligacaoRelatorio.ItemsLigacao.Select(
                            itemLigacaoRelatorio =>
                            new ItemLigacao()
                            {
                                CampoPai = itemLigacaoRelatorio.CampoPai,
                                CampoFilho = itemLigacaoRelatorio.CampoFilho
                            }).ToList();
                    var tmpCampos = string.Empty;
                    foreach (var item in itemsLigacaoItemLigacaos)
                    {
                        // The first pair is written without a leading '&'; every later pair is
                        // prefixed with it.
                        if (tmpCampos == string.Empty)
                            tmpCampos = item.CampoPai + "*" + item.CampoFilho;
                        else
                            tmpCampos = tmpCampos + "&" + item.CampoPai + "*" + item.CampoFilho;

                    }
                    tmpCLigacao = tmpCLigacao + "%" + tmpCampos;
                    cligacoes.Add(tmpCLigacao);
                }
                // The same key encodes every connection field passed to Imprimir below.
                var chave = new RepoCriptografia().ChavePublica();

                string saida;
                try
                {
                    // The int return value is discarded; only the out text is used. When the
                    // layout's QtdLinhas or QtdColunas is 0, 33 and 132 are passed instead.
                    Imprimir(CodificaString(ConfigurationApplication.ConexaoBancoAtual.Servidor, chave),
                        CodificaString(ConfigurationApplication.ConexaoBancoAtual.BancoDados, chave),
                        CodificaString(ConfigurationApplication.ConexaoBancoAtual.Usuario, chave),
                        CodificaString(ConfigurationApplication.ConexaoBancoAtual.Senha, chave), _idRelatorio, _idLayout, pasta,
                        comandos.ToArray(),
                        cnomes.ToArray(), comandos.Count, cligacoes.ToArray(), cligacoes.Count,
                        layout.QtdLinhas == 0 ? 33 : layout.QtdLinhas, layout.QtdColunas == 0 ? 132 : layout.QtdColunas, out saida);
                }
                catch (Exception ex)
                {
                    // Native or marshalling errors are rewrapped here, and the outer catch wraps
                    // them again with the folder path.
                    throw new IxviniaWebException("Erro ao imprimir Relatório. Erro: " + ex.Message);
                }

                // The out string is opened as a file path and read line by line.
                var sr = new StreamReader(saida);
                var sb = new StringBuilder();
                var txtSb = new StringBuilder();

                // Printer commands come from the layout's default printer model. A null or empty
                // command is simply not written.
                var printerService = new ServiceImpressora();
                var comandoPageBreak = printerService.GetComandoPageBreak(layout.ModeloImpressoraPadrao);
                var comandoCpp = printerService.GetComandoCpp(layout.ModeloImpressoraPadrao, layout.CppPadrao);
                var comandoLpp = printerService.GetComandoLpp(layout.ModeloImpressoraPadrao, layout.LppPadrao);
                var qtdLinhas = 0;

                // The character and line pitch setup is written once at the top of arquivoTexto
                // only; the screen copy stays free of it.
                if (!string.IsNullOrEmpty(comandoCpp))
                {
                    sb.Append(comandoCpp);
                }
                if (!string.IsNullOrEmpty(comandoLpp))
                {
                    sb.Append(comandoLpp);
                }
                string linha;
                while ((linha = sr.ReadLine()) != null)
                {
                    if (layout.QtdLinhas > 0 && qtdLinhas >= layout.QtdLinhas)
                    {
                        //PageBreak  por 'segurança'
                        txtSb.Append(comandoPageBreak);
                        sb.Append(comandoPageBreak);
                        qtdLinhas = 0;
                    }

                    sb.AppendLine(linha);
                    txtSb.AppendLine(linha);
                    qtdLinhas++;
                }
                // Closes the reader; the generated file stays in the folder.
                sr.Close();
                // The StringBuilders themselves are returned, not strings, so the caller converts
                // them.
                return new
                {
                    arquivoTexto = sb,
                    arquivoTextoTela = txtSb
                };
            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Erro ao Gerar arquivo de Relatório. Erro: " + ex.Message + " " + pasta);
            }
        }


        /// <summary>
        /// Prepares a ParametrosLayoutRelatorio for the layout editor and stores it in session
        /// instead of returning it. The report is fetched by relatorioDto.Id, while the layout is
        /// still chosen by _idLayout. SQL is generated but never executed here.
        /// </summary>
        public void EditarLayout(RelatorioDto relatorioDto)
        {
            //recupera Relatório pelo código passado

            var relatorioBase = GetRepoFactory.NewRepoRelatorio(_dinamico).GetRelatorio(relatorioDto.Id);
            relatorioBase.SetComandoConfiguracaoGeral();
            LayoutRelatorioBase layout;
            if (relatorioBase.GetType() == typeof(Relatorio))
                layout =
                    ((Relatorio)relatorioBase).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
            else
                layout =
                    ((RelatorioDinamico)relatorioBase).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
            // The full connection string is encrypted with TDES using this key, while the
            // individual connection fields use CodificaString with the same key.
            var chave = new RepoCriptografia().ChavePublica();

            var rlSelecionado = new ParametrosLayoutRelatorio
            {
                Conexao = TDES.Encrypt(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), chave),
                IdRelatorio = relatorioBase.Id,
                IdLayout = _idLayout,
                Dinamico = _dinamico
            };
            // Any failure while encoding the connection details is rewrapped as
            // IxviniaWebException.
            try
            {
                rlSelecionado.DadosServidor.Server = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Servidor, chave);
                rlSelecionado.DadosServidor.Database = CodificaString(ConfigurationApplication.ConexaoBancoAtual.BancoDados, chave);
                rlSelecionado.DadosServidor.Usuario = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Usuario, chave);
                rlSelecionado.DadosServidor.Senha = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Senha, chave);
                rlSelecionado.DadosServidor.IdRelatorio = relatorioBase.Id;
                rlSelecionado.DadosServidor.IdLayout = _idLayout;
                rlSelecionado.DadosServidor.PastaTempRelatorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp\\");
            }
            catch (Exception ex)
            {

                throw new IxviniaWebException("Erro ao gerar Relatório para Edição. Erro: " + ex.Message);
            }
            // Parameters are matched by IdParametro against the DTO's list instead of "id=value"
            // strings.
            foreach (var parametroRelatorio in relatorioBase.ListaParametrosRelatorio)
            {
                if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    switch (parametroRelatorio.ParametroSistema)
                    {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            parametroRelatorio.Valor =
                                ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            parametroRelatorio.Valor =
                                ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            foreach (var parametroExecucao in relatorioDto.ListaParametrosRelatorio)
                            {
                                var parametroExecucaoAtual = parametroExecucao;
                                if (parametroRelatorio.IdParametro == parametroExecucaoAtual.IdParametro)
                                {
                                    parametroRelatorio.Valor = parametroExecucaoAtual.Valor;
                                    parametroRelatorio.FlagValorUnico = true;
                                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }

                            }
                            break;
                    }
                }
                else
                {
                    // For ordinary parameters, Valor and ListaValores are cleared to null when the
                    // parameter is not Selecionavel or the DTO entry has FlagSelecionado set. They
                    // are copied only for a selectable parameter whose entry is not flagged.
                    foreach (var parametroExecucao in relatorioDto.ListaParametrosRelatorio)
                    {
                        var parametroExecucaoAtual = parametroExecucao;
                        if (parametroRelatorio.IdParametro == parametroExecucaoAtual.IdParametro)
                        {
                            parametroRelatorio.Valor = !parametroRelatorio.Selecionavel() || parametroExecucaoAtual.FlagSelecionado ? null : parametroExecucaoAtual.Valor;
                            parametroRelatorio.ListaValores = !parametroRelatorio.Selecionavel() || parametroExecucaoAtual.FlagSelecionado ? null : parametroExecucaoAtual.ListaValores;
                        }
                    }
                }
            }
            foreach (var comandoRelatorio in relatorioBase.ListaComandosRelatorio)
            {
                var processador =
                    new ProcessadorRelatorioSql(
                        relatorioBase.ListaRegrasRelatorio,
                        relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
                string sql = processador.Analisar();
                // Chart layouts keep the raw SQL. Other layouts get every "<>" rewritten as
                // "&lt;&gt;", so the operator appears in escaped form in the text passed on.
                if (layout.TipoRelatorio == LayoutRelatorioBase.ETipoRelatorio.Grafico)
                    rlSelecionado.DataSet.Add(new ComandoSelect() { Sql = sql, Nome = comandoRelatorio.Id, });
                else
                    rlSelecionado.DataSet.Add(new ComandoSelect() { Sql = sql.Replace("<>", "&lt;&gt;"), Nome = comandoRelatorio.Id, });
            }
            // Relations are copied as plain LigacaoSelect data, not DataRelations, because nothing
            // is loaded into a DataSet here.
            foreach (var ligacaoRelatorio in relatorioBase.ListaLigacoesRelatorio)
            {
                var itemsLigacaoItemLigacaos =
                    ligacaoRelatorio.ItemsLigacao.Select(
                        itemLigacaoRelatorio =>
                        new ItemLigacao()
                        {
                            CampoPai = itemLigacaoRelatorio.CampoPai,
                            CampoFilho = itemLigacaoRelatorio.CampoFilho
                        }).ToList();
                var rlLigacao = new LigacaoSelect()
                {
                    ComandoPai = ligacaoRelatorio.ComandoPai,
                    ComandoFilho = ligacaoRelatorio.ComandoFilho,
                    ItemsLigacao = itemsLigacaoItemLigacaos,
                };
                rlSelecionado.Ligacoes.Add(rlLigacao);
            }
            // The key includes the session id, so each session holds one entry and a new call
            // overwrites the previous one.
            System.Web.HttpContext.Current.Session["Relatorio_" + System.Web.HttpContext.Current.Session.SessionID] =
                rlSelecionado;


        }


        /// <summary>
        /// Same preparation as EditarLayout, but parameters come from a list, the report id from
        /// _idRelatorio, and the result is returned as an XML file download instead of being stored
        /// in session.
        /// </summary>
        public System.Web.Mvc.FileResult EditarLayoutRB(System.Collections.Generic.List<ParametroRelatorio> parametros)
{
	// recupera Relatório pelo código passado

	var relatorioBase = this.GetRepoFactory.NewRepoRelatorio(this._dinamico).GetRelatorio(this._idRelatorio);
	relatorioBase.SetComandoConfiguracaoGeral();
	LayoutRelatorioBase layout;
	if (relatorioBase.GetType() == typeof(Relatorio))
	{
		layout = (relatorioBase as Relatorio).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
	}
	else
	{
		layout = (relatorioBase as RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(x => x.Id == _idLayout);
	}
	var ds = new DataSet
	{
		EnforceConstraints = false
	};
	LayoutRelatorioBase rlLayout = null;
var chave = new RepoCriptografia().ChavePublica();
	// The connection string is encrypted with TDES and the server details encoded with
	// CodificaString, exactly as in EditarLayout.
	var rlSelecionado = new ParametrosLayoutRelatorio
	{
		 Conexao = TDES.Encrypt(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), chave),
		IdRelatorio = this._idRelatorio,
		IdLayout = this._idLayout,
		Dinamico = this._dinamico
	};
	try
	{

rlSelecionado.DadosServidor.Server = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Servidor, chave);
rlSelecionado.DadosServidor.Database = CodificaString(ConfigurationApplication.ConexaoBancoAtual.BancoDados, chave);
rlSelecionado.DadosServidor.Usuario = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Usuario, chave);
rlSelecionado.DadosServidor.Senha = CodificaString(ConfigurationApplication.ConexaoBancoAtual.Senha, chave);		rlSelecionado.DadosServidor.IdRelatorio = this._idRelatorio;
		rlSelecionado.DadosServidor.IdLayout = this._idLayout;
		rlSelecionado.DadosServidor.PastaTempRelatorio = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp\\");
	}
	catch (System.Exception ex)
	{
		throw new IxviniaWebException("Erro ao imprimir Relatório. Erro: " + ex.Message);
	}
	// Same parameter rules as EditarLayout: session company and user override input,
	// SelecaoEmpresas becomes a single String value, and ordinary parameters are cleared unless
	// selectable and not flagged.
	foreach (var parametroRelatorio in relatorioBase.ListaParametrosRelatorio)
	{
		if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
		{
			switch (parametroRelatorio.ParametroSistema)
			{
				case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
					parametroRelatorio.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;

					break;
				case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
					parametroRelatorio.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;

					break;

				case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
					foreach (var parametroExecucao in parametros)
					{
						if (parametroRelatorio.IdParametro == parametroExecucao.IdParametro)
						{
							parametroRelatorio.Valor = parametroExecucao.Valor;
							parametroRelatorio.FlagValorUnico = true;
							parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
						}

					}
					break;
			}
		}
		else
		{
			foreach (var parametroExecucao in parametros)
			{
				if (parametroRelatorio.IdParametro == parametroExecucao.IdParametro)
				{
					// Example: for a selectable parameter whose entry has FlagSelecionado false,
					// the entry's Valor and ListaValores are copied; for a flagged entry, both
					// become null.
					parametroRelatorio.Valor = !parametroRelatorio.Selecionavel() || parametroExecucao.FlagSelecionado ? null : parametroExecucao.Valor;
					parametroRelatorio.ListaValores = !parametroRelatorio.Selecionavel() || parametroExecucao.FlagSelecionado ? null : parametroExecucao.ListaValores;
				}
			}
		}
	}
	// For non-chart layouts, "<>" in the generated SQL is stored as "&lt;&gt;"; chart layouts keep
	// the raw SQL.
	foreach (var comandoRelatorio in relatorioBase.ListaComandosRelatorio)
	{
		var processador = new ProcessadorRelatorioSql(relatorioBase.ListaRegrasRelatorio, relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
		var sql = processador.Analisar();
		if (layout.TipoRelatorio == LayoutRelatorioBase.ETipoRelatorio.Grafico)
			rlSelecionado.DataSet.Add(new ComandoSelect
			{
				Sql = sql,
				Nome = comandoRelatorio.Id
			});
		else
			rlSelecionado.DataSet.Add(new ComandoSelect
			{
				Sql = sql.Replace("<>", "&lt;&gt;"),
				Nome = comandoRelatorio.Id
			});
	}
	// Each report link is copied field pair by field pair into a LigacaoSelect.
	foreach (var ligacaoRelatorio in relatorioBase.ListaLigacoesRelatorio)
	{
		var itemsLigacaoItemLigacaos = ligacaoRelatorio.ItemsLigacao.Select(itemLigacaoRelatorio => new ItemLigacao
		{
			CampoPai = itemLigacaoRelatorio.CampoPai,
			CampoFilho = itemLigacaoRelatorio.CampoFilho
		}).ToList();
		var rlLigacao = new LigacaoSelect
		{
			ComandoPai = ligacaoRelatorio.ComandoPai,
			ComandoFilho = ligacaoRelatorio.ComandoFilho,
			ItemsLigacao = itemsLigacaoItemLigacaos
		};
		rlSelecionado.Ligacoes.Add(rlLigacao);
	}
	// XmlSerializer writes through a StringWriter, which reports UTF-16, so the declaration says
	// utf-16. The text is then rewritten to utf-8 to match the UTF-8 bytes actually sent. Replace
	// changes every "utf-16" in the document, not only the declaration.
	var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ParametrosLayoutRelatorio));
	var stringWriter = new System.IO.StringWriter();
	serializer.Serialize(stringWriter, rlSelecionado);
	stringWriter.Close();
	var contentType = "text/xml";
	var xmlResult = stringWriter.ToString().Replace("utf-16", "utf-8");
	var byteArray = System.Text.Encoding.UTF8.GetBytes(xmlResult);
	var result = new System.Web.Mvc.FileContentResult(byteArray, contentType);
	// The download is named "<report>_<layout>" with one extension for chart layouts and another
	// for the rest, so the client can route the file to the matching editor.
	if (layout.TipoRelatorio == LayoutRelatorioBase.ETipoRelatorio.Grafico)
		result.FileDownloadName = this._idRelatorio + "_" + this._idLayout + ".ixvinia";
	else
		result.FileDownloadName = this._idRelatorio + "_" + this._idLayout + ".rbrsys";
	return result;
}
    }
}
