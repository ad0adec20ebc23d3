/*
 * Builds the NF-e det elements, one for each note item in _notaModel, inside _xmlDoc.
 * GerarElementosItens fills a dynamic prod object and a dynamic imposto object for each item. It
 * hands the ICMS, IPI and PIS/COFINS groups to static helpers, and each helper returns an expando
 * whose single key is the name of the chosen group. Every amount goes through Numero, so it is
 * written with a dot as the decimal separator. DI dates go through DataDI. Items with FCP or ICMS
 * partilha set FlagGeraTotalPartilhaICMS, which is shared with the rest of the partial class.
 */
using CentralSAT;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using FrameworkMVC.Classes;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        /// <summary>
        /// Gera um det (prod + imposto) por item da nota, numerados a partir de 1. O ICMS segue o
        /// CST (regime normal, CRT 3) ou o CSOSN (Simples Nacional); o grupo ICMSUFDest é gerado
        /// quando o item tem partilha/FCP e liga a geração dos totais de partilha.
        /// </summary>
        private IList<XmlElement> GerarElementosItens()
        {
            List<XmlElement> elementos = new List<XmlElement>();
            // Any CRT other than "3" sends ICMS through the CSOSN helper, and that includes a null
            // or empty CRT.
            bool simplesNacional = _notaModel.InformacoesEmitente.CRT != "3";
            // nItem follows the item's position in ItensNFe: 1, 2, 3 and so on.
            int numeroItem = 1;

            foreach (InformacaoItem item in _notaModel.ItensNFe)
            {
                // Optional members of prod are assigned only when their condition holds, so the
                // object has no member at all for a tag that is left out.
                dynamic prod = new ExpandoObject();
                prod.cProd = Uteis.FormataValor(item.CodProduto, 60);
                prod.cEAN = "";
                prod.xProd = Uteis.FormataValor(item.Descricao, 120);
                prod.NCM = item.Classificacao;
                if (!String.IsNullOrEmpty(item.CEST)) prod.CEST = item.CEST;
                if (!String.IsNullOrEmpty(item.EXTIPI)) prod.EXTIPI = item.EXTIPI;
                prod.CFOP = item.IdCFOP;
                prod.uCom = Uteis.FormataValor(item.UnidadeVenda, 6);
                // Quantities are written with four decimals and unit values with ten: a quantity
                // of 2.5 gives "2.5000".
                prod.qCom = Numero(item.QuantAtendida, "0.0000");
                prod.vUnCom = Numero(item.ValorLiquido, "0.0000000000");
                prod.vProd = Numero(item.ValorTotal, "0.00");
                prod.cEANTrib = "";
                prod.uTrib = Uteis.FormataValor(item.UnidadeVenda, 6);
                prod.qTrib = Numero(item.QuantAtendida, "0.0000");
                prod.vUnTrib = Numero(item.ValorLiquido, "0.0000000000");
                // Freight, insurance, discount and other expenses are written only when positive.
                // Zero or negative values leave the tag out.
                if (item.ValorFrete > 0) prod.vFrete = Numero(item.ValorFrete, "0.00");
                if (item.ValorSeguro > 0) prod.vSeg = Numero(item.ValorSeguro, "0.00");
                if (item.ValorDesconto > 0) prod.vDesc = Numero(item.ValorDesconto, "0.00");
                if (item.ValorDespesas > 0) prod.vOutro = Numero(item.ValorDespesas, "0.00");
                prod.indTot = item.IndTot;

                // The DI group, holding exactly one adi, is added only when a DI number exists.
                // Its two dates must be numbers in AAAAMMDD form, or DataDI throws.
                if (!String.IsNullOrEmpty(item.ExNumeroDI))
                {
                    dynamic adi = new ExpandoObject();
                    adi.nAdicao = item.ExNumeroItemAdicao;
                    adi.nSeqAdic = item.NumeroSequencialItemAdicao;
                    adi.cFabricante = Uteis.FormataValor(item.CodFabricanteEstrangeiro, 60);
                    if (item.ValorDescontoItemDaDI > 0) adi.vDescDI = Numero(item.ValorDescontoItemDaDI, "0.00");

                    dynamic di = new ExpandoObject();
                    di.nDI = item.ExNumeroDI;
                    di.dDI = DataDI(item.ExDataRegistroDI);
                    di.xLocDesemb = Uteis.FormataValor(item.ExLocalDesembaraco, 60);
                    di.UFDesemb = item.ExUFDesembaraco;
                    di.dDesemb = DataDI(item.ExDataDesembaraco);
                    di.cExportador = Uteis.FormataValor(item.CodExportador, 60);
                    di.adi = adi;
                    prod.DI = di;
                }

                if (!String.IsNullOrEmpty(item.PedidoCompraCliente)) prod.xPed = Uteis.FormataValor(item.PedidoCompraCliente, 15);
                if (!String.IsNullOrEmpty(item.IdItemPedidoCompra)) prod.nItemPed = item.IdItemPedidoCompra;

                dynamic imposto = new ExpandoObject();
                // The helper returns an expando with one key, such as ICMS00 or ICMSSN102, which
                // becomes the child element under ICMS.
                imposto.ICMS = simplesNacional ? GerarIcmsSimplesNacional(item) : GerarIcms(item);

                // IPI is generated only when the item has an IPI CST. Without one, imposto has no
                // IPI member.
                if (!String.IsNullOrEmpty(item.CstIPI))
                    imposto.IPI = GerarIpi(item);

                // The II group depends only on a positive II base. Its other three values are
                // written even when they are zero.
                if (item.ValorBaseII > 0)
                {
                    dynamic ii = new ExpandoObject();
                    ii.vBC = Numero(item.ValorBaseII, "0.00");
                    ii.vDespAdu = Numero(item.ValorDespesaAduaneira, "0.00");
                    ii.vII = Numero(item.ValorII, "0.00");
                    ii.vIOF = Numero(item.ValorIOF, "0.00");
                    imposto.II = ii;
                }

                imposto.PIS = GerarPisCofins("PIS", item.CstPIS, item.ValorBasePis, item.AliqPIS, item.ValorPIS);
                imposto.COFINS = GerarPisCofins("COFINS", item.CstCOFINS, item.ValorBaseCOFINS, item.AliqCOFINS, item.ValorCOFINS);

                // The destination-state group is created when any one of FCP, origin partilha or
                // destination partilha is positive.
                if (item.ValorFCP > 0 || item.ValorPartilhaICMSOrigem > 0 || item.ValorPartilhaICMSDestino > 0)
                {
                    dynamic icmsUfDest = new ExpandoObject();
                    icmsUfDest.vBCUFDest = Numero(item.ValorBaseICMS, "0.00");
                    icmsUfDest.pFCPUFDest = Numero(item.AliqFCP, "0.00");
                    icmsUfDest.pICMSUFDest = Numero(item.AliqICMSDestino, "0.00");
                    icmsUfDest.pICMSInter = Numero(item.AliqICMS, "0.00");
                    icmsUfDest.pICMSInterPart = Numero(item.PercPartilhaICMSDestino, "0.00");
                    icmsUfDest.vFCPUFDest = Numero(item.ValorFCP, "0.00");
                    icmsUfDest.vICMSUFDest = Numero(item.ValorPartilhaICMSDestino, "0.00");
                    icmsUfDest.vICMSUFRemet = Numero(item.ValorPartilhaICMSOrigem, "0.00");
                    imposto.ICMSUFDest = icmsUfDest;
                    // The flag is only ever set here, never cleared, so a single item with
                    // partilha turns on the partilha totals for the note.
                    FlagGeraTotalPartilhaICMS = true;
                }

                // The nItem attribute takes the counter's current value, and the counter is then
                // moved on for the next det.
                XmlElement det = _xmlDoc.CreateElement("det");
                XmlAttribute nItem = _xmlDoc.CreateAttribute("nItem");
                nItem.Value = numeroItem.ToString(CultureInfo.InvariantCulture);
                det.Attributes.Append(nItem);
                numeroItem++;

                XElement xmlProd = DynamicHelper.ConvertToXml(prod, "prod");
                // ReadNode rebuilds the XElement as a node that belongs to _xmlDoc. This matters
                // because AppendChild rejects a node created by a different document.
                det.AppendChild(_xmlDoc.ReadNode(xmlProd.CreateReader()) as XmlElement);
                XElement xmlImposto = DynamicHelper.ConvertToXml(imposto, "imposto");
                det.AppendChild(_xmlDoc.ReadNode(xmlImposto.CreateReader()) as XmlElement);

                elementos.Add(det);
            }

            // The list matches ItensNFe one to one and in the same order. It is empty when the
            // note has no items.
            return elementos;
        }

        /// <summary>
        /// Grupo ICMSxx do regime normal, conforme o CST.
        /// </summary>
        private static dynamic GerarIcms(InformacaoItem item)
        {
            dynamic icmsCst = new ExpandoObject();
            icmsCst.orig = item.TipoOrigemFiscal;
            icmsCst.CST = item.CstICMS;

            // The CST text is turned into a number, so "00" becomes 0 and the group name can be
            // built by formatting it back. Text that is not numeric throws here.
            int cst = Convert.ToInt32(item.CstICMS);
            // CSTs that carry the operation's own ICMS (vBC, pICMS, vICMS). CST 70 and CST 90 are
            // in both this set and the ST set.
            bool proprio = cst == 0 || cst == 10 || cst == 20 || cst == 51 || cst == 70 || cst == 90;
            bool st = cst == 10 || cst == 30 || cst == 70 || cst == 90;

            if (proprio)
            {
                icmsCst.modBC = item.ModalidadeBaseICMS;
                // A base-reduction percentage is written only for the CSTs that allow reduction,
                // and it is written even when it is zero.
                if (cst == 20 || cst == 51 || cst == 70 || cst == 90) icmsCst.pRedBC = Numero(item.PercReducaoBaseICMS, "0.00");
                icmsCst.vBC = Numero(item.ValorBaseICMS, "0.00");
                icmsCst.pICMS = Numero(item.AliqICMS, "0.00");
                icmsCst.vICMS = Numero(item.ValorICMS, "0.00");
            }
            if (st)
            {
                icmsCst.modBCST = Convert.ToInt32(item.ModalidadeBaseICMSST);
                // MVA and the ST base reduction are optional, and each is written only when
                // positive.
                if (item.PercMvaICMSST > 0) icmsCst.pMVAST = Numero(item.PercMvaICMSST, "0.00");
                if (item.PercReducaoBaseICMSST > 0) icmsCst.pRedBCST = Numero(item.PercReducaoBaseICMSST, "0.00");
                icmsCst.vBCST = Numero(item.ValorBaseICMSST, "0.00");
                icmsCst.pICMSST = Numero(item.AliqICMSST, "0.00");
                icmsCst.vICMSST = Numero(item.ValorICMSST, "0.00");
            }
            // CST 60 carries only the ICMS ST values that were retained earlier.
            if (cst == 60)
            {
                icmsCst.vBCSTRet = Numero(item.ValorBaseIcmsStRetido, "0.00");
                icmsCst.vICMSSTRet = Numero(item.ValorIcmsStRetido, "0.00");
            }

            // CSTs 40, 41 and 50 all share the ICMS40 group. Every other CST is padded to two
            // digits: CST 0 gives "ICMS00" and CST 70 gives "ICMS70".
            string grupo = cst == 41 || cst == 50 ? "ICMS40" : "ICMS" + cst.ToString("00");
            dynamic icms = new ExpandoObject();
            ((IDictionary<string, object>)icms).Add(grupo, icmsCst);
            // The wrapper holds the group under a key that is chosen at runtime, which a fixed
            // dynamic property name could not express.
            return icms;
        }

        /// <summary>
        /// Grupo ICMSSNxxx do Simples Nacional, conforme o CSOSN.
        /// </summary>
        private static dynamic GerarIcmsSimplesNacional(InformacaoItem item)
        {
            dynamic icmsSn = new ExpandoObject();
            icmsSn.orig = item.TipoOrigemFiscal;
            icmsSn.CSOSN = item.Csosn;

            string grupo;
            // The CSOSN is matched as exact text. Codes that are not listed, including null, fall
            // to the default branch.
            switch (item.Csosn)
            {
                case "101":
                    grupo = "ICMSSN101";
                    break;
                case "201":
                case "202":
                case "203":
                    // CSOSN 202 and 203 share ICMSSN202, while 201 has a group of its own. All
                    // three write the same ST fields.
                    grupo = item.Csosn == "201" ? "ICMSSN201" : "ICMSSN202";
                    icmsSn.modBCST = Convert.ToInt32(item.ModalidadeBaseICMSST);
                    if (item.PercMvaICMSST > 0) icmsSn.pMVAST = Numero(item.PercMvaICMSST, "0.00");
                    if (item.PercReducaoBaseICMSST > 0) icmsSn.pRedBCST = Numero(item.PercReducaoBaseICMSST, "0.00");
                    icmsSn.vBCST = Numero(item.ValorBaseICMSST, "0.00");
                    icmsSn.pICMSST = Numero(item.AliqICMSST, "0.00");
                    icmsSn.vICMSST = Numero(item.ValorICMSST, "0.00");
                    break;
                case "500":
                    grupo = "ICMSSN500";
                    icmsSn.vBCSTRet = Numero(item.ValorBaseIcmsStRetido, "0.00");
                    icmsSn.vICMSSTRet = Numero(item.ValorIcmsStRetido, "0.00");
                    break;
                case "900":
                    grupo = "ICMSSN900";
                    icmsSn.modBC = item.ModalidadeBaseICMS;
                    icmsSn.vBC = Numero(item.ValorBaseICMS, "0.00");
                    if (item.PercReducaoBaseICMS > 0) icmsSn.pRedBC = Numero(item.PercReducaoBaseICMS, "0.00");
                    icmsSn.pICMS = Numero(item.AliqICMS, "0.00");
                    icmsSn.vICMS = Numero(item.ValorICMS, "0.00");
                    break;
                // Every CSOSN not handled above is written as ICMSSN102, so an unexpected code
                // still produces a group that contains only orig and CSOSN.
                default:
                    // 102, 103, 300 e 400: somente origem e CSOSN.
                    grupo = "ICMSSN102";
                    break;
            }

            // The Simples Nacional credit fields are added after the switch, and only for CSOSN
            // 101, 201 and 900.
            if (item.Csosn == "101" || item.Csosn == "201" || item.Csosn == "900")
            {
                icmsSn.pCredSN = Numero(item.AliqCalculoCreditoSimplesNacional, "0.00");
                icmsSn.vCredICMSSN = Numero(item.ValorCreditoIcmsSimplesNacional, "0.00");
            }

            dynamic icms = new ExpandoObject();
            ((IDictionary<string, object>)icms).Add(grupo, icmsSn);
            return icms;
        }

        /// <summary>
        /// IPI tributado (CST 00, 49, 50 e 99) ou não tributado.
        /// </summary>
        private static dynamic GerarIpi(InformacaoItem item)
        {
            dynamic ipi = new ExpandoObject();
            // When no enquadramento code is given, cEnq is filled with "999".
            ipi.cEnq = String.IsNullOrEmpty(item.CodEnquadramentoIPI) ? "999" : item.CodEnquadramentoIPI;

            dynamic ipiCst = new ExpandoObject();
            ipiCst.CST = item.CstIPI;
            // Only these four CSTs get IPITrib with base, rate and value. Every other CST,
            // including an unknown one, goes to IPINT with the CST alone.
            if (item.CstIPI == "00" || item.CstIPI == "49" || item.CstIPI == "50" || item.CstIPI == "99")
            {
                ipiCst.vBC = Numero(item.ValorBaseIPI, "0.00");
                ipiCst.pIPI = Numero(item.AliqIPI, "0.00");
                ipiCst.vIPI = Numero(item.ValorIPI, "0.00");
                ipi.IPITrib = ipiCst;
            }
            else
            {
                ipi.IPINT = ipiCst;
            }
            return ipi;
        }

        /// <summary>
        /// PIS e COFINS têm o mesmo layout: Aliq (CST 01 e 02), NT (04 a 09), Outr (demais).
        /// </summary>
        private static dynamic GerarPisCofins(string tributo, string cst, decimal valorBase, decimal aliquota, decimal valor)
        {
            dynamic grupo = new ExpandoObject();
            grupo.CST = cst;

            string nomeGrupo;
            // The same routine serves both PIS and COFINS. The tributo argument supplies the
            // prefix for the group and field names: "PIS" with CST "01" gives PISAliq holding vBC,
            // pPIS and vPIS.
            switch (cst)
            {
                case "04":
                case "05":
                case "06":
                case "07":
                case "08":
                case "09":
                    nomeGrupo = tributo + "NT";
                    break;
                default:
                    // CSTs outside 01, 02 and 04 to 09, including a null CST, become the Outr
                    // group, with the same three value fields that Aliq has.
                    nomeGrupo = cst == "01" || cst == "02" ? tributo + "Aliq" : tributo + "Outr";
                    // The fields are added through the dictionary view because their names, such
                    // as pPIS or vCOFINS, depend on the tributo argument.
                    var campos = (IDictionary<string, object>)grupo;
                    campos.Add("vBC", Numero(valorBase, "0.00"));
                    // The rate is written with four decimals (1.65 becomes "1.6500"), while base
                    // and value use two.
                    campos.Add("p" + tributo, Numero(aliquota, "0.0000"));
                    campos.Add("v" + tributo, Numero(valor, "0.00"));
                    break;
            }

            dynamic retorno = new ExpandoObject();
            ((IDictionary<string, object>)retorno).Add(nomeGrupo, grupo);
            return retorno;
        }

        private static string Numero(decimal valor, string formato)
        {
            // The en-US culture keeps a dot as the decimal separator whatever culture the server
            // uses. Formats such as "0.00" have no group separator, so 1234.5 becomes "1234.50".
            return valor.ToString(formato, CultureInfo.GetCultureInfo("en-US"));
        }

        /// <summary>
        /// As datas da DI vêm como número AAAAMMDD; no XML vão como AAAA-MM-DD.
        /// </summary>
        private static string DataDI(decimal data)
        {
            // The decimal is truncated toward zero to a whole number before parsing, and any value
            // that does not make a valid yyyyMMdd date throws a FormatException.
            return DateTime.ParseExact(Convert.ToInt64(data).ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
        }
    }
}
