/*
 * Exposes server-side commands to browser pages as MVC actions. Each action looks up a command by
 * group and name, builds an executor for it, and runs it as a non-query or a select, or uses its
 * rows as mail settings. Write actions open, commit and roll back a transaction only when the
 * executor's transaction flag is set, and they rethrow failures. Other actions keep page values in
 * the session under a prefix, send HTML e-mail, and drive client-side printing.
 * SetComandosImpressao must run first: it parks rows in application state under the session id,
 * and the label action later reads them back by that id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;
using System.Text;
using System.Data;
using FrameworkMVC.Models;
using FrameworkMVC.Code;
using System.Collections;
using System.Net;
using System.Dynamic;
using System.Web.Script.Serialization;
using FrameworkMVC.Repositorio;
using System.Data.OleDb;
using System.Web.Hosting;
using System.Xml.Serialization;
using FrameworkMVC.Classes.ComandoServer;
using Neodynamic.SDK.Web;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;



namespace FrameworkMVC.Controllers
{    
    public class ComandoServerController : BaseController
    {

        /// <summary>
        /// Loads the command definition by group and name, then lets the factory build an executor
        /// for it. Each action calls this once and uses the returned instance for every step, so a
        /// transaction begun on it is committed or rolled back on that same instance.
        /// </summary>
        private ExecutorComandoBase GetExecutor(string grupoComando, string nomeComando)
        {
            var RepoComandosServer = new RepoFactory().NewRepoMetodosServer();
            var metodoServer = RepoComandosServer.GetComando(grupoComando, nomeComando);
            var Executor = new ExecutorFactory().NewExecutorComandoServer(metodoServer);
            return Executor;
        }


        [HttpPost]
        public int ExecutarMetodoFormulario(string grupoComando, string nomeComando, string[] parametros)
        {
            // Returns the row count from ExecuteNonQuery. When the transaction flag is off, the
            // command runs with no begin or commit around it.
            var Executor = GetExecutor(grupoComando, nomeComando);
            try
            {
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.BeginTransaction();
                }
                int qtdeRegistrosAfetados = Executor.ExecuteNonQuery(parametros);
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.CommitTransaction();
                }
                return qtdeRegistrosAfetados;
            }
            catch (Exception e)
            {
                // The rollback is guarded by the same flag, because no transaction was begun
                // otherwise. The bare throw that follows keeps the original stack trace, so the
                // client gets an error response instead of a count.
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.RollbackTransaction();
                }
                throw;
            }
        }

        [HttpPost]
        public void ProcessarGravarLog(string grupoComando, string nomeComando, string[] parametros, int idLog)
        {
            // Hands the parameters and the log id straight to the executor. This action handles no
            // transaction and returns nothing.
            var Executor = GetExecutor(grupoComando, nomeComando);
            Executor.ProcessarLog(parametros, idLog);
        }

        [HttpPost]
        public String ExcluirRegistros(string grupoComando, string nomeComando, string[] parametros)
        {
            // Follows the same begin, execute and commit path as ExecutarMetodoFormulario but
            // wraps the count in a message. For example, 3 affected rows give "Quantidade de
            // Registros excluídos: 3".
            var Executor = GetExecutor(grupoComando, nomeComando);
            try
            {
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.BeginTransaction();
                }
                int qtdeRegistrosAfetados = Executor.ExecuteNonQuery(parametros);
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.CommitTransaction();
                }
                return "Quantidade de Registros excluídos: " + qtdeRegistrosAfetados;
            }
            catch (Exception e)
            {
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.RollbackTransaction();
                }
                throw;
            }            
        }

        [HttpPost]
        public Boolean VerificarExiste(string grupoComando, string nomeComando, string[] parametros)
        {
            // Returns true as soon as the select yields at least one row. No column values are
            // examined.
            var Executor = GetExecutor(grupoComando, nomeComando);
            var iTabela = Executor.ExecuteSelect(parametros);
            return iTabela.Rows.Count > 0;
            
        }

        /// <summary>
        /// Has no HttpPost attribute and allows GET, so pages can call it with a plain query
        /// string. The DataTable is converted by ConvertToJson before it is serialized.
        /// </summary>
        public JsonResult ExecutarSelect(string grupoComando, string nomeComando, string[] parametros)
        {
            var Executor = GetExecutor(grupoComando, nomeComando);

            var iTabela = Executor.ExecuteSelect(parametros);

            return Json(ConvertToJson(iTabela), JsonRequestBehavior.AllowGet);
        }


        [HttpPost]
        public JsonResult FormSubmit(string grupoComando, string nomeComando, FormCollection formCollection, IEnumerable<HttpPostedFileBase> arquivos)
        {
            // Flattens every form field into a "key=value" string in AllKeys order. For example,
            // fields nome=Ana and id=7 become ["nome=Ana", "id=7"]. A key with several values
            // yields its values joined by commas, as NameValueCollection does.
            var parametros = new List<string>();

            foreach (var key in formCollection.AllKeys)
            {
                parametros.Add(string.Format("{0}={1}", key, formCollection[key]));
            }

            return ExecutarSelect(grupoComando, nomeComando, parametros.ToArray());
        }


        // The page's variables are kept under their own prefix, apart from the values the server
        // keeps in the session (user, company, connection).
        private const string PrefixoVariavelSessao = "VariavelSessao_";

        /// <summary>
        /// Stores the value under the prefixed key and overwrites any earlier value with the same
        /// name.
        /// </summary>
        public void SetVariavelSessao(string nomeVariavel, string valor)
        {
            HttpContext.Session[PrefixoVariavelSessao + nomeVariavel] = valor;
        }
        
        /// <summary>
        /// Accepts one name, or several names separated by commas or semicolons.
        /// </summary>
        public void LimparVariavelSessao(string nomeVariavel)
        {
            //descerra as variáveis
            if (nomeVariavel.Contains(";") || nomeVariavel.Contains(","))
            {
                // Commas are turned into semicolons so one Split handles both separators. For
                // example, "a,b;;c" becomes "a;b;;c" and splits into a, b, "", c. The empty piece
                // is filtered out, so VariavelSessao_a, _b and _c are removed.
                nomeVariavel = nomeVariavel.Replace(',', ';');
                var variaveis = nomeVariavel.Split(';');
                foreach (var variavel in variaveis.Where(variavel => !string.IsNullOrEmpty(variavel)))
                {
                    HttpContext.Session.Remove(PrefixoVariavelSessao + variavel);
                }
            }
            else
                HttpContext.Session.Remove(PrefixoVariavelSessao + nomeVariavel);            
        }

        public JsonResult GetVariavelSessao(string nomeVariavel)
        {
            // An absent variable is returned as an empty string rather than null, so the page
            // always receives a string value.
            var valor = HttpContext.Session[PrefixoVariavelSessao + nomeVariavel] ;
            if (valor == null)
                return Json("", JsonRequestBehavior.AllowGet);
            return Json(valor, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]     
        public ActionResult ExecutarMetodoFormularioObjeto(string grupoComando, string nomeComando, string parametro)
        {
            // Parses parametro as a JSON array of objects, and each object becomes one
            // ExecuteNonQuery call.
            var jss = new JavaScriptSerializer();
            var Executor = GetExecutor(grupoComando, nomeComando);
            try
            {

                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.BeginTransaction();
                }

                jss.RegisterConverters(new[] { new DynamicJsonConverter() });
                // Backslashes are doubled before deserializing so they come through as literal
                // characters rather than escape sequences.
                parametro = parametro.Replace("\\", @"\\");
                dynamic obj = jss.Deserialize(parametro, typeof(object));

                List<string> parametros = new List<string>();

                var  primeiro = true;
                // cont is the number of array elements. It is compared with the 1-based counter i
                // to tell which element is the last.
                var cont = ((System.Collections.ICollection)obj).Count;
                var i = 1;
                foreach (dynamic itemkeyDict in obj)
                {
                    
                    var d = (DynamicJsonConverter.DynamicJsonObject)itemkeyDict;
                    foreach (var item in d.Dictionary)
                    {
                        parametros.Add(item.Key + "=" + item.Value);
                    }

                    // Marks the first and last call. With three objects the calls get BOF=1/EOF=0,
                    // BOF=0/EOF=0 and BOF=0/EOF=1, and a single object gets BOF=1/EOF=1.
                    parametros.Add(string.Format("BOF={0}", (primeiro) ? 1 : 0));
                    primeiro = false;
	                parametros.Add(string.Format("EOF={0}",(i < cont ? 0: 1 )));
                    i++;
                    Executor.ExecuteNonQuery(parametros.ToArray());
                    // The list is cleared after each call so one object's key=value pairs do not
                    // carry into the next call.
                    parametros.Clear();
                }
                
                Executor.CommitTransaction();


            }
            catch (Exception e)
            {
                if (Executor.FlagUtilizaTransacao)
                {
                    Executor.RollbackTransaction();
                }
                throw;
            }
            // A successful run returns an empty response body.
            return new EmptyResult();
        }

        /// <summary>
        /// Reads the whole file at the given path in a single Read call and returns its bytes as a
        /// Base64 string. FileMode.Open makes it throw when the file does not exist.
        /// </summary>
        public String GetImagemFromFile(String arquivo)
        {

            using (FileStream f1 = new FileStream(arquivo, FileMode.Open, FileAccess.Read))
            {
                var imagem = new byte[f1.Length];
                f1.Read(imagem, 0, (int)f1.Length);
                var base64 = Convert.ToBase64String(imagem);
                return base64;
            }

        }

        /// <summary>
        /// ValidateInput(false) lets htmlBody carry markup without ASP.NET request validation
        /// rejecting the request.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult EnviarEmail(string emailDe, string emailPara, string copiaOculta,string assunto, string htmlBody)
        {
            
            // Rejoins tag openings that arrive with a space after "<". For example, "< td>"
            // becomes "<td>", while "< table" and "< /table" each gain a trailing space instead.
            var htmlBody2 = htmlBody.Replace("< table", "<table ");
            htmlBody2 = htmlBody2.Replace("< tr", "<tr");
            htmlBody2 = htmlBody2.Replace("< th", "<th");
            htmlBody2 = htmlBody2.Replace("< td", "<td");
            htmlBody2 = htmlBody2.Replace("< /table", "</table ");
            htmlBody2 = htmlBody2.Replace("< /tr", "</tr");
            htmlBody2 = htmlBody2.Replace("< /th", "</th");
            htmlBody2 = htmlBody2.Replace("< /td", "</td");


            // Failures become a ConfirmResult with Sucesso=false and the error text, so the client
            // always gets JSON back rather than an HTTP error.
            ConfirmResult result = new ConfirmResult();
            try
            {

                var msg = new MailMessage();
                msg.From = new MailAddress(emailDe);
                msg.ReplyTo = new MailAddress(emailDe);
                msg.To.Add(emailPara);
                // The hidden copy is added only when copiaOculta is not empty.
                if (!string.IsNullOrEmpty(copiaOculta))
                    msg.Bcc.Add(copiaOculta);
                
                msg.Priority = MailPriority.Normal;
                msg.IsBodyHtml = true;
                msg.Subject = assunto;
                msg.Body = htmlBody2;
                // Subject and body are both encoded as ISO-8859-1.
                msg.SubjectEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
                msg.BodyEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");


                SmtpClient smtp = new SmtpClient();
                // Host, port and SSL come from the appSettings keys HostSmtp, PortaSmtp and
                // UtilizaSsl. When a key is missing, the fallbacks are a public host, 587 and
                // true. A port value that is not a number throws into the catch.
                smtp.Host = System.Configuration.ConfigurationManager.AppSettings["HostSmtp"] ?? "smtp.gmail.com";
                smtp.Credentials = new NetworkCredential("notificacoes@mail.example", "<SMTP_PASSWORD>");
                smtp.Port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["PortaSmtp"] ?? "587");
                smtp.EnableSsl = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["UtilizaSsl"] ?? "true");
                smtp.Send(msg);

                result.Sucesso = true;
                result.Mensagem = "Email enviado com sucesso";

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // The full text of the inner exception is appended to the top-level message when
                // there is one.
                var inner = e.InnerException != null ? e.InnerException.ToString() : "";

                result.Sucesso = false;
                result.Mensagem = e.Message+inner;

                return Json(result, JsonRequestBehavior.AllowGet);

            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult EnviarEmailComando(string grupoComando, string nomeComando, string[] parametrosComando, string emailDe, string emailPara, string copiaOculta, string assunto, string htmlBody)
        {
            // Applies the same tag cleanup as EnviarEmail, but the SMTP settings come from a
            // select command instead of configuration.
            var htmlBody2 = htmlBody.Replace("< table", "<table ");
            htmlBody2 = htmlBody2.Replace("< tr", "<tr");
            htmlBody2 = htmlBody2.Replace("< th", "<th");
            htmlBody2 = htmlBody2.Replace("< td", "<td");
            htmlBody2 = htmlBody2.Replace("< /table", "</table ");
            htmlBody2 = htmlBody2.Replace("< /tr", "</tr");
            htmlBody2 = htmlBody2.Replace("< /th", "</th");
            htmlBody2 = htmlBody2.Replace("< /td", "</td");

            // The select runs before the try block, so a failure there surfaces as an error
            // response rather than as Sucesso=false.
            var Executor = GetExecutor(grupoComando, nomeComando);
            var iTabela = Executor.ExecuteSelect(parametrosComando);



            ConfirmResult result = new ConfirmResult();
            try
            {
                // When the select returns no rows, nothing is sent and Sucesso=false is returned
                // with an explanatory message.
                if (iTabela.Rows.Count > 0)
                {
                    var msg = new MailMessage();
                    msg.From = new MailAddress(emailDe);
                    msg.ReplyTo = new MailAddress(emailDe);
                    
                    msg.To.Add(emailPara);
                    if (!string.IsNullOrEmpty(copiaOculta))
                        msg.Bcc.Add(copiaOculta);

                    msg.Priority = MailPriority.Normal;
                    msg.IsBodyHtml = true;
                    msg.Subject = assunto;
                    msg.Body = htmlBody2;
                    msg.SubjectEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
                    msg.BodyEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

                    SmtpClient smtp = new SmtpClient();
                    // Only the first row is used. It must have the columns host, usuario, senha,
                    // porta and utilizarSSL, and a missing or unconvertible column throws into the
                    // catch.
                    smtp.Host = Convert.ToString(iTabela.Rows[0]["host"]);
                    smtp.Credentials = new NetworkCredential(Convert.ToString(iTabela.Rows[0]["usuario"]), Convert.ToString(iTabela.Rows[0]["senha"]));
                    smtp.Port = Convert.ToInt32(iTabela.Rows[0]["porta"]);
                    smtp.EnableSsl = Convert.ToBoolean(iTabela.Rows[0]["utilizarSSL"]);
                    smtp.Send(msg);

                    result.Sucesso = true;
                    result.Mensagem = "Email enviado com sucesso";

                    return Json(result, JsonRequestBehavior.AllowGet);
                }

                result.Sucesso = false;
                result.Mensagem = "Não existem dados necessários para o envio do email";
                
                return Json(result, JsonRequestBehavior.AllowGet);
                
            }
            catch (Exception e)
            {
                
                result.Sucesso = false;
                // Unlike EnviarEmail, only the top-level message is returned here, without the
                // inner exception.
                result.Mensagem = e.Message;

                return Json(result, JsonRequestBehavior.AllowGet);

            }
        }

        

        public JsonResult SetComandosImpressao(string grupoComando, string nomeComando, string[] parametros)
        {
            // Converts each row into a dictionary from column name to value, keeping the column
            // order.
            var Executor = GetExecutor(grupoComando, nomeComando);

            var iTabela = Executor.ExecuteSelect(parametros);

            var registros = new List<Dictionary<string, object>>();

            foreach (DataRow dr in iTabela.Rows)
            {
                var dict = new Dictionary<string, object>();
                foreach (DataColumn col in iTabela.Columns)
                {
                    dict.Add(col.ColumnName, dr[col]);
                }
                registros.Add(dict);
            }

            
            var applicationState = HttpContext.Application;
            // The rows are stored in application state, which is shared by all sessions, under the
            // caller's session id. A later call from the same session replaces the earlier list.
            applicationState[Session.SessionID] = registros;


            // The session id is returned so the page can pass it back as sid to the printing
            // actions.
            return Json(Session.SessionID, JsonRequestBehavior.AllowGet);
            
        }

        public ConfirmResult ImpressaoEtiqueta(string printerName, string sid)
        {
            var result = new ConfirmResult();
            var application = HttpContext.Application;
            // Reads back the list that SetComandosImpressao stored for this sid.
            List<Dictionary<string, Object>> registros = (List<Dictionary<string, Object>>)application[sid];
            
            try
            {
                
                printerName = HttpUtility.UrlDecode(printerName);
                StringBuilder cmds = new StringBuilder();

                
                // Writes every value on its own line, row by row and column by column in
                // dictionary order, and sends the whole text as raw printer commands.
                foreach (var item in registros)
                {
                    
                    foreach(var item2 in item)
                    {
                        cmds.AppendLine(item2.Value.ToString());
                    }
                }
                
                // The job is written into the current HTTP response for the client-side print
                // service, so this action's return value is not what the printer receives.
                ClientPrintJob cpj = new ClientPrintJob();
                //Set ZPL Commands
                cpj.PrinterCommands = cmds.ToString();

                // printerName arrives URL-encoded and is decoded before use.
                cpj.ClientPrinter = new InstalledPrinter(printerName);

                //Send ZPL commands to Web Client Printing Service
                cpj.SendToClient(System.Web.HttpContext.Current.Response);

                result.Sucesso = true;
                result.Mensagem = "Etiqueta impressa com sucesso.";
                return result;
                
            }
            catch (Exception e)
            {
                // Any failure is reported as Sucesso=false with the exception message.
                result.Sucesso = false;
                result.Mensagem = e.Message;
                return result;
            }
        }


        public ConfirmResult ImpressaoRelatorioMatricial(string printerName, string sid)
        {
            var result = new ConfirmResult();
            var application = HttpContext.Application;
            // Casts the application entry for sid to a StringBuilder. It therefore needs a
            // StringBuilder stored there, not the row list that SetComandosImpressao stores.
            StringBuilder rel = (StringBuilder)application[sid];

            try
            {
                printerName = HttpUtility.UrlDecode(printerName);
                // Create a ClientPrintJob
                ClientPrintJob clientPrinterJob = new ClientPrintJob();

                //Set ZPL Commands
                
                clientPrinterJob.PrinterCommands = rel.ToString(); 
                clientPrinterJob.FormatHexValues = true;

                // The StringBuilder's full text becomes the printer commands, sent to the named
                // installed printer.
                clientPrinterJob.ClientPrinter = new InstalledPrinter(printerName);

                //Send ZPL commands to Web Client Printing Service
                clientPrinterJob.SendToClient(System.Web.HttpContext.Current.Response);

                result.Sucesso = true;
                result.Mensagem = "Relatório impresso com sucesso.";
                return result;

            }
            catch (Exception e)
            {
                result.Sucesso = false;
                result.Mensagem = e.Message;
                return result;
            }
        }

        public ConfirmResult ImpressaoRelatorioPDF(string printerName, string sid)
        {
            var result = new ConfirmResult();

            try
            {
                printerName = HttpUtility.UrlDecode(printerName);
                // The file to print is built from sid. For example, sid "abc" gives
                // BaseDirectory\Temp\PDPfabc.pdf.
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
                string path = Path.Combine(dir, "Temp");
                string filePath = Path.Combine(path, "PDPf" + sid + ".pdf");


                // The client-side copy gets a random GUID name with the same .pdf extension, so
                // separate jobs never share a file name.
                string fileNameApp = Guid.NewGuid().ToString("N") + Path.GetExtension(filePath);
                // Create a ClientPrintJob
                ClientPrintJob cpj = new ClientPrintJob();

                //Set PrintFile object: file to send
                cpj.PrintFile = new PrintFile(filePath, fileNameApp);
                // Set ClientPrinter object
                if (string.IsNullOrEmpty(printerName))
                {
                    // An empty printer name sends the job to the client's default printer instead
                    // of a named one.
                    cpj.ClientPrinter = new DefaultPrinter();
                }
                else
                {
                    cpj.ClientPrinter = new InstalledPrinter(printerName);
                }


                // As in the other print actions, the job is written to the current response, and
                // the returned ConfirmResult only reports whether that step threw.
                cpj.SendToClient(System.Web.HttpContext.Current.Response);

                result.Sucesso = true;
                result.Mensagem = "Relatório impresso com sucesso.";
                return result;
                
            }
            catch (Exception e)
            {
                result.Sucesso = false;
                result.Mensagem = e.Message;
                return result;
            }
        }

    }
}
