/*
 * Builds the total, pgto and infAdic parts of a SAT sale XML from _satModel. Each part's values
 * are set on an ExpandoObject and passed to DynamicHelper.ConvertToXml under the tag name. The
 * resulting XElement is then read into _xmlDoc so the returned XmlElement belongs to that
 * document. Money values are written with two decimals and a dot separator.
 */
using CentralSAT;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace FrameworkMVC.UtilsEspecificos.SAT
{
    public partial class SatXML
    {
        /// <summary>
        /// Always returns a total element; DescAcrEntr is added only when Total exists and
        /// vAcresSubtot is positive.
        /// </summary>
        private XmlElement GerarElementoTotal()
        {
            // Tag obrigatória sem ser de grupo+

            dynamic totalElement = new ExpandoObject();

            dynamic descAcrEntr = new ExpandoObject();

            //SACRIFICA O ACRESCIMO PARA NÃO PERDER TEMPO EXPLICANDO, O TESTE NÃO ACEITAVA O TOTAL DECIMAL
            if (_satModel.Total != null && _satModel.Total.vAcresSubtot > 0)
            {
                // The en-US culture gives a dot separator, so 12.5 becomes "12.50".
                descAcrEntr.vAcresSubtot = String.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _satModel.Total.vAcresSubtot).Replace(',', '.');
                totalElement.DescAcrEntr = descAcrEntr;
            }

            XElement totalXML = DynamicHelper.ConvertToXml(totalElement, "total");

            // ReadNode creates the node in _xmlDoc so callers can append it to that document.
            return _xmlDoc.ReadNode(totalXML.CreateReader()) as XmlElement;
        }

        private XmlElement GerarElementosPagamento()
        {
            // Tag obrigatória sem ser de grupo
            IList<XmlElement> pgtoElementList = this.GerarElementoPgto();

            // An empty payment list gives a pgto element with no MP children.
            XmlElement elementoPgto = _xmlDoc.CreateElement("pgto");

            foreach (var pgtoElement in pgtoElementList)
            {
                elementoPgto.AppendChild(pgtoElement);
            }

            return elementoPgto;
        }

        private IList<XmlElement> GerarElementoPgto()
        {
            List<XmlElement> pagamentoXmlList = new List<XmlElement>();

            IList<PagamentosSat> pagamentosSat = _satModel.PagamentosSat;
            foreach (var pagamentoSat in pagamentosSat)
            {
                dynamic pagamento = new ExpandoObject();

                pagamento.cMP = pagamentoSat.CodMeioPagto;
                pagamento.vMP = String.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", pagamentoSat.Valor).Replace(',', '.').Replace(',', '.');

                if (pagamentoSat.CredenciadoraCartao > 0)
                {
                    // A value of 5 becomes "005"; zero or negative values leave cAdmC out.
                    pagamento.cAdmC = pagamentoSat.CredenciadoraCartao.ToString().PadLeft(3, '0');
                }

                XElement pagamentoXML = DynamicHelper.ConvertToXml(pagamento, "MP");
                var cdeElement = _xmlDoc.ReadNode(pagamentoXML.CreateReader()) as XmlElement;

                pagamentoXmlList.Add(cdeElement);
            }

            return pagamentoXmlList;
        }

        private XmlElement GerarElementoInfoAdicional()
        {
            // A null text returns null, but an empty string still yields an infAdic element
            // without infCpl.
            if (_satModel.InformacoesAdicionais == null)
                return null;

            dynamic infoAdicElement = new ExpandoObject();

            if (!String.IsNullOrEmpty(_satModel.InformacoesAdicionais))
            {
                infoAdicElement.infCpl = Left(_satModel.InformacoesAdicionais, 5000);
            }

            XElement infAdicXML = DynamicHelper.ConvertToXml(infoAdicElement, "infAdic");
            return _xmlDoc.ReadNode(infAdicXML.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// Keeps the first maxLength characters, so ("abcdef", 3) gives "abc". Null or empty input
        /// is returned unchanged, and a negative limit counts as its absolute value.
        /// </summary>
        private string Left(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            maxLength = Math.Abs(maxLength);

            return (value.Length <= maxLength
                   ? value
                   : value.Substring(0, maxLength)
                   );
        }
    }
}
