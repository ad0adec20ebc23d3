/*
 * Sends a string as a text/xml response with an inline disposition, so a browser may display it
 * instead of downloading it, under a filename ending in "-nfe.xml".
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Text;
namespace FrameworkMVC.UtilsEspecificos
{
    public class XmlInlineResult : ActionResult
    {
        public string Data { get; set; }
        public string NomeArquivo { get; set; }
 
        public override void ExecuteResult(ControllerContext context)
        {
 
            var httpContext = context.HttpContext;
            httpContext.Response.Buffer = true;
            httpContext.Response.Clear();
            // NomeArquivo "123" yields "123-nfe.xml".
            var retorno = string.Format("{0}-nfe{1}", this.NomeArquivo, ".xml");
 
            httpContext.Response.AddHeader("content-disposition", "inline; filename=" + retorno);
            httpContext.Response.ContentType = "text/xml";
 
            using (StringWriter w = new ExtentedStringWriter(new StringBuilder(), Encoding.UTF8))
            {
                w.Write(this.Data);
                // The writer object itself is passed, so the response receives its ToString
                // result, which is the text written to it.
                httpContext.Response.Write(w);
            }
        }
    }
}
