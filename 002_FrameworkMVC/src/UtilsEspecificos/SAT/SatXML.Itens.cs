/*
 * Builds one det XML element per sale item in _satModel.ItensSat, ready for insertion into the
 * shared _xmlDoc. For each item, fields are set on ExpandoObject instances, turned into XElement
 * trees by DynamicHelper.ConvertToXml, and then imported into _xmlDoc with ReadNode so they can be
 * appended there. Each det has an nItem attribute counting from 1, a prod child holding any
 * obsFiscoDet children, an imposto child with ICMS, PIS, COFINS and optional PISST, COFINSST and
 * ISSQN groups, and an optional infAdProd. Decimals are written with a dot and a fixed number of
 * places chosen per field. The returned list keeps item order.
 */
using CentralSAT;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Dynamic;
using System.Collections.Generic;
using System.Globalization;

namespace FrameworkMVC.UtilsEspecificos.SAT {
    public partial class SatXML {
        /// <summary>
        /// Reads _satModel.ItensSat and needs _xmlDoc to be set, because every node is either
        /// created by it or read into it. With no items, the loop never runs and an empty list is
        /// returned.
        /// </summary>
        private IList<XmlElement> GerarElementosItens() {
            List<XmlElement> elementList = new List<XmlElement>();

            IList<InfoItem> itens = _satModel.ItensSat;
            // Running item number written to the nItem attribute. It starts at 1 and goes up once
            // per item, so the third item gets nItem 3.
            int i = 1;
            foreach (InfoItem item in itens) {
                // Fields left unset on this expando are absent from what
                // DynamicHelper.ConvertToXml receives, so the conditional blocks below decide
                // which prod fields exist.
                dynamic det = new ExpandoObject();
                det.cProd = Left(item.CodProduto, 60);

                // cEAN is set only for a non-empty code; a null or empty code leaves it out.
                if (!string.IsNullOrEmpty(item.CodEan))
                    det.cEAN = item.CodEan;
                det.xProd = Left(item.Descricao, 60);

                det.NCM = item.Ncm;

                det.CFOP = item.Cfop;

                det.uCom = Left(item.UnidadeVenda, 6);
                // Quantity gets four decimals and unit value gets two, both formatted under en-US
                // so the separator is a dot whatever the server culture. For example, quantity 2.5
                // and value 10 give "2.5000" and "10.00".
                det.qCom = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.QuantAtendida).Replace(',', '.');
                det.vUnCom = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorLiquido).Replace(',', '.');

                det.indRegra = item.RegraCalculo;

                // Discount, other expenses and the two subtotal apportionments are each set only
                // when positive; zero or negative values leave the field out.
                if (item.ValorDesconto > 0)
                    det.vDesc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDesconto).Replace(',', '.');

