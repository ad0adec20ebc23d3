/*
 * Renders an order report in two ways after logging the given user into the given company. The
 * matrix action hands text generation to ServiceRelatorio and parks the raw text in application
 * state, keyed by session id, for its view. The main action loads the report definition and fills
 * its parameters from fixed name=value strings and system values. It then runs each SQL command
 * into one DataSet, links the tables with relations and adds base64 images to the
 * ConfiguracaoRelatorio table. Finally it picks a compiled or XML layout and stores the report and
 * data in session before returning a viewer or PDF view.
 */
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Relatorios.Models;
using System.Linq;
using System.Text;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        [Authorize]
        public ActionResult ImprimeRelatorioMatricial(int idUsuario, int idEmpresa, int idPedido, string idRelatorio, string idLayout, string impressoraMatricial, int imprimeMargemPedido)
        {
            try
            {
                EfetuaLogin(idUsuario, idEmpresa);

                // Parameters are built as name=value strings; for example, idPedido 42 gives
                // "ftPedido=42".
                List<string> parametros = new List<string>();
                parametros.Add("ftPedido=" + idPedido);
                parametros.Add("Imprimir=I.NumOriginal");
                parametros.Add("exibeMargem=" + imprimeMargemPedido);

                string[] parametrosFinal = parametros.ToArray();

                ServiceRelatorio srt = new ServiceRelatorio(idRelatorio, idLayout, false);

                dynamic arquivoTxt = srt.GerarMatricial(parametrosFinal);

                // Application state is shared by all sessions, so it is keyed by session id, and a
                // second matrix print in the same session replaces the first; the on-screen text
                // goes separately to ViewBag.
                HttpContext.Application[Session.SessionID] = arquivoTxt.arquivoTexto;
                ViewBag.ConteudoTexto = Convert.ToString(arquivoTxt.arquivoTextoTela);
                ViewBag.SessionID = Session.SessionID;
                ViewBag.ImpressoraMatricial = impressoraMatricial;
                
                return View("GeraRelatorioMatricial");
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as IxviniaWebException carrying only the original
                // message text.
                throw new Code.IxviniaWebException("Erro ao Gerar Relatório Matricial. Erro: " + ex.Message);
            }
        }

        [Authorize]
        public ActionResult ImprimeRelatorio(int idUsuario, int idEmpresa, int idPedido, string idRelatorio, string idLayout, bool imprimirPedidoDireto, int imprimeMargemPedido)
        {
            // This runs before the loops below, which read the current company, user and
            // connection from ConfigurationApplication.
            EfetuaLogin(idUsuario, idEmpresa);

            List<string> parametros = new List<string>();
            parametros.Add("ftPedido=" + idPedido);
            parametros.Add("Imprimir=I.NumOriginal");
            parametros.Add("exibeMargem=" + imprimeMargemPedido);

            string[] parametrosFinal = parametros.ToArray();

            // Subject, body and the empty copy list are only handed to the view through ViewBag.
            string assunto = "Pedido";
            string corpoEmail = "Pedido gerado pelo Sistema";

            List<string> Cc = new List<string>();
            
            bool dinamico = false;


            // The factory is asked for a non-dynamic repository, yet the layout step below still
            // branches on the runtime type of the returned report.
            var rep = GetRepoFactory.NewRepoRelatorio(dinamico);
            Classes.Relatorio.RelatorioBase relatorio = rep.GetRelatorio(idRelatorio);

            relatorio.SetComandoConfiguracaoGeral();

            DataSet dsRelatorio = new DataSet();
            // Constraints are off so the tables from separate commands, and the relations added
            // later without constraints, are not checked for uniqueness or foreign keys.
            dsRelatorio.EnforceConstraints = false;

            // A parameter takes the value of every list entry whose name matches its IdParametro,
            // so a later duplicate overwrites an earlier one. A parameter with no match keeps its
            // existing value, and so does a system parameter whose kind is not handled by the
            // switch.
            foreach (ParametroRelatorio pr in relatorio.ListaParametrosRelatorio)
            {
                //se for um parametro de sistema preenche com o valor apropriado
                if (pr.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {
                    switch (pr.ParametroSistema)
                    {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            pr.Valor = FrameworkMVC.Code.ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;
                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            pr.Valor = FrameworkMVC.Code.ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;
                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            // For a company-selection parameter, a match forces a single string
                            // value; with the fixed list here only ftPedido, Imprimir or
                            // exibeMargem can match.
                            foreach (string u in parametrosFinal)
                            {
                                string[] variaveisRecebidas = u.Split('=');

                                if (pr.IdParametro == variaveisRecebidas[0])
                                {
                                    pr.Valor = variaveisRecebidas[1];
                                    pr.FlagValorUnico = true;
                                    pr.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    foreach (string u in parametrosFinal)
                    {
                        // Split keeps only the text between the first and second '=' as the value,
                        // so a value containing '=' would be cut short.
                        string[] variaveisRecebidas = u.Split('=');

                        if (pr.IdParametro == variaveisRecebidas[0])
                        {
                            pr.Valor = variaveisRecebidas[1];
                        }
                    }  
                }
            }

            // The SQL for each command comes from ProcessadorRelatorioSql, built from the rules
            // and the parameters filled above. Filling must finish first, and each result set is
            // added to the same DataSet under the command's Id.
            foreach (ComandoRelatorio cr in relatorio.ListaComandosRelatorio)
            {
                ProcessadorRelatorioSql processadorRelatorioSqlFinal = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio,
                                                                                                   relatorio.ListaParametrosRelatorio, cr.Comando);

                string sql = processadorRelatorioSqlFinal.Analisar();

                FrameworkMVC.Repositorio.ExecutorConsultaSimples exec = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                exec.ExecutarDataSet(sql, cr.Id, null, dsRelatorio);
            }

            foreach (LigacaoRelatorio ligacao in relatorio.ListaLigacoesRelatorio)
            {
                List<DataColumn> colunasPai = new List<DataColumn>();
                List<DataColumn> colunasFilho = new List<DataColumn>();
                foreach (ItemLigacaoRelatorio item in ligacao.ItemsLigacao)
                {
                    // Tables are looked up by command id and columns by field name, pairing parent
                    // and child columns in ItemsLigacao order.
                    colunasPai.Add(dsRelatorio.Tables[ligacao.ComandoPai].Columns[item.CampoPai]);
                    colunasFilho.Add(dsRelatorio.Tables[ligacao.ComandoFilho].Columns[item.CampoFilho]);
                }
                // Each relation is named "ParentCommand#ChildCommand" and is created without
                // constraints.
                DataRelation rel = new DataRelation(string.Format("{0}#{1}", ligacao.ComandoPai, ligacao.ComandoFilho),
                    colunasPai.ToArray(), colunasFilho.ToArray(), false);
                dsRelatorio.Relations.Add(rel);
            }

            // Each image becomes a nullable byte-array column on ConfiguracaoRelatorio and is
            // written into that table's first row. The table must exist with at least one row,
            // otherwise the indexing fails.
            foreach (ImagemRelatorio img in relatorio.Imagens)
            {
                DataColumn dataColumn = new DataColumn(img.Nome);
                dataColumn.DataType = Type.GetType("System.Byte[]");
                dataColumn.AllowDBNull = true;
                dataColumn.Caption = img.Nome;
                dsRelatorio.Tables["ConfiguracaoRelatorio"].Columns.Add(dataColumn);
                var imgb = Convert.FromBase64String(img.Imagem64);
                dsRelatorio.Tables["ConfiguracaoRelatorio"].Rows[0][img.Nome] = imgb;
            }

            bool layoutCompilado = false;
            string xml = "";

            // An exact Relatorio type uses its layouts; any other report type is cast to
            // RelatorioDinamico. If several layouts share idLayout, the last one wins.
            // Session["XmlCompilado"] is only set when a layout matches.
            if (relatorio.GetType() == typeof(Classes.Relatorio.Relatorio))
            {
                foreach (LayoutRelatorio lr in (relatorio as Classes.Relatorio.Relatorio).LayoutsRelatorio)
                {
                    if (lr.Id == idLayout)
                    {
                        Session["XmlCompilado"] = lr.XmlCompilado;
                        xml = lr.Xml;

                        if (!String.IsNullOrEmpty(lr.XmlCompilado)) layoutCompilado = true;
                    }
                }
            }
            else
            {
                foreach (LayoutRelatorioDinamico lr in (relatorio as RelatorioDinamico).LayoutsRelatorio)
                {
                    if (lr.Id == idLayout)
                    {
                        Session["XmlCompilado"] = lr.XmlCompilado;
                        xml = lr.Xml;

                        if (!String.IsNullOrEmpty(lr.XmlCompilado)) layoutCompilado = true;
                    }
                }
            }

            XtraReport report;
            
            // When a compiled layout exists, a new CustomReportStorage is registered globally on
            // each call and loads the report by idLayout together with the data.
            if(layoutCompilado)
            {
                CustomReportStorage reportStorage = new CustomReportStorage();
                ReportStorageExtension.RegisterExtensionGlobal(reportStorage);
                report = reportStorage.GetReport(idLayout, dsRelatorio);
            }
            else
            {
                report = new XtraReport();

                // With no layout XML, the report stays blank but is still bound to the data below.
                if (!string.IsNullOrEmpty(xml))
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(xml);
                    MemoryStream stream = new MemoryStream(byteArray);
                    report.LoadLayout(stream);
                }

                report.Name = idLayout;
                report.ScriptReferencesString = "FrameworkMVC.FuncoesRelatorio.dll";
                // The stored schema is cleared so the report binds to the freshly built DataSet.
                report.DataSourceSchema = null;
                report.DataSource = dsRelatorio;
            }

            RelatorioDto relatorioDtoAgenda = RelatorioDto.GetDto(relatorio);

            ViewData["Report"] = report;

            // The random number, from 0 to 99998, keys both the "ds" and "report" session entries
            // and the PDF file name, so two reports in one session can receive the same key.
            Random rnd = new Random();
            string numberExibicao = Convert.ToString(rnd.Next(99999));

            ViewBag.IdSessionReport = numberExibicao;
            Session["ds" + ViewBag.IdSessionReport] = dsRelatorio;
            ViewBag.DataSet = dsRelatorio;

            Session[("report" + numberExibicao)] = report;
            Session["idRelatorio"] = relatorioDtoAgenda.Id;
            Session["idLayout"] = idLayout;
            ViewBag.Assunto = assunto;
            ViewBag.CorpoEmail = corpoEmail;
            ViewBag.Destinatarios = Cc;

            // For direct printing, the report is exported to Temp\PDPf<number>.pdf under the
            // application base directory. An existing file with that name is deleted first, and
            // the path is saved in session for the PDF view.
            if (imprimirPedidoDireto == true)
            {
                String baseDir = System.AppDomain.CurrentDomain.BaseDirectory;

                String diretorioTemporario = Path.Combine(baseDir, "Temp");

                String caminhoRelatorioPDF = Path.Combine(diretorioTemporario, "PDPf" + numberExibicao + ".pdf");

                if (System.IO.File.Exists(caminhoRelatorioPDF))
                {
                    System.IO.File.Delete(caminhoRelatorioPDF);
                }

                report.ExportToPdf(caminhoRelatorioPDF);

                Session["ArquivoImpressaoPDF"] = caminhoRelatorioPDF;

                return View("GeraRelatorioPDF", report);
            }
            else
            {
                return View("GeraRelatorio", report);
            }
        }
    }
}
