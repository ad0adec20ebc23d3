/*
 * Builds DevExpress reports from a stored report definition and a set of "name=value" parameter
 * strings. GeraRelatorioParametros fills the parameters, runs each SQL command into one shared
 * DataSet, links the tables, adds images and picks a layout. It then stores the report and data in
 * Session under a random id, which ReportViewerPartial and ExportReportViewer later read back. For
 * exports, PreparaRelatorioExport stores the parameters under a key built from the report and
 * layout ids, and the PDF and matricial actions read that key once, clear it and hand the
 * parameters to ServiceRelatorio. The remaining actions return report lists and the partial views
 * for editing parameters and commands.
 */
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Relatorios.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using FrameworkMVC.UtilsEspecificos;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        /// <summary>
        /// Each entry of parametros is "id=value" and is matched by exact, case-sensitive
        /// comparison against IdParametro. Entries that match no parameter are ignored here, but
        /// they are still scanned later for the direct-print flags.
        /// </summary>
        [HttpPost]
        public ActionResult GeraRelatorioParametros(string idRelatorio, string idLayout, string assunto, string corpoEmail, List<string> destinatarios, bool dinamico, string[] parametros)
        {
            RelatorioBase relatorio = GetRepoFactory.NewRepoRelatorio(dinamico).GetRelatorio(idRelatorio);
            relatorio.SetComandoConfiguracaoGeral();

            DataSet ds = new DataSet();
            // Tables come from separate queries and relations are added afterwards, so constraint
            // checking stays off while the DataSet is assembled.
            ds.EnforceConstraints = false;

            var parametrosLocais = parametros;

            foreach (var item in relatorio.ListaParametrosRelatorio)
            {
                // System parameters take their value from the logged-in context rather than from
                // the request. The one exception is SelecaoEmpresas, which uses the request value.
                if (item.TipoParametro== ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    switch (item.ParametroSistema)
                    {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            item.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            item.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;

                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            // Split keeps only the text between the first and second '=': "x=1,2"
                            // gives "1,2", but "x=a=b" gives "a". The matched value is forced to a
                            // single string value.
                            foreach (var parametro in parametros)
                            {
                                var param = parametro;
                                var itensParametro = param.Split('=');
                                if (item.IdParametro == itensParametro[0])
                                {
                                    item.Valor = itensParametro[1];
                                    item.FlagValorUnico = true;
                                    item.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // If the same id appears more than once, each match overwrites the previous
                    // one, so the last entry wins.
                    foreach (var parametro in parametros)
                    {
                        var param = parametro;
                        var itensParametro = param.Split('=');
                        if (item.IdParametro == itensParametro[0])
                        {
                            item.Valor = itensParametro[1];

                        }
                    }
                }
            }

            foreach (var item in relatorio.ListaComandosRelatorio)
            {
                // This must run after the parameter loop, because the processor reads the values
                // filled in above. Each result table is named after the command Id, and the links
                // below refer to tables by that name.
                var processador = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio, relatorio.ListaParametrosRelatorio, item.Comando);
                string sqlFinal = processador.Analisar();
                var execSql = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                execSql.ExecutarDataSet(sqlFinal, item.Id, null, ds);
            }

            foreach (var ligacao in relatorio.ListaLigacoesRelatorio)
            {
                var itensPai = new List<DataColumn>();
                var itensFilho = new List<DataColumn>();
                foreach (var itemLigacao in ligacao.ItemsLigacao)
                {
                    itensPai.Add(ds.Tables[ligacao.ComandoPai].Columns[itemLigacao.CampoPai]);
                    itensFilho.Add(ds.Tables[ligacao.ComandoFilho].Columns[itemLigacao.CampoFilho]);
                }

                // The relation is named "Parent#Child", for example "Pedido#Itens". The false
                // argument creates the relation without adding constraints. Several item pairs
                // build a composite key.
                DataRelation dr = new DataRelation(string.Format("{0}#{1}", ligacao.ComandoPai, ligacao.ComandoFilho), itensPai.ToArray(), itensFilho.ToArray(), false);

                ds.Relations.Add(dr);
            }

            // Each image becomes a byte[] column on the ConfiguracaoRelatorio table and is stored
            // in its first row. This requires that table to exist and to hold at least one row.
            foreach (var itemRelatorio in relatorio.Imagens)
            {
                var column = new DataColumn(itemRelatorio.Nome);
                column.DataType = System.Type.GetType("System.Byte[]");
                column.AllowDBNull = true;
                column.Caption = itemRelatorio.Nome;

                ds.Tables["ConfiguracaoRelatorio"].Columns.Add(column);

                byte[] imagem = Convert.FromBase64String(itemRelatorio.Imagem64);
                ds.Tables["ConfiguracaoRelatorio"].Rows[0][itemRelatorio.Nome] = imagem;
            }


            bool layoutEncontrado = false;
            string layoutXml = "";

            // The check compares the exact type, so any other runtime type is handled as
            // RelatorioDinamico.
            if (relatorio.GetType() == typeof(Classes.Relatorio.Relatorio))
            {
                foreach (var layout in (relatorio as Classes.Relatorio.Relatorio).LayoutsRelatorio)
                {
                    if (layout.Id == idLayout)
                    {
                        Session["XmlCompilado"] = layout.XmlCompilado;
                        layoutXml = layout.Xml;
                        // If several layouts share the id, the last one sets Session and
                        // layoutXml. The found flag, however, stays true once any match has
                        // compiled XML.
                        if (!string.IsNullOrEmpty(layout.XmlCompilado))
                            layoutEncontrado = true;
                    }
                }
            }
            else
            {
                foreach (var layout in (relatorio as RelatorioDinamico).LayoutsRelatorio)
                {
                    if (layout.Id == idLayout)
                    {
                        Session["XmlCompilado"] = layout.XmlCompilado;
                        layoutXml = layout.Xml;
                        if (!string.IsNullOrEmpty(layout.XmlCompilado))
                            layoutEncontrado = true;
                    }
                }
            }


            XtraReport dxr;

            // Compiled layouts are loaded through CustomReportStorage, which is registered
            // globally first. Otherwise the report is rebuilt from the raw layout XML, or left
            // empty if there is none, and bound directly to ds.
            if (layoutEncontrado)
            {
                var repository = new CustomReportStorage();
                ReportStorageExtension.RegisterExtensionGlobal(repository);
                dxr = repository.GetReport(idLayout, ds);
            }
            else
            {
                dxr = new XtraReport();
                if (!String.IsNullOrEmpty(layoutXml))
                {
                    
                    byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(layoutXml);
                    var stream = new MemoryStream(byteArray);
                    dxr.LoadLayout(stream);
                }
                dxr.Name = idLayout;
                dxr.ScriptReferencesString = "FrameworkMVC.FuncoesRelatorio.dll";
                // The schema is cleared so the report binds to the live DataSet assigned next.
                dxr.DataSourceSchema = null;
                dxr.DataSource = ds;
            }

            var imprimirDireto = false;
            var impressoraPedido = "";

            // Keys are matched with Contains, so any key containing these words counts.
            // Convert.ToBoolean accepts "true" or "false" in any case and throws on other text.
            foreach (var item in parametrosLocais)
            {
                var itensParametro = item.Split('=');

                if (itensParametro[0].Contains("ImprimirPedidoDireto"))
                {
                    imprimirDireto = Convert.ToBoolean(itensParametro[1]);
                }
                else if (itensParametro[0].Contains("ImpressoraPedidoPadrao"))
                {
                    impressoraPedido = Convert.ToString(itensParametro[1]);
                }
            }

            var dto = RelatorioDto.GetDto(relatorio);

            ViewData["Report"] = dxr;
            // num ranges from 0 to 99998 and suffixes the "ds" and "report" session keys. The
            // viewer and export actions receive it as their id.
            var rand = new Random();
            var num = Convert.ToString(rand.Next(99999));
            ViewBag.IdSessionReport = num;
            Session["ds" + ViewBag.IdSessionReport] = ds;
            ViewBag.DataSet = ds;


            Session["report" + num] = dxr;
            Session["idRelatorio"] = dto.Id;
            Session["idLayout"] = idLayout;
            Session["ImprimirPedidoDireto"] = imprimirDireto;
            Session["ImpressoraPedidoPadrao"] = impressoraPedido;

            ViewBag.Assunto = assunto;
            ViewBag.CorpoEmail = corpoEmail;
            ViewBag.Destinatarios = destinatarios;

            // In direct-print mode the report is exported to Temp\PDPf{num}.pdf under the
            // application base folder. Any existing file with that name is deleted first, and the
            // path is kept in Session for the PDF view.
            if (!imprimirDireto)
                return View("GeraRelatorio", dxr);
            else
            {
                string dirPadrao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                string pdfPadrao = Path.Combine(dirPadrao,  "PDPf" + num + ".pdf");

                if (System.IO.File.Exists(pdfPadrao))
                {
                    System.IO.File.Delete(pdfPadrao);
                }

                dxr.ExportToPdf(pdfPadrao);

                Session["ArquivoImpressaoPDF"] = pdfPadrao;
                return View("GeraRelatorioPDF", dxr);
            }
        }

        [HttpPost]
        public JsonResult PreparaRelatorioExport(string idRelatorio, string idLayout, string[] parametros)
        {
            // For example, idRelatorio "10" and idLayout "2" give the key "parametros_10_2". The
            // generating actions below must use the same pair.
            Session["parametros_" + idRelatorio + "_" + idLayout] = parametros;

            var ret = new ConfirmResult();
            ret.Sucesso = true;
            ret.Mensagem = "";
            return Json(ret, JsonRequestBehavior.AllowGet);

        }

        public ActionResult GeraPdfRelatorioParametros(string idRelatorio, string idLayout, bool dinamico)
        {
            try
            {
                var parametros = (string[])Session["parametros_" + idRelatorio + "_" + idLayout];
                // The key is cleared right after reading, so the stored parameters serve one
                // request only. A repeated call reads null.
                Session["parametros_" + idRelatorio + "_" + idLayout] = null;

                var service = new ServiceRelatorio(idRelatorio, idLayout, dinamico);
                var pdf = service.GerarPdf(parametros);

                var ret = new PdfResult
                {
                    NomeArquivo = idRelatorio,
                    Data = pdf
                };

                return ret;

            }
            catch (Exception ex)
            {
                // Only the inner message is kept in the new exception.
                throw new IxviniaWebException("Erro ao Gerar Pdf de Relatório. Erro: " + ex.Message);
            }
        }

        public JsonResult GeraRelatorioMatricialParametros(string idRelatorio, string idLayout, bool dinamico)
        {
            try
            {
                var parametros = (string[])Session["parametros_" + idRelatorio + "_" + idLayout];
                Session["parametros_" + idRelatorio + "_" + idLayout] = null;

                var service = new ServiceRelatorio(idRelatorio, idLayout, dinamico);
                dynamic fileData = service.GerarMatricial(parametros);

                // The text output is stored in Application state under the session id. The client
                // receives that id to fetch the text in a later request.
                HttpContext.Application[Session.SessionID] = fileData.arquivoTexto;
                
                return Json(Session.SessionID, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Erro ao Gerar Relatório Matricial. Erro: " + ex.Message);
            }
        }

        public JsonResult GeraRelatorioPDFParametros(string idRelatorio, string idLayout, bool dinamico)
        {
            try
            {
                // Clears the stored parameters and returns the session id without generating
                // anything.
                var parametros = (string[])Session["parametros_" + idRelatorio + "_" + idLayout];
                Session["parametros_" + idRelatorio + "_" + idLayout] = null;

                return Json(Session.SessionID, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Erro ao Gerar Relatório Matricial. Erro: " + ex.Message);
            }
        }

        public ActionResult ReportViewerPartial(string id)
        {
            object report = Session["report" + id];
            ViewData["Report"] = report;
            
            // Both session entries must have been written by GeraRelatorioParametros with this id.
            // A missing entry yields null for the report and the data.
            return PartialView("ReportViewerPartial", new PartialReportViewer()
                                                            {
                                                                IdSessionReport = id,
                                                                Report = (XtraReport) Session["report" + id],
                                                                DataSet =
                                                                     (DataSet) Session["ds" + id]
                                                            });
        }
        public ActionResult ExportReportViewer(string id)
        {
            object report = Session["report" + id];
            ViewData["Report"] = report;
            // Exports the report stored in Session for this id, in the format the DevExpress
            // viewer request asks for.
            return DevExpress.Web.Mvc.ReportViewerExtension.ExportTo((XtraReport)Session["report" + id]);
        }
        public JsonResult GetRelatorios(bool dinamico)
        {
            // The factory picks the repository for dynamic or fixed reports from the flag. The
            // three list actions differ only in which repository query they call.
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            var relatorios = repo.GetRelatorios();
            return Json(relatorios, JsonRequestBehavior.AllowGet);
        }
        public JsonResult GetRelatoriosBase(bool dinamico)
        {
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            var relatorios = repo.GetRelatoriosBase();
            return Json(relatorios, JsonRequestBehavior.AllowGet);
        }
        public JsonResult GetLayoutRelatorioBase(string idRelatorio, bool dinamico)
        {
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            var relatorios = repo.GetLayoutRelatorioBase(idRelatorio);
            return Json(relatorios, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public PartialViewResult GetManutencaoParametro(bool dinamico)
        {
            var arquivosConsulta = Directory.GetFiles(HttpContext.Server.MapPath("~/Views/ConsultaSimples"), "*.cshtml");
            // Each file name loses its ".cshtml" text, leaving the view name to offer as a lookup
            // query.
            var consultasDisponiveis = arquivosConsulta.Select(arquivo => Path.GetFileName(arquivo)?.Replace(".cshtml", "")).ToList();

            // These are helper views of the ConsultaSimples folder and are not offered as queries.
            // Remove drops one occurrence and does nothing if the name is absent.
            consultasDisponiveis.Remove("Index");
            consultasDisponiveis.Remove("ParametroConsulta");
            consultasDisponiveis.Remove("partialJqxGridConsulta");

            ViewBag.ConsultasDisponiveis = consultasDisponiveis;
            ViewBag.Dinamico = dinamico;

            return PartialView("_manutencaoParametro");
        }

        [HttpPost]
        public PartialViewResult GetManutencaoComando(bool dinamico)
        {
            // The flag is passed to the partial view through ViewBag, as in
            // GetManutencaoParametro.
            ViewBag.Dinamico = dinamico;

            return PartialView("_manutencaoComando");
        }
    }
}
