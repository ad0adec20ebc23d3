/*
 * These actions edit, preview and generate reports held in a repository, which the dinamico flag
 * selects. SaveOrdenacaoParametros merges the posted parameters, commands, rules and links into
 * the stored report, saves it, reloads it and renders the definition screen. VisualizaSql and
 * GeraRelatorio share the same step: they fill the report's parameters from the logged-in context
 * and from the posted values, then run each command's text through ProcessadorRelatorioSql.
 * VisualizaSql only joins the resulting SQL into a text preview. GeraRelatorio executes each
 * command into one DataSet, adds relations and images, builds an XtraReport from the chosen
 * layout, and keeps the report and data in the session under a random id.
 */
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Repositorio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        /// <summary>
        /// Recebe os parametros, comandos, regras e ligações do relatório informado, salva o relatório e retorna a tela de definição com o relatório atualizado
        /// </summary>
        /// <param name="relatorioDto"></param>
        /// <param name="dinamico"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SaveOrdenacaoParametros(RelatorioDto relatorioDto, Boolean dinamico)
        {
            //obtem o repositorio de relatório, dinâmico ou não
            var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            //recupera o relatório informado
            var relatorioSalvar = repoRelatorio.GetRelatorio(relatorioDto.Id);

            //lança uma exceção caso o relatório não tenha sido encontrado
            IxviniaWebException.LancarSeNulo(relatorioSalvar, String.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(relatorioDto.Id)), relatorioSalvar, "");

            //adiciona os parametros do relatorio recebido em relatorioDto ao relatorio recuperado do repositório
            relatorioSalvar.AddParametros(relatorioDto.ListaParametrosRelatorio);

            //adiciona os comandos do relatorio recebido em relatorioDto, ao relatorio recuperado do repositório
            relatorioSalvar.AddComandos(relatorioDto.ListaComandosRelatorio);

            //adiciona as regras do relatorio recebido em relatorioDto ao relatorio recuperado do repositório
            relatorioSalvar.AddRegras(relatorioDto.ListaRegrasRelatorio);

            // Links are merged like the parameters, commands and rules above, all before the
            // single SaveRelatorio call, so a failure in any merge leaves nothing saved.
            relatorioSalvar.AddLigacao(relatorioDto.ListaLigacoesRelatorio);

            //salva o relatorio
            repoRelatorio.SaveRelatorio(relatorioSalvar);

            //busca novamente o relatório persistido              
            relatorioSalvar = repoRelatorio.GetRelatorio(relatorioDto.Id);

            //recria o dto
            relatorioDto = RelatorioDto.GetDto(relatorioSalvar);

            // The DTO is rebuilt from the re-read report, so the view shows what was persisted
            // rather than what was posted; it is passed both as JSON and as an object.
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
            ViewBag.Relatorio = relatorioDto; 
            ViewBag.Dinamico = dinamico;
            // The generic view is told by NomeView which inner screen to render.
            return View("ViewGenerica", new ViewGenericaModel() { NomeView = "Definicao" } );
        }
        
        /// <summary>
        /// Recebe comandos e prarametros, processa o sql, e retorna um json com a visualização.
        /// </summary>
        /// <param name="relatorioDto">O objeto Dto with os comandos e parametros</param>
        /// <returns>Um json com a visualização do sql</returns>
        [HttpPost]
        public JsonResult VisualizaSql(RelatorioDto relatorioDto, bool dinamico)
        {
            // The report is only modified in memory here; nothing is saved, so the preview never
            // changes the stored definition.
            var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            var relatorio = repoRelatorio.GetRelatorio(relatorioDto.Id);
            var Sql = new StringBuilder();

            // The SQL preview starts with a comment header holding the report title.
            Sql.AppendLine("/* Relatório: " + relatorio.Titulo + " */");
            Sql.AppendLine();
            
            //atualizar os parametros do relatorio com os valores recebidos
            foreach (var parametro in relatorio.ListaParametrosRelatorio)
            {
                // System parameters take their value from the logged-in company or user, not from
                // the request; only SelecaoEmpresas reads the posted value.
                if (parametro.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    if (parametro.ParametroSistema.HasValue)
                        switch (parametro.ParametroSistema.Value)
                        {
                            case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                                parametro.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;
                                break;
                            case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                                parametro.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;
                                break;
                            case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                                // Posted parameters are matched by IdParametro; if several share
                                // an id, the last one assigned wins.
                                foreach (var parametroRecebido in relatorioDto.ListaParametrosRelatorio)
                                    if (parametro.IdParametro == parametroRecebido.IdParametro)
                                    {
                                        // The posted value replaces the stored one, and the
                                        // parameter is then forced to a single String value.
                                        parametro.Valor = parametroRecebido.Valor;
                                        
                                        //colocamos como valor único (pois o id correto já está selecionado) 
                                        parametro.FlagValorUnico = true;
                                        //colocamos como valor tipo String (pois o id correto já está selecionado) 
                                        parametro.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                    }

                                // A system parameter with no ParametroSistema value, or an
                                // unmatched posted list, keeps whatever the repository stored.
                                break;
                        }
                }
                else
                    foreach (var parametroRecebido in relatorioDto.ListaParametrosRelatorio)
                        if (parametro.IdParametro == parametroRecebido.IdParametro)
                        {
                            // For a selectable parameter the client left unselected, both Valor
                            // and ListaValores become null; e.g. Selecionavel() true and
                            // FlagSelecionado false gives null, while a non-selectable parameter
                            // always copies the posted value.
                            parametro.Valor = parametro.Selecionavel() && !parametroRecebido.FlagSelecionado ? null : parametroRecebido.Valor;
                            parametro.ListaValores = parametro.Selecionavel() && !parametroRecebido.FlagSelecionado ? null : parametroRecebido.ListaValores;
                        }
                                    
            }

            //percorrer comandos           
            foreach (var comando in relatorio.ListaComandosRelatorio)
            {
                //processce o comando recebido
                var cr = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio, relatorio.ListaParametrosRelatorio, comando.Comando);
                // Analisar builds the final SQL from the command text, the rules and the parameter
                // values filled above, so the parameter loop must run first.
                var sql = cr.Analisar();
                // Each command's SQL is labelled with its Id, so the preview shows which block
                // came from which command.
                Sql.AppendLine("/* " + comando.Id + " */");
                Sql.AppendLine(sql);
                Sql.AppendLine();
            }

            // The whole preview is returned as one JSON string.
            return Json(Sql.ToString(), JsonRequestBehavior.AllowGet);
        }
        
        
        /// <summary>
        /// Recebe comandos e prarametros, processa o sql, processa o layout, e retorna um json com a visualização.
        /// </summary>
        /// <param name="relatorioDto">O objeto Dto with os comandos e parametros</param>
        /// <returns>Um json com a visualização do sql</returns>
        [HttpPost]
        public ActionResult GeraRelatorio(RelatorioDto relatorioDto, String idLayout, String assunto, String corpoEmail, List<String> destinatarios, bool dinamico)
        {
            var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            var relatorio = repoRelatorio.GetRelatorio(relatorioDto.Id);

            // This is called before the command loop, so whatever it changes in the command list
            // is executed below; the image step later needs a table named ConfiguracaoRelatorio
            // with at least one row.
            relatorio.SetComandoConfiguracaoGeral();

            //cria o dataset
            var ds = new DataSet();
            // With constraints off, loading the command results and adding relations does not fail
            // on duplicate or orphan keys.
            ds.EnforceConstraints = false;

            //atualizar os parametros do relatorio com os valores recebidos
            foreach (var parametro in relatorio.ListaParametrosRelatorio)
            {
                // This parameter filling is the same as in VisualizaSql, including the rule that
                // clears unselected selectable parameters.
                if (parametro.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    if (parametro.ParametroSistema.HasValue)
                        switch (parametro.ParametroSistema.Value)
                        {
                            case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                                parametro.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;
                                break;
                            case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                                parametro.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;
                                break;
                            case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                                foreach (var parametroRecebido in relatorioDto.ListaParametrosRelatorio)
                                    if (parametro.IdParametro == parametroRecebido.IdParametro)
                                    {
                                        parametro.Valor = parametroRecebido.Valor;

                                        //colocamos como valor único (pois o id correto já está selecionado) 
                                        parametro.FlagValorUnico = true;

                                        //colocamos como valor tipo String (pois o id correto já está selecionado) 
                                        parametro.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                    }

                                break;
                        }
                }
                else
                    foreach (var parametroRecebido in relatorioDto.ListaParametrosRelatorio)
                        if (parametro.IdParametro == parametroRecebido.IdParametro)
                        {
                            parametro.Valor = parametro.Selecionavel() && !parametroRecebido.FlagSelecionado ? null : parametroRecebido.Valor;
                            parametro.ListaValores = parametro.Selecionavel() && !parametroRecebido.FlagSelecionado ? null : parametroRecebido.ListaValores;
                        }                
            }

            //percorrer comandos           
            foreach (var comando in relatorio.ListaComandosRelatorio)       
            {
                //processce o comando recebido
                var cr = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio, relatorio.ListaParametrosRelatorio, comando.Comando);
                // The parameters must already be filled here, because Analisar reads their current
                // values.
                var sql = cr.Analisar();

                //executa o command
                var executorConsulta = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                // Each result becomes a table named by the command Id; the relations and the image
                // step below look tables up by those names.
                executorConsulta.ExecutarDataSet(sql, comando.Id, null, ds);
            }
            
            // Each link becomes one DataRelation; its items are added in order, so the parent and
            // child columns pair up by position.
            foreach (var ligacaoRelatorio in relatorio.ListaLigacoesRelatorio)
            {
                var columnsPai = new List<DataColumn>();
                var columnsFilho = new List<DataColumn>();

                foreach (var itemLigacao in ligacaoRelatorio.ItemsLigacao)
                {
                    // The table and column names must match command Ids and result columns
                    // exactly, or the lookup yields null and the relation cannot be built.
                    columnsPai.Add(ds.Tables[ligacaoRelatorio.ComandoPai].Columns[itemLigacao.CampoPai]);
                    columnsFilho.Add(ds.Tables[ligacaoRelatorio.ComandoFilho].Columns[itemLigacao.CampoFilho]);
                }

                // The relation is named "Parent#Child", e.g. commands Pedidos and Itens give
                // "Pedidos#Itens"; the final false stops it from creating constraints.
                var relation = new DataRelation(String.Format("{0}#{1}", ligacaoRelatorio.ComandoPai, ligacaoRelatorio.ComandoFilho), columnsPai.ToArray(), columnsFilho.ToArray(), false);
                ds.Relations.Add(relation);
            }

            // inclusão das imagens no dataset
            foreach (var i in relatorio.Imagens)
            {
                // Each image becomes a nullable byte[] column named after it in
                // ConfiguracaoRelatorio; two images with the same name would make Columns.Add
                // throw.
                var column = new DataColumn(i.Nome);
                column.DataType = System.Type.GetType("System.Byte[]");
                column.AllowDBNull = true;
                column.Caption = i.Nome;
                ds.Tables["ConfiguracaoRelatorio"].Columns.Add(column);

                // The base64 text is decoded into the first row, where the layout can bind to it;
                // invalid base64 throws FormatException.
                var imagemBytes = Convert.FromBase64String(i.Imagem64);
                ds.Tables["ConfiguracaoRelatorio"].Rows[0][i.Nome] = imagemBytes;
            }

            // An empty layoutXml and a false layoutCompilado stand when no layout matches
            // idLayout.
            string layoutXml = "";
            bool layoutCompilado = false;
            
            var rel = relatorio as FrameworkMVC.Classes.Relatorio.Relatorio;
            // An exact type comparison picks the branch; both branches do the same search over
            // their own LayoutsRelatorio.
            if (relatorio.GetType() == typeof(FrameworkMVC.Classes.Relatorio.Relatorio)) {
                foreach (var l in rel.LayoutsRelatorio) {
                    if (l.Id == idLayout) {
                        // The compiled XML is put in the session before the storage lookup below;
                        // if several layouts share the id, the last one wins.
                        Session["XmlCompilado"] = l.XmlCompilado;
                        layoutXml = l.Xml;

                        if (!String.IsNullOrEmpty(l.XmlCompilado))
                            layoutCompilado = true;
                    }
                }
            } else {
                var relDinamico = relatorio as FrameworkMVC.Classes.Relatorio.RelatorioDinamico;
                foreach (var l in relDinamico.LayoutsRelatorio) {
                    if (l.Id == idLayout) {
                        Session["XmlCompilado"] = l.XmlCompilado;
                        layoutXml = l.Xml;

                        if (!String.IsNullOrEmpty(l.XmlCompilado))
                            layoutCompilado = true;
                    }
                }                
            }

            // The report comes either from the compiled storage or from the XML layout.
            XtraReport report;

                       // criar o custom reporStorage
            if (layoutCompilado) {
                var storage = new CustomReportStorage();
                ReportStorageExtension.RegisterExtensionGlobal(storage);
                report = storage.GetReport(idLayout, ds);
            } else {
                // Without a compiled layout a new report is built, and the XML layout is loaded
                // only if one was found; otherwise the report is empty but still bound to the
                // data.
                report = new XtraReport();
                if (!String.IsNullOrEmpty(layoutXml)) {
                    var byteArray = Encoding.UTF8.GetBytes(layoutXml);
                    var stream = new MemoryStream(byteArray);
                    report.LoadLayout(stream);
                }

                report.Name = idLayout;
                // This makes the report functions assembly available to the layout's scripts.
                report.ScriptReferencesString = "FrameworkMVC.FuncoesRelatorio.dll";
                // The saved schema is cleared so the report binds to the live DataSet set on the
                // next line.
                report.DataSourceSchema = null;
                report.DataSource = ds;
            }
            
            // The report is also exposed through ViewData.
            ViewData["Report"] = report;

            // Random.Next(99999) returns 0 to 99998; the id suffixes the session keys and is sent
            // to the view.
            var random = new Random();
            var id = Convert.ToString(random.Next(99999));
            ViewBag.IdSessionReport = id;

            // The DataSet is kept under "ds" plus the id, so it stays reachable after this
            // request.
            Session["ds" + ViewBag.IdSessionReport] = ds;

            ViewBag.DataSet = ds;


            // The report is kept under "report" plus the same id as the DataSet.
            Session["report"+id] = report;
            // These keys have no id suffix, so each generation overwrites the previous report and
            // layout ids.
            Session["idRelatorio"] = relatorioDto.Id;
            Session["idLayout"] = idLayout;
            // The email subject, body and recipients are passed to the view unchanged.
            ViewBag.Assunto = assunto;
            ViewBag.CorpoEmail = corpoEmail;
            ViewBag.Destinatarios = destinatarios;

            // The built report is the model of the GeraRelatorio view.
            return View("GeraRelatorio", report);
        }
    }
}
