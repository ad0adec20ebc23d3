/*
 * Builds the NF-e delivery-location element from the note model's delivery data, taking the CNPJ
 * or CPF from the recipient. It returns null when there is no delivery data or no street. The
 * values go into an ExpandoObject, DynamicHelper turns that into an XElement, and the result is
 * read into _xmlDoc.
 */
using CentralSAT;
using FrameworkMVC.Classes;
using System.Xml;
using System.Xml.Linq;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        private XmlElement GerarElementoEntrega()
        {
            InformacoesEntrega entrega = _notaModel.InformacoesEntrega;
            if (_notaModel.InformacoesEntrega == null || string.IsNullOrEmpty(entrega.Logradouro))
                return null;

            dynamic dynEntrega = new System.Dynamic.ExpandoObject();
            // Any other TipoPessoa is written as CPF, padded to 11 digits; for example "1234"
            // becomes "00000001234".
            if (_notaModel.InformacoesDestinatario.TipoPessoa == "Juridica")
                dynEntrega.CNPJ = _notaModel.InformacoesDestinatario.NumCNPJ.PadLeft(14, '0');
            else
                dynEntrega.CPF = _notaModel.InformacoesDestinatario.NumCNPJ.PadLeft(11, '0');
            dynEntrega.xLgr = Uteis.FormataValor(entrega.Logradouro, 60);
            // An empty number is written as "s/n".
            dynEntrega.nro = string.IsNullOrEmpty(entrega.Numero) ? "s/n" : Uteis.FormataValor(entrega.Numero, 60);
            // An empty complement produces no xCpl element.
            if (!string.IsNullOrEmpty(entrega.Complemento))
                dynEntrega.xCpl = Uteis.FormataValor(entrega.Complemento, 60);
            dynEntrega.xBairro = Uteis.FormataValor(entrega.Bairro, 60);
            dynEntrega.cMun = entrega.CodMunicipio;
            dynEntrega.xMun = Uteis.FormataValor(entrega.NomeMunicipio, 60);
            dynEntrega.UF = Uteis.FormataValor(entrega.UF, 2);
            XElement xElement = DynamicHelper.ConvertToXml(dynEntrega, "entrega");

            // ReadNode creates the node in _xmlDoc so that document can append it.
            return _xmlDoc.ReadNode(xElement.CreateReader()) as XmlElement;
        }
    }
}
