/*
 * Sends the same text/xml output as XmlInlineResult, but the attachment disposition asks the
 * browser to download the file instead of showing it.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Text;
namespace FrameworkMVC.UtilsEspecificos
{
    public class XmlResult : ActionResult
    {
        /// <summary>
        /// The getters are private, so callers can only assign these values, which are read during
        /// ExecuteResult.
        /// </summary>
        public string Data { private get; set; }
        public string NomeArquivo { private get; set; }

        public override void ExecuteResult(ControllerContext context)
        {

            var httpContext = context.HttpContext;
            // Buffering plus Clear discards any earlier output before the XML is written.
            httpContext.Response.Buffer = true;
            httpContext.Response.Clear();
            var nomearquivo = NomeArquivo;
            // For example, "123" becomes "123-nfe.xml", and a null name gives "-nfe.xml".
            var retorno = string.Format("{0}-nfe{1}", nomearquivo, ".xml");

            httpContext.Response.AddHeader("content-disposition", "attachment; filename=" + retorno);
            httpContext.Response.ContentType = "text/xml";

            using (StringWriter w = new ExtentedStringWriter(new StringBuilder(), Encoding.UTF8))
            {
                w.Write(this.Data);
                httpContext.Response.Write(w);
            }
        }
    }
}
