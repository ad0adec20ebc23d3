/*
 * MVC action result that sends a string as a plain-text response, shown inline under a .txt
 * filename built from NomeArquivo.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Text;

namespace FrameworkMVC.UtilsEspecificos
{
    public class TextResultStr : ActionResult
    {
        /// <summary>
        /// Callers can only set these values; ExecuteResult is the only reader.
        /// </summary>
        public string Data { private get; set; }
        public string NomeArquivo { private get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
             
            var httpContext = context.HttpContext;
            httpContext.Response.Buffer = true;
            // Clearing the buffered response drops anything written earlier, so the body holds
            // only this text.
            httpContext.Response.Clear();
            // For example, NomeArquivo "pedido" gives "pedido.txt", and a null name gives ".txt".
            var retorno = string.Format("{0}{1}", this.NomeArquivo, ".txt");

            httpContext.Response.AddHeader("Content-Disposition", "inline; filename=" + retorno);
            httpContext.Response.ContentType = "text/plain";

            using (StringWriter w = new ExtentedStringWriter(new StringBuilder(), Encoding.UTF8))
            {
                w.Write(this.Data);
                httpContext.Response.Write(w);
            }
        }
    }


}
