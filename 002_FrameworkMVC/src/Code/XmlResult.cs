/*
 * Serializes the action's Data to XML under a root named "ListaObjetos" and sends it as a text/xml
 * file download. The file name comes from the data: for a List<ObjetoBase> holding one item, that
 * item's Id or group-command pair; for any other count, "lista"; for other types, empty; then a
 * timestamp.
 */
using System.Web.Mvc;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Code
{
    public class XmlResult<T> : ActionResult
    {
        private T dados;

        /// <summary>
        /// Built once per closed type T and shared by every instance, so each result for a given T
        /// uses the same root name.
        /// </summary>
        private static readonly XmlSerializer serializerCache = new XmlSerializer(typeof(T), new XmlRootAttribute("ListaObjetos"));
        
        public T Data
        {
            // Only ExecuteResult reads the value.
            private get => dados;
            set => dados = value;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var completeStringXML = string.Empty;
            var httpContext = context.HttpContext;

            // Buffering plus Clear drops anything already queued, so the XML is the whole body.
            httpContext.Response.Buffer = true;
            httpContext.Response.Clear();

            var objeto = (Data as List<ObjetoBase>)?.FirstOrDefault();
            var nome = string.Empty;

            // An empty list has Count 0, so it is also named "lista".
            if (Data as List<ObjetoBase> != null)
            {
                if ((Data as List<ObjetoBase>).Count == 1)
                {
                    if (objeto is IFormulario)
                        nome = (objeto as IFormulario).Id;
                    else if (objeto is FrameworkMVC.Classes.Menu)
                        nome = (objeto as FrameworkMVC.Classes.Menu).Id;
                    else if (objeto is FrameworkMVC.Classes.ComandoServer.ComandoServer)
                        nome = $"{(objeto as FrameworkMVC.Classes.ComandoServer.ComandoServer).GrupoComando}-{(objeto as FrameworkMVC.Classes.ComandoServer.ComandoServer).NomeComando}";
                }
                else
                    nome = "lista";
            }

            // "hh" is a 12-hour clock without AM/PM, so 14:05:09 gives "020509".
            var nomeArquivo = $"{nome}_{DateTime.Now.ToString("dd-MM-yyyy-hhmmss")}{".xml"}";

            // cabeçalho do xml
            httpContext.Response.AddHeader("content-disposition", $"attachment; filename={nomeArquivo}");
            httpContext.Response.ContentType = "text/xml"; // mime-type

            // gerar o xml

            using (StringWriter sww = new ExtentedStringWriter(new StringBuilder(), Encoding.UTF8))
            {
                var serializer = serializerCache;
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix keeps xsi and xsd declarations off the root element.
                ns.Add("", "");

                serializer.Serialize(sww, Data, ns);
                httpContext.Response.Write(sww);
            }
        }
    }
}
