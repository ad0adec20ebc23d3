/*
 * Helpers for MVC output. ExtentedStringWriter is a StringWriter that reports an encoding chosen
 * by the caller, and PdfResult and TextResult are action results that send a stream's bytes as an
 * inline file named NomeArquivo plus ".pdf" or ".txt". Both results follow the same steps: buffer
 * and clear the response, set headers, then write the data if there is any.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Mvc;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace FrameworkMVC.UtilsEspecificos
{
    public sealed class ExtentedStringWriter : StringWriter
    {
        private readonly Encoding stringWriterEncoding;
        public ExtentedStringWriter(StringBuilder builder, Encoding desiredEncoding)
            : base(builder)
        {
            stringWriterEncoding = desiredEncoding;
        }
        /// <summary>
        /// StringWriter otherwise reports UTF-16; consumers that ask the writer for its encoding,
        /// such as XmlWriter when it writes the XML declaration, get desiredEncoding instead, while
        /// the characters still go into the StringBuilder.
        /// </summary>
        public override Encoding Encoding
        {
            get { return stringWriterEncoding; }
        }
    }
    #region Class PdfResult

    public class PdfResult : ActionResult
    {
        #region Propriedades

        public Stream Data { private get; set; }

        public string NomeArquivo { private get; set; }

        #endregion

        #region Metodos



        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext;
            // Buffering and clearing discard output already queued, so only these headers and
            // bytes are sent.
            response.Response.Buffer = true;
            response.Response.Clear();

            string nomeArquivo = NomeArquivo;
            string arquivo = string.Format("{0}{1}", nomeArquivo, ".pdf");
            response.Response.AddHeader("Content-Disposition", "inline; filename=" + arquivo);

            response.Response.ContentType = "application/pdf";

            if (Data != null)
            {
                // Reads Data.Length bytes starting at the stream's current position, so the stream
                // should be rewound first; when Data is null only the headers go out.
                var bytes = new byte[Data.Length];
                Data.Read(bytes, 0, bytes.Length);
                response.Response.BinaryWrite(bytes);
            }
        }

        #endregion
    }
    #endregion

    #region Class TextResult

    public class TextResult : ActionResult
    {
        #region Propriedades

        public Stream Data { private get; set; }

        public string NomeArquivo { private get; set; }

        #endregion

        #region Metodos

        /// <summary>
        /// Same steps as PdfResult, with a ".txt" name and text/plain content type.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext;
            response.Response.Buffer = true;
            response.Response.Clear();

            string nomeArquivo = NomeArquivo;
            string arquivo = string.Format("{0}{1}", nomeArquivo, ".txt");
            response.Response.AddHeader("Content-Disposition", "inline; filename=" + arquivo);

            response.Response.ContentType = "text/plain";

            if (Data != null)
            {
                var bytes = new byte[Data.Length];
                Data.Read(bytes, 0, bytes.Length);
                response.Response.BinaryWrite(bytes);
            }
        }

        #endregion
    }
    #endregion

}