                if (item.ValorDespesas > 0)
                    det.vOutro = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDespesas).Replace(',', '.');

                if (item.ValorRateioDescontoSubTotal > 0)
                    det.vRatDesc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorRateioDescontoSubTotal).Replace(',', '.');

                if (item.ValorRateioAcrescimoSubTotal > 0)
                    det.vRatAcr = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorRateioAcrescimoSubTotal).Replace(',', '.');

                // Fiscal observation nodes are built here and held until prod exists, then
                // appended to it further down.
                List<XmlElement> obsFisco = new List<XmlElement>();
                if (item.ObservacoesFisco != null && item.ObservacoesFisco.Count > 0) {
                    foreach (InfoFisco o in item.ObservacoesFisco) {
                        dynamic obsDet = new ExpandoObject();
                        obsDet.xTextoDet = Left(o.ConteudoCampo, 60);

                        // The observation text becomes the element built from the expando, and the
                        // field name becomes the xCampoDet attribute. The attribute is created by
                        // _xmlDoc, the same document the node is read into, because XmlDocument
                        // rejects appending a node that belongs to a different document.
                        XElement elementoXmlTempObsDet = DynamicHelper.ConvertToXml(obsDet, "obsFiscoDet");
                        XmlAttribute attributeObsDet = _xmlDoc.CreateAttribute("xCampoDet");
                        attributeObsDet.Value = Left(o.Campo, 20);
                        XmlElement elementoObsDet = _xmlDoc.ReadNode(elementoXmlTempObsDet.CreateReader()) as XmlElement;
                        elementoObsDet.Attributes.Append(attributeObsDet);

                        obsFisco.Add(elementoObsDet);
                    }
                }

                //Imposto
                dynamic impostoTemp = new ExpandoObject();

                // vItem12741 is set only when the approximate tax value is positive.
                if (item.ValorAproximadoTributos > 0)
                    impostoTemp.vItem12741 = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorAproximadoTributos).Replace(',', '.');

                dynamic imposto = new ExpandoObject();
                // An emitter regime code of "3" takes the ICMS branch keyed by CST; any other
                // value takes the branch keyed by CSOSN.
                if (_satModel.InfoEmitente.CodigoRegimeTributario.Equals("3")) {

                    //ICMS
                    dynamic ICMS = new ExpandoObject();

                    ICMS.Orig = item.TipoOrigemFiscal;
                    ICMS.CST = item.CstICMS;

                    // The CST is parsed as an integer, so "00" and "0" both reach case 0. A
                    // non-numeric CST makes Convert.ToInt32 throw FormatException.
                    var valorCst = Convert.ToInt32(item.CstICMS);
                    // Both groups use the same ICMS expando, and only the first group adds pICMS.
                    // A CST outside both lists leaves imposto without any ICMS member.
                    switch (valorCst) {
                        case 0:
                        case 10:
                        case 20:
                        case 51:
                        case 70:
                        case 90:
                            ICMS.pICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqICMS).Replace(',', '.');

                            // All six CSTs in this group are placed under the name ICMS00, so CST
                            // 20 still produces ICMS00, carrying its own CST value.
                            imposto.ICMS00 = ICMS;
                            break;
                        case 40:
                        case 41:
                        case 50:
                        case 60:
                            imposto.ICMS40 = ICMS;
                            break;
                    }

                } else {

                    //Simples Nacional
                    dynamic ICMSSN = new ExpandoObject();

                    ICMSSN.Orig = item.TipoOrigemFiscal;
                    ICMSSN.CSOSN = item.Csosn;
                    // CSOSN is compared as a string, so "102" matches but "0102" does not, and an
                    // unmatched code leaves imposto without any member.
                    switch (item.Csosn) {
                        case "102":
                        case "300":
                        case "500":
                            imposto.ICMSSN102 = ICMSSN;
                            break;
                        case "900":
                            // Only CSOSN 900 carries a rate and a tax value.
                            ICMSSN.pICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqICMS).Replace(',', '.');
                            ICMSSN.vICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorICMS).Replace(',', '.');

                            imposto.ICMSSN900 = ICMSSN;
                            break;
                    }
                }

                // imposto holds at most one ICMS group and is attached as the ICMS member of the
                // item's tax expando.
                impostoTemp.ICMS = imposto;

                //Pis
                dynamic PISAliq = new ExpandoObject();

                // A single expando, PISAliq, serves every PIS group; only the member name it is
                // stored under changes with the CST.
                PISAliq.CST = item.CstPIS;
                dynamic PIS = new ExpandoObject();
                switch (item.CstPIS) {
                    //Operação Tributável com alíquota básica
                    case "01":
                    case "02":
                    case "05":
                        // Bases use two decimals and rates use four: base 100 and rate 1.65 give
                        // vBC "100.00" and pPIS "1.6500".
                        PISAliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePis).Replace(',', '.');
                        PISAliq.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPIS).Replace(',', '.');

                        PIS.PISAliq = PISAliq;
                        break;
                    //Operação Tributável (base de cálculo = quantidade vendida x alíquota por unidade de produto)
                    case "03":
                        // CST 03 carries only the CST, with no base or rate.
                        PIS.PISQtde = PISAliq;
                        break;
                    case "04":
                    case "06":
                    case "07":
                    case "08":
                    case "09":
                        PIS.PISNT = PISAliq;
                        break;
                    case "49":
                        PIS.PISSN = PISAliq;
                        break;
                    //Outras Operações
                    case "99":
                        PISAliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePis).Replace(',', '.');
                        PISAliq.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPIS).Replace(',', '.');

                        PIS.PISOutr = PISAliq;
                        break;
                }

                // PIS is attached even when no case matched, in which case it has no group member.
                impostoTemp.PIS = PIS;

                // PISST is emitted only for a positive base; the rate is not checked before it is
                // written.
                if (item.ValorBasePISST > 0) {
                    //PISST
                    dynamic PISST = new ExpandoObject();

                    PISST.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePISST).Replace(',', '.');
                    PISST.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPISST).Replace(',', '.');

                    impostoTemp.PISST = PISST;
                }

                //Cofins
                dynamic Cofins = new ExpandoObject();

                dynamic COFINSAliq = new ExpandoObject();
                COFINSAliq.CST = item.CstCOFINS;
                // COFINS follows the same CST-to-group mapping as PIS, again using one expando for
                // every group.
                switch (item.CstCOFINS) {
                    case "01":
                    case "02":
                    case "05":
                        COFINSAliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINS).Replace(',', '.');
                        COFINSAliq.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINS).Replace(',', '.');

                        Cofins.COFINSAliq = COFINSAliq;
                        break;
                    //Operação Tributável (base de cálculo = quantidade vendida x alíquota por unidade de produto)
                    case "03":
                        Cofins.COFINSQtde = COFINSAliq;
                        break;
                    case "04":
                    case "06":
                    case "07":
                    case "08":
                    case "09":
                        Cofins.COFINSNT = COFINSAliq;
                        break;
                    case "49":
                        Cofins.COFINSSN = COFINSAliq;
                        break;
                    //Outras Operações
                    case "99":
                        COFINSAliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINS).Replace(',', '.');
                        COFINSAliq.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINS).Replace(',', '.');

                        Cofins.COFINSOutr = COFINSAliq;
                        break;
                }

                impostoTemp.COFINS = Cofins;

                // COFINSST appears only when its base is positive, with the same two-decimal base
                // and four-decimal rate as PISST.
                if (item.ValorBaseCOFINSST > 0) {
                    //COFINSST
                    dynamic COFINSST = new ExpandoObject();

                    COFINSST.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINSST).Replace(',', '.');
                    COFINSST.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINSST).Replace(',', '.');

                    impostoTemp.COFINSST = COFINSST;
                }

                //ISSQN
                if (item.ValorISSQN > 0) {
                    // ISSQN is emitted only when its tax value is positive. Every field, including
                    // the municipality code taken from the emitter, goes through the same
                    // two-decimal en-US format string.
                    dynamic ISSQN = new ExpandoObject();

                    ISSQN.vDeducISSQN = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDeducoesISSQN).Replace(',', '.');
                    ISSQN.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseISSQN).Replace(',', '.');
                    ISSQN.vAliq = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqISSQN).Replace(',', '.');
                    ISSQN.vISSQN = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorISSQN).Replace(',', '.');
                    ISSQN.cMunFG = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _satModel.InfoEmitente.CodMunicipio).Replace(',', '.');
                    ISSQN.cListServ = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ItemListaServicosISSQN).Replace(',', '.');
                    ISSQN.cServTribMun = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.CodTributacaoISSQN).Replace(',', '.');
                    ISSQN.cNatOp = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.NaturezaOperacaoISSQN).Replace(',', '.');
                    ISSQN.indIncFisc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.FlagIncentivoISSQN).Replace(',', '.');

                    impostoTemp.ISSQN = ISSQN;
                }

                // prod and imposto are both converted to XElement and then read into _xmlDoc, so
                // they belong to the document they are appended into.
                XElement elementoXmlTemp = DynamicHelper.ConvertToXml(det, "prod");
                XmlElement element = _xmlDoc.ReadNode(elementoXmlTemp.CreateReader()) as XmlElement;

                XElement elementoXmlTempPost = DynamicHelper.ConvertToXml(impostoTemp, "imposto");
                XmlElement elementoPost = _xmlDoc.ReadNode(elementoXmlTempPost.CreateReader()) as XmlElement;
                //Insere os itens criados anteriormente
                if (obsFisco.Count > 0) {
                    // The observation nodes are appended after the prod fields, so they become the
                    // last children of prod.
                    foreach (XmlElement subElement in obsFisco) {
                        element.AppendChild(subElement);
                    }
                }

                // An empty expando produces the bare det element, which then receives nItem, prod
                // and imposto in that order.
                dynamic satDocTemp = new ExpandoObject();
                XmlAttribute attribute = _xmlDoc.CreateAttribute("nItem");
                attribute.Value = i.ToString(CultureInfo.InvariantCulture);
                // The counter advances after its value is captured, so numbering stays 1-based and
                // rises by one per item.
                i++;

                XElement elementoXmlTemp2 = DynamicHelper.ConvertToXml(satDocTemp, "det");
                XmlElement modeloElemento2 = _xmlDoc.ReadNode(elementoXmlTemp2.CreateReader()) as XmlElement;
                if (modeloElemento2 != null) {
                    modeloElemento2.Attributes.Append(attribute);
                    modeloElemento2.AppendChild(element);
                    modeloElemento2.AppendChild(elementoPost);

                    if (!string.IsNullOrEmpty(item.InformacaoComplementar)) {
                        //infAdProd
                        dynamic infAdProd = new ExpandoObject();

                        XElement elementoXmlTempinfAdProd = DynamicHelper.ConvertToXml(infAdProd, "infAdProd");
                        // The complement text becomes the content of infAdProd, which is placed
                        // after imposto and only when the text is non-empty.
                        elementoXmlTempinfAdProd.SetValue(Left(item.InformacaoComplementar, 500));

                        modeloElemento2.AppendChild(_xmlDoc.ReadNode(elementoXmlTempinfAdProd.CreateReader()) as XmlElement);
                    }
                }

                // One det is added per item, in the same order as ItensSat.
                elementList.Add(modeloElemento2);
            }

            return elementList;
        }
    }
}
