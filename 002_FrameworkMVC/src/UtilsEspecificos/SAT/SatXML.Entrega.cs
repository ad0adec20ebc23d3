/*
 * Builds the optional delivery-address "entrega" element by copying address fields from the model
 * into a dynamic object, cutting text fields to 60 characters, converting that object to XML and
 * reading it into the shared _xmlDoc.
 */
using CentralSAT;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using FrameworkMVC.Models;
using System.Security.Cryptography.X509Certificates;
using FrameworkMVC.Controllers;
using System.Dynamic;

namespace FrameworkMVC.UtilsEspecificos.SAT
{
    public partial class SatXML
    {
        #region Funções Geração XML

        /// <summary>
        /// Gera o bloco de informações de entrega do XML
        /// </summary>
        private XmlElement GerarElementoEntrega()
        {
            // With no delivery info the method returns null, so callers must allow for a missing
            // element.
            if (this._satModel.InfoEntrega == null)
                return null;

            InfoEntrega infoEntrega = this._satModel.InfoEntrega;

            dynamic ele = new ExpandoObject();
            ele.xLgr = Left(infoEntrega.Logradouro, 60);
            ele.nro = Left(infoEntrega.Numero, 60);
            // xCpl is added only when Complemento has text, so no empty tag is produced.
            if (!string.IsNullOrEmpty(infoEntrega.Complemento)) ele.xCpl = Left(infoEntrega.Complemento, 60);
            ele.xBairro = Left(infoEntrega.Bairro, 60);
            ele.xMun = Left(infoEntrega.NomeMunicipio, 60);
            ele.UF = infoEntrega.UF;

            XElement etag = DynamicHelper.ConvertToXml(ele, "entrega");
            // ReadNode gives a node owned by _xmlDoc, ready to append there.
            return _xmlDoc.ReadNode(etag.CreateReader()) as XmlElement;
        }
        #endregion
    }
}
