/*
 * Handles report-layout actions for the report controller: copying a layout into another report,
 * saving a layout's filters, client-side raw printing, emailing an exported report, and exporting
 * reports with their layouts to an XML file. Report and layout lookups go through a RepoRelatorio
 * obtained for the regular or the dynamic report kind. Each lookup then branches on whether the
 * loaded object's runtime type is exactly Relatorio, or else treats it as RelatorioDinamico. The
 * email action depends on an XtraReport and on report and layout ids that other actions left in
 * the session. The print-script methods each return a WebClientPrint script that points at a
 * ComandoServer action by absolute URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using System.Text;
using System.Xml;
using DevExpress.Web.Mvc;
using DevExpress.Web.ASPxPivotGrid;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Repositorio;
using System.IO;
using System.Net.Mail;
using FrameworkMVC.Models;
using System.Data;
using System.Web;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using FluentNHibernate.Utils;
using Microsoft.SqlServer.Server;
using Neodynamic.SDK.Web;
using NHibernate.Loader.Custom;
using NHibernate.Mapping;
using NHibernate.Util;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        /// <summary>
        /// Copies one layout of a report into a destination report under a new id and title, saves
        /// the destination, then replicates user rights from the old layout to the new one. The
        /// result is returned as a JSON ConfirmResult.
        /// </summary>
        [HttpPost]
        public JsonResult SaveLayoutRelatorioCopia(string idRelatorio, string idLayout, string idRelatorioDestino, string tituloNovoLayout, string idNovoLayout, bool dinamico)
        {
            // The dinamico flag picks the repository, so the source and destination reports are
            // both read through the same kind of repository.
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // idNovoLayout is replaced by whatever GeraIdRelatorio returns for it with this
            // repository, before the new layout or the compiled-XML replacement uses it.
            idNovoLayout = GeraIdRelatorio(idNovoLayout, repo);
            ConfirmResult confirmResult = new ConfirmResult();
            RelatorioBase relatorio = repo.GetRelatorio(idRelatorio);

            // The message puts the id inside <b> markup, so the id is HTML-encoded before it is
            // formatted in.
            IxviniaWebException.LancarSeNulo(relatorio, String.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");

            // Only an object whose runtime type is exactly Relatorio takes the first branch; any
            // other type is treated as RelatorioDinamico. The cast to LayoutRelatorioBase gives
            // both arms of the conditional one type, and FirstOrDefault yields null when no layout
            // has the id.
            LayoutRelatorioBase layoutOriginal = (relatorio.GetType() == typeof(Relatorio))
                ? (LayoutRelatorioBase)(relatorio as Relatorio).LayoutsRelatorio.FirstOrDefault(d => d.Id == idLayout)
                : (relatorio as RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(d => d.Id == idLayout);

            IxviniaWebException.LancarSeNulo(layoutOriginal, String.Format("O layout: <b>{0}</b> não foi encontrado", idLayout), layoutOriginal, "");

            var relatorioDestino = repo.GetRelatorio(idRelatorioDestino);
            IxviniaWebException.LancarSeNulo(relatorioDestino, String.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(idRelatorioDestino)), relatorioDestino, "");

            // The concrete layout type follows the source report's type, and the AddLayout
            // dispatch below casts the destination to that same kind.
            LayoutRelatorioBase novoLayout;
            if (relatorio.GetType() == typeof(Relatorio))
                novoLayout = new LayoutRelatorio();
            else
                novoLayout = new LayoutRelatorioDinamico();


            novoLayout.Id = idNovoLayout;
            novoLayout.ListaFiltrosRelatorio = layoutOriginal.ListaFiltrosRelatorio;
            novoLayout.TipoRelatorio = layoutOriginal.TipoRelatorio;
            novoLayout.TipoSaidaRelatorio = layoutOriginal.TipoSaidaRelatorio;
            novoLayout.Titulo = tituloNovoLayout;
            novoLayout.Xml = layoutOriginal.Xml;
            novoLayout.XmlFiltros = layoutOriginal.XmlFiltros;
            // Every occurrence of the old layout id in the compiled XML becomes the new id; for
            // example, with ids "L1" and "L2", text containing "L1" ends up containing "L2". The
            // null-conditional operator leaves the result null when the source layout has no
            // compiled XML.
            novoLayout.XmlCompilado = layoutOriginal.XmlCompilado?.Replace(idLayout, idNovoLayout);
            novoLayout.QtdLinhas = layoutOriginal.QtdLinhas;
            novoLayout.QtdColunas = layoutOriginal.QtdColunas;

            // The destination report is cast by the source report's type, matching the concrete
            // layout type created above.
            if (relatorio.GetType() == typeof(Relatorio))
            {
                (relatorioDestino as Relatorio).AddLayout((LayoutRelatorio)novoLayout);
            }
            else
            {
                (relatorioDestino as RelatorioDinamico).AddLayout((LayoutRelatorioDinamico)novoLayout);
            }

            repo.SaveRelatorio(relatorioDestino);
            confirmResult.Sucesso = true;
            confirmResult.Mensagem = String.Format("Registro gravado com sucesso");
            // Rights replication runs after the destination has been saved, and it takes both the
            // source and the destination report and layout ids.
            var resultReplicacaoDireitos = repo.ReplicarDireitosUsuario(idRelatorio, idLayout, idRelatorioDestino, idNovoLayout);

            return Json(confirmResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Applies the filter list submitted for one layout in the DTO to the stored layout with
        /// the same id, then saves the report.
        /// </summary>
        [HttpPost]
        public JsonResult SaveFiltroLayout(RelatorioModel.RelatorioDto relatorioDto, string idLayout, bool dinamico)
        {
            ConfirmResult confirmResult = new ConfirmResult();
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            RelatorioBase relatorio = repo.GetRelatorio(relatorioDto.Id);

            IxviniaWebException.LancarSeNulo(relatorio, String.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(relatorioDto.Id)), relatorio, "");

            // listaFiltro stays null when the DTO has no layout with idLayout. When several DTO
            // layouts share that id, the last one wins.
            List<FiltroRelatorio> listaFiltro = null;
            foreach (var layoutDto in relatorioDto.ListaLayoutsRelatorio)
            {
                if (layoutDto.Id == idLayout)
                {
                    listaFiltro = layoutDto.ListaFiltrosRelatorio;
                }
            }

            // Uses the same exact-type dispatch as the copy action. The matching layout receives
            // the whole submitted list through AddFiltro.
            if (relatorio.GetType() == typeof(Relatorio))
            {
                foreach (LayoutRelatorio layout in (relatorio as Relatorio).LayoutsRelatorio)
                {
                    if(layout.Id == idLayout)
                    {
                        if(listaFiltro != null)
                            layout.AddFiltro(listaFiltro);
                    }
                }
            }
            else
            {
                foreach (LayoutRelatorioDinamico layout in (relatorio as RelatorioDinamico).LayoutsRelatorio)
                {
                    if (layout.Id == idLayout)
                    {
                        if (listaFiltro != null)
                            layout.AddFiltro(listaFiltro);
                    }
                }
            }

            // The report is saved whether or not any layout matched or received filters.
            repo.SaveRelatorio(relatorio);
            confirmResult.Sucesso = true;
            confirmResult.Mensagem = String.Format("Registro gravado com sucesso");
            return Json(confirmResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a fixed block of printer command text, stores it in the session under
        /// "ImpressaoZebraSessao", and renders the default view.
        /// </summary>
        public ActionResult ZebraTest()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("N");
            s.AppendLine("A50,0,0,1,1,1,N,\"EXAMPLE 1\"");
            s.AppendLine("A50,200,0,5,1,1,N,\"EXAMPLE 2\"");
            s.AppendLine("P1");
            System.Web.HttpContext.Current.Session["ImpressaoZebraSessao"] = s.ToString();
            return View();
        }

        /// <summary>
        /// Sends a fixed block of printer command text to a printer installed on the client, using
        /// a WebClientPrint ClientPrintJob that is written straight into the current response.
        /// </summary>
        public void ImpressaoRawPrinter(string printerName, string sessionKey)
        {
            // The printer name arrives URL-encoded and must be decoded before it is used to name
            // the installed printer.
            printerName = System.Web.HttpUtility.UrlDecode(printerName);
            // An empty or null sessionKey aborts the call before any job is built. GetFrame(1)
            // attaches the stack frame of this method's caller.
            if (String.IsNullOrEmpty(sessionKey))
            {
                throw new IxviniaWebException("sessionKey deve ser informada para impressão", new StackTrace().GetFrame(1));
            }
            
            var cpj = new ClientPrintJob
            {
                ClientPrinter = new InstalledPrinter(printerName)
            };

            // The command text is the same as the one ZebraTest stores in the session.
            StringBuilder s = new StringBuilder();
            s.AppendLine("N");
            s.AppendLine("A50,0,0,1,1,1,N,\"EXAMPLE 1\"");
            s.AppendLine("A50,200,0,5,1,1,N,\"EXAMPLE 2\"");
            s.AppendLine("P1");
            cpj.PrinterCommands = s.ToString();
            // The method returns void, so the job that SendToClient writes into the response is
            // the whole reply.
            cpj.SendToClient(System.Web.HttpContext.Current.Response);
        }

        /// <summary>
        /// Returns the WebClientPrint script that points at ComandoServer.ImpressaoEtiqueta.
        /// Passing Request.Url.Scheme makes Url.Action build an absolute URL, and UrlDecode undoes
        /// the encoding Url.Action applied before the URL goes into the script.
        /// </summary>
        public string GetSriptImpressao()
        {
            var script = 
                Neodynamic.SDK.Web.WebClientPrint.CreateScript(
                    HttpUtility.UrlDecode(
                        Url.Action("ImpressaoEtiqueta", "ComandoServer", null, Request.Url.Scheme)
                    ) 
                );
            return script;

        }

        /// <summary>
        /// Follows the same pattern as GetSriptImpressao, but targets
        /// ComandoServer.ImpressaoRelatorioMatricial.
        /// </summary>
        public string GetSriptImpressaoRelatorioMatricial()
        {
            var script = 
                Neodynamic.SDK.Web.WebClientPrint.CreateScript(
                    HttpUtility.UrlDecode(
                        Url.Action("ImpressaoRelatorioMatricial", "ComandoServer", null, Request.Url.Scheme)
                    )
                );
            return script;
        }

        /// <summary>
        /// Follows the same pattern, but targets ComandoServer.ImpressaoRelatorioPDF.
        /// </summary>
        public string GetScriptImpressaoRelatorioPDF()
        {
            var script =
                Neodynamic.SDK.Web.WebClientPrint.CreateScript(
                    HttpUtility.UrlDecode(
                        Url.Action("ImpressaoRelatorioPDF", "ComandoServer", null, Request.Url.Scheme)
                    )
                );
            return script;
        }

        /// <summary>
        /// Exports the report held in the session to the format named by tipoExportacao, attaches
        /// it to a message, and sends it through the current user's SMTP settings. Success is
        /// reported as a JSON ConfirmResult.
        /// </summary>
        public JsonResult EnviarRelatorioEmail(string tipoExportacao, string assunto, string corpoEmail, List<string> emailPara, string idSessao)
        {

            // Sender address, server, login and password are all required. If any is empty the
            // call throws before anything is exported.
            if (string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.Email) ||
                string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.ServidorEmail) ||
                string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.AutentUsuario) ||
                string.IsNullOrEmpty(ConfigurationApplication.UsuarioAtual.AutentSenha))
            {
                throw new IxviniaWebException("Os dados de email do usuário não estão configurados. É necessário a configuração dos mesmos para que possam ser enviados emails pelo aplicativo.", new StackTrace().GetFrame(1));
            }
            
            // The report is read from the session key "report" plus idSessao; for example,
            // idSessao "7" reads "report7".
            var report = (XtraReport)Session["report" + idSessao];

            var ms = new MemoryStream();

            // The attachment name is built from the ids in the session; for example, idRelatorio
            // "R1" and idLayout "L2" exported as PDF give "R1_L2.pdf".
            object idRelatorio = Session["idRelatorio"];
            object idLayout = Session["idLayout"];
            Attachment at = null;
            // A null value or the literal text "undefined" falls through to the PDF export in the
            // else branch. Any other unrecognized value matches no branch and leaves the
            // attachment null.
            if (tipoExportacao != null && tipoExportacao != "undefined")
            {
                if (tipoExportacao == "Pdf")
                {
                    report.ExportToPdf(ms);
                    // Each export leaves the stream position at the end of the written data.
                    // Seeking back to the start lets the Attachment read the whole file.
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".pdf", "application/pdf");

                }
                else if (tipoExportacao == "Xls")
                {
                    report.ExportToXls(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".xls", "application/vnd.ms-excel");

                }
                else if (tipoExportacao == "Xlsx")
                {
                    var options = new XlsxExportOptions();
                    // SingleFile mode puts the entire report into one workbook file.
                    options.ExportMode = XlsxExportMode.SingleFile;
                    report.ExportToXlsx(ms, options);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".xlsx", "application/x-msexcel");
                }
                else if (tipoExportacao == "Rtf")
                {
                    report.ExportToRtf(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".rtf", "application/msword");
                }
                else if (tipoExportacao == "Mht")
                {
                    report.ExportToMht(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".mht", "application/octet-stream");
                }
                else if (tipoExportacao == "Html")
                {
                    report.ExportToHtml(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".html", "text/HTML");
                }
                else if (tipoExportacao == "Texto")
                {
                    report.ExportToText(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".txt", "text/plain");
                }
                else if (tipoExportacao == "Csv")
                {
                    report.ExportToCsv(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".csv", "text/csv");
                }
                else if (tipoExportacao == "Imagem")
                {
                    report.ExportToImage(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    at = new Attachment(ms, idRelatorio + "_" + idLayout + ".png", "image/png");
                }
            }
            else
            {
                report.ExportToPdf(ms);
                ms.Seek(0, SeekOrigin.Begin);
                at = new Attachment(ms, idRelatorio + "_" + idLayout + ".pdf", "application/pdf");
            }

            var message = new MailMessage();
            message.Attachments.Add(at);
            message.From = new MailAddress(ConfigurationApplication.UsuarioAtual.Email, ConfigurationApplication.UsuarioAtual.Nome);
            message.ReplyTo = new MailAddress(ConfigurationApplication.UsuarioAtual.Email, ConfigurationApplication.UsuarioAtual.Nome);
            // emailPara must not be null, and each entry is added as a separate To recipient.
            foreach (var email in emailPara)
            {
                message.To.Add(email);
            }
            // When the user's flag is set, the sender receives a blind copy of the message.
            if (ConfigurationApplication.UsuarioAtual.FlagReceberCopiaEmail)
                message.Bcc.Add(new MailAddress(ConfigurationApplication.UsuarioAtual.Email, ConfigurationApplication.UsuarioAtual.Nome));
            // When the user's flag is set, this header asks the recipient's client to send a read
            // notification to the user's address.
            if (ConfigurationApplication.UsuarioAtual.FlagConfirmacaoLeitura)
                message.Headers.Add("Disposition-Notification-To", ConfigurationApplication.UsuarioAtual.Email);
            message.Priority = MailPriority.Normal;
            message.IsBodyHtml = true;
            // Subject and body are both encoded as ISO-8859-1.
            message.SubjectEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            message.BodyEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            message.Subject = assunto;
            message.Body = corpoEmail;

            // The SMTP client takes its server, credentials, port and SSL setting from the current
            // user's configuration.
            var client = new SmtpClient(ConfigurationApplication.UsuarioAtual.ServidorEmail)
            {
                Credentials = new System.Net.NetworkCredential(ConfigurationApplication.UsuarioAtual.AutentUsuario, ConfigurationApplication.UsuarioAtual.AutentSenha),
                Port = ConfigurationApplication.UsuarioAtual.PortaEmail,
                EnableSsl = ConfigurationApplication.UsuarioAtual.FlagCriptografiaSSL
            };
            // The attachment reads from the memory stream while the message is sent, so the stream
            // is closed only after the synchronous Send returns.
            client.Send(message);
            ms.Close();
            ms.Flush();
            ConfirmResult confirmResult = new ConfirmResult {Sucesso = true, Mensagem = String.Format("Relatório enviado por E-mail com sucesso.")};
            return Json(confirmResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Writes the requested reports and layouts as one XML download. dados is a comma-separated
        /// list of "idRelatorio;idLayout" items; for example, "R1;L1,R1;L2,R2;" yields report R1
        /// with layouts L1 and L2, then R2 with no layout.
        /// </summary>
        public FileResult ExportarRelatorios(string dados, bool dinamico)
        {
            // Each item must contain a semicolon, because index 1 is read after splitting on it.
            var splitDados = dados.Split(',');
            string relatorioId = "";
            RelatorioBase relatorio = null;
            var writer = new Utf8StringWriter();
            var xmlWriter = new XmlTextWriter(writer);
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("relatorios");
            foreach (var item in splitDados)
            {
                var splitItem = item.Split(';');
                var idRelatorio = splitItem[0];
                var idLayout = splitItem[1];


                // A new relatorio element starts only when the id differs from the previous
                // item's. Items for the same report must therefore be adjacent to share an
                // element.
                if (relatorioId != idRelatorio)
                {
                    // The previous relatorio element is closed only if one was actually opened,
                    // that is, if the previous report was found.
                    if (relatorioId != "" && relatorio != null)
                    {
                        xmlWriter.WriteEndElement();
                    }

                    var repoFactory = new RepoFactory(dinamico);
                    // When the report is not found, no element is written for it. Its layouts are
                    // also skipped, because relatorio stays null until the id changes.
                    relatorio = repoFactory.NewRepoRelatorio(dinamico).GetRelatorio(idRelatorio);
                    relatorioId = idRelatorio;
                    if (relatorio != null)
                    {

                        xmlWriter.WriteStartElement("relatorio");
                        xmlWriter.WriteAttributeString("id", relatorio.Id);
                        xmlWriter.WriteElementString("id", relatorio.Id);
                        xmlWriter.WriteElementString("Titulo", relatorio.Titulo);
                        if(!string.IsNullOrEmpty(relatorio.XmlParametros))
                            xmlWriter.WriteElementString("XmlParametros",relatorio.XmlParametros.Replace("+", "/*IxviniaAdd*/") ?? "");
                        if(!string.IsNullOrEmpty(relatorio.XmlRegras))
                            xmlWriter.WriteElementString("XmlRegras",relatorio.XmlRegras.Replace("+", "/*IxviniaAdd*/") ?? "");
                        if(!string.IsNullOrEmpty(relatorio.XmlComandos))
                            xmlWriter.WriteElementString("XmlComandos",relatorio.XmlComandos.Replace("+", "/*IxviniaAdd*/") ?? "");
                        if(!string.IsNullOrEmpty(relatorio.XsdComandos))
                            xmlWriter.WriteElementString("XsdComandos",relatorio.XsdComandos.Replace("+", "/*IxviniaAdd*/") ?? "");
                        if(!string.IsNullOrEmpty(relatorio.XmlRelacionamentos))
                            xmlWriter.WriteElementString("XmlRelacionamentos",relatorio.XmlRelacionamentos ?? "");

                    }

                }


                // Items with an empty layout part only make sure their report element exists. A
                // layout element is nested inside the current relatorio element.
                if (!String.IsNullOrEmpty(idLayout))
                {
                    if (relatorio != null)
                    {
                        LayoutRelatorioBase layout = null;
                        if (relatorio.GetType() == typeof (Relatorio))
                        {
                            layout = (relatorio as Relatorio).LayoutsRelatorio.FirstOrDefault(d => d.Id == idLayout);
                        }
                        else
                        {
                            layout = (relatorio as RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(d => d.Id == idLayout);
                        }

                        if (layout != null)
                        {
                            // Only Xml and XmlCompilado get the "+" marker replacement. XmlFiltros
                            // and Help are always written, as empty text when null.
                            xmlWriter.WriteStartElement("layout");
                            xmlWriter.WriteAttributeString("id", layout.Id);
                            xmlWriter.WriteElementString("layoutId", layout.Id);
                            xmlWriter.WriteElementString("relatorioId", relatorio.Id);
                            xmlWriter.WriteElementString("TituloLayout", layout.Titulo);
                            if (!string.IsNullOrEmpty(layout.Xml))
                                xmlWriter.WriteElementString("Xml", layout.Xml.Replace("+", "/*IxviniaAdd*/") ?? "");
                            xmlWriter.WriteElementString("TipoSaidaRelatorio", layout.TipoSaidaRelatorio);
                            xmlWriter.WriteElementString("TipoRelatorio", Convert.ToString(layout.TipoRelatorio));
                            xmlWriter.WriteElementString("XmlFiltros", layout.XmlFiltros ?? "");
                            if (!string.IsNullOrEmpty(layout.XmlCompilado))
                                xmlWriter.WriteElementString("XmlCompilado",layout.XmlCompilado.Replace("+", "/*IxviniaAdd*/") ?? "");
                            xmlWriter.WriteElementString("Help", layout.Help ?? "");
                            xmlWriter.WriteEndElement();
                        }
                    }

                }
            }

            // WriteEndElement closes the innermost open element, and WriteEndDocument closes any
            // that are still open.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            xmlWriter.Close();

            // The written text is encoded as UTF-8 bytes and returned as the download
            // "exportacao_relatorios.xml" with the text/xml content type.
            var content = writer.ToString();
            var byteArray = Encoding.UTF8.GetBytes(content);

            var file = new FileContentResult(byteArray, "text/xml");
            file.FileDownloadName = "exportacao_relatorios.xml";
            return file;
        }
    }

}
