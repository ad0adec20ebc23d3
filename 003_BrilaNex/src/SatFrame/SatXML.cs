/*
 * Builds a CFe XML document for a SAT fiscal sale from a SatModel, held in a private XmlDocument.
 * ProcessarXmlSat clears that document and rebuilds it: a CFe root holding one infCFe element
 * whose children are appended in order as ide, emit, dest, optional entrega, one det per item,
 * total, pgto and optional infAdic. Most sections are first filled as ExpandoObject nodes, turned
 * into XElement by DynamicHelper.ConvertToXml, then read into _xmlDoc with ReadNode so they belong
 * to that document and can be appended. GerarElementoDest sets the shared SemDest flag, which is
 * read afterwards to decide whether entrega is written. GetXML, ToString and Salvar only expose
 * the result of the most recent ProcessarXmlSat call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CentralSAT;
using System.Globalization;

namespace BrilaNex.SatFrame
{
    public class SatXML
    {
        /// <summary>
        /// Target document that every generated node is created in or read into; it stays empty
        /// until ProcessarXmlSat runs.
        /// </summary>
        private XmlDocument _xmlDoc;
        private SatModel _satModel;
        /// <summary>
        /// Set to true by GerarElementoDest when the recipient has no CPF/CNPJ; GerarElementoNFe
        /// reads it to skip the entrega element.
        /// </summary>
        private bool SemDest;

        public SatXML(SatModel satModel)
        {
            _xmlDoc = new XmlDocument();
            _satModel = satModel;
            SemDest = false;
        }

        /// <summary>
        /// Gives the same serialized markup as GetXML, including the XML declaration once
        /// ProcessarXmlSat has run.
        /// </summary>
        public override string ToString()
        {
            return _xmlDoc.OuterXml;
        }

        /// <summary>
        /// Must run before GetXML, ToString or Salvar, or they return or save an empty document;
        /// each call replaces any earlier content.
        /// </summary>
        public void ProcessarXmlSat()
        {
            // Clears the previous declaration and CFe root so a second call does not add a second
            // root, which XmlDocument rejects.
            _xmlDoc.RemoveAll();
            XmlDeclaration xmlDeclaration = _xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            _xmlDoc.AppendChild(xmlDeclaration);

            XmlElement cfeElement = _xmlDoc.CreateElement("CFe");
            _xmlDoc.AppendChild(cfeElement);

            XmlElement infNFeElement = GerarElementoNFe();
            cfeElement.AppendChild(infNFeElement);

            _xmlDoc.AppendChild(cfeElement);
        }

        /// <summary>
        /// Writes the current content of _xmlDoc to the given path through XmlDocument.Save.
        /// </summary>
        public void Salvar(string path)
        {
            _xmlDoc.Save(path);
        }

        public string GetXML()
        {
            return _xmlDoc.OuterXml;
        }

        #region Gerar Elementos XML 

        /// <summary>
        /// Assembles infCFe; children appear in the order of the AppendChild calls below, so
        /// reordering these steps changes the element order in the output.
        /// </summary>
        private XmlElement GerarElementoNFe()
        {
            var dadosSat = _satModel.IdentificacaoEValoresSat;
            XmlElement dataElement = _xmlDoc.CreateElement("infCFe");
            XmlAttribute versaoAtributo = _xmlDoc.CreateAttribute("versaoDadosEnt");

            // Maps the model's SAT version to the versaoDadosEnt attribute; Versao007 gives
            // "0.07", and Versao006 or any other value falls back to "0.06".
            switch (_satModel.VersaoSat)
            {
                case EnumVersaoSat.Versao006:
                    {
                        versaoAtributo.Value = "0.06";
                        break;
                    }
                case EnumVersaoSat.Versao007:
                    {
                        versaoAtributo.Value = "0.07";
                        break;
                    }
                default:
                    {
                        versaoAtributo.Value = "0.06";
                        break;
                    }
            }



            dataElement.Attributes.Append(versaoAtributo);

            XmlElement identificacaoSatElement = GerarElementoIde(dadosSat);
            dataElement.AppendChild(identificacaoSatElement);

            XmlElement emitElement = GerarElementoEmit();
            dataElement.AppendChild(emitElement);

            // GerarElementoDest runs before the SemDest check below because that call is what sets
            // the flag.
            XmlElement destElement = GerarElementoDest();
            dataElement.AppendChild(destElement);

            // Entrega is written only when a recipient document number exists and the model has
            // delivery data; GerarElementoEntrega returns null otherwise.
            if (!SemDest)
            {
                XmlElement entregaElement = GerarElementoEntrega();
                if (entregaElement != null)
                    dataElement.AppendChild(entregaElement);
            }


            // Returns one det element per item in ItensSat, already numbered through the nItem
            // attribute.
            var itensCollection = GerarElementosItens();
            foreach (var item in itensCollection)
                dataElement.AppendChild(item);

            XmlElement totalElement = GerarElementoTotal();
            dataElement.AppendChild(totalElement);

            XmlElement pagtoElement = GerarElementosPagamento();
            dataElement.AppendChild(pagtoElement);

            // Null when the model has no additional information text, in which case no infAdic
            // element is added.
            var infAdElement = GerarElementoInfoAdicional();
            if (infAdElement != null)
            {
                dataElement.AppendChild(infAdElement);
            }


            return dataElement;
        }

        /// <summary>
        /// Builds ide from the developer CNPJ, the commercial application signature and the cash
        /// register number.
        /// </summary>
        private XmlElement GerarElementoIde(IdentificacaoValoresSat dadosSat)
        {
            dynamic ideNode = new System.Dynamic.ExpandoObject();
            // Left-pads with zeros to 14 characters, e.g. "123" becomes "00000000000123"; longer
            // values are left as they are.
            ideNode.CNPJ = dadosSat.CnpjEmpresaDesenvolvedora.PadLeft(14, '0');
            ideNode.signAC = dadosSat.AssinaturaAplicativoComercial;
            ideNode.numeroCaixa = dadosSat.NumeroCaixa;
            var xIde = (XElement)DynamicHelper.ConvertToXml(ideNode, "ide");
            // ReadNode creates the node as owned by _xmlDoc, which is what allows it to be
            // appended to infCFe; an element from another document could not be.
            return _xmlDoc.ReadNode(xIde.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// Builds emit from the issuer data; IM is added only when a municipal registration is
        /// present.
        /// </summary>
        private XmlElement GerarElementoEmit()
        {
            InfoEmitente dadosEmitente = _satModel.InfoEmitente;


            dynamic emitNode = new System.Dynamic.ExpandoObject();
            emitNode.CNPJ = dadosEmitente.NumCpfCnpj.PadLeft(14, '0');
            emitNode.IE = dadosEmitente.NumInscricaoEstadual;

            if (!string.IsNullOrEmpty(dadosEmitente.NumInscricaoMunicipal))
                emitNode.IM = dadosEmitente.NumInscricaoMunicipal;

            emitNode.indRatISSQN = dadosEmitente.RateioDescontoIssqn;

            var xEmit = (XElement)DynamicHelper.ConvertToXml(emitNode, "emit");
            return _xmlDoc.ReadNode(xEmit.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// Builds dest; with no CPF/CNPJ the node stays empty and SemDest is raised, so no entrega
        /// follows.
        /// </summary>
        private XmlElement GerarElementoDest()
        {
            InfoDestinatario dadosDestinatario = _satModel.InfoDestinatario;

            dynamic destNode = new System.Dynamic.ExpandoObject();

            if (string.IsNullOrEmpty(dadosDestinatario.NumCpfCnpj))
            {
                SemDest = true;
            }
            else
            {
                // A TipoPessoa starting with "J" is written as a 14-digit CNPJ; anything else is
                // written as an 11-digit CPF, e.g. "9876" becomes "00000009876". A null TipoPessoa
                // throws here.
                if (dadosDestinatario.TipoPessoa.StartsWith("J"))
                    destNode.CNPJ = dadosDestinatario.NumCpfCnpj.PadLeft(14, '0');
                else
                    destNode.CPF = dadosDestinatario.NumCpfCnpj.PadLeft(11, '0');

                // The name is optional and cut to 60 characters by Left.
                if (!string.IsNullOrEmpty(dadosDestinatario.RazaoSocial))
                    destNode.xNome = Left(dadosDestinatario.RazaoSocial, 60);
            }
            var xDest = (XElement)DynamicHelper.ConvertToXml(destNode, "dest");
            return _xmlDoc.ReadNode(xDest.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// Returns null when there is no delivery data so the caller can skip the element.
        /// </summary>
        private XmlElement GerarElementoEntrega()
        {
            if (_satModel.InfoEntrega == null)
                return null;

            InfoEntrega dadosEntrega = _satModel.InfoEntrega;

            dynamic entregaNode = new System.Dynamic.ExpandoObject();
            // Address text fields are cut to 60 characters; xCpl is added only when a complement
            // exists, and UF is copied without trimming.
            entregaNode.xLgr = Left(dadosEntrega.Logradouro, 60);
            entregaNode.nro = Left(dadosEntrega.Numero, 60);

            if (!string.IsNullOrEmpty(dadosEntrega.Complemento))
                entregaNode.xCpl = Left(dadosEntrega.Complemento, 60);

            entregaNode.xBairro = Left(dadosEntrega.Bairro, 60);
            entregaNode.xMun = Left(dadosEntrega.NomeMunicipio, 60);
            entregaNode.UF = dadosEntrega.UF;

            var xEntrega = (XElement)DynamicHelper.ConvertToXml(entregaNode, "entrega");
            return _xmlDoc.ReadNode(xEntrega.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// For each item, builds prod, the optional obsFiscoDet list and imposto, then wraps them
        /// in a det element with a running nItem counter starting at 1.
        /// </summary>
        private IList<XmlElement> GerarElementosItens()
        {
            var produtos = new List<XmlElement>();
            var itensSat = _satModel.ItensSat;
            // Incremented once per item, so three items get nItem values 1, 2 and 3 in the order
            // ItensSat enumerates them.
            int sequencial = 1;
            foreach (var item in itensSat)
            {
                dynamic prodNode = new System.Dynamic.ExpandoObject();
                prodNode.cProd = Left(item.CodProduto, 60);
                if (!string.IsNullOrEmpty(item.CodEan))
                    prodNode.cEAN = item.CodEan;
                prodNode.xProd = Left(item.Descricao, 60);
                prodNode.NCM = item.Ncm;
                prodNode.CFOP = item.Cfop;
                prodNode.uCom = Left(item.UnidadeVenda, 6);
                // Quantities use four decimals and money two, in en-US format with a dot
                // separator, e.g. 2.5 gives "2.5000" and 10 gives "10.00".
                prodNode.qCom = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.QuantAtendida).Replace(',', '.');
                prodNode.vUnCom = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorLiquido).Replace(',', '.');
                prodNode.indRegra = item.RegraCalculo;
                // The discount, other-expense and subtotal apportionment fields below are written
                // only when they are greater than zero, so zero values leave no element.
                if (item.ValorDesconto > 0)
                    prodNode.vDesc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDesconto).Replace(',', '.');

                if (item.ValorDespesas > 0)
                    prodNode.vOutro = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDespesas).Replace(',', '.');


                if (item.ValorRateioDescontoSubTotal > 0)
                    prodNode.vRatDesc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorRateioDescontoSubTotal).Replace(',', '.');


                if (item.ValorRateioAcrescimoSubTotal > 0)
                    prodNode.vRatAcr = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorRateioAcrescimoSubTotal).Replace(',', '.');

                #region ObsFisco
                // Built before prod exists and appended to prod only after prod has been read into
                // the document further down.
                var obsFiscodet = new List<XmlElement>();

                if (item.ObservacoesFisco != null && item.ObservacoesFisco.Count > 0)
                {
                    foreach (var observacao in item.ObservacoesFisco)
                    {
                        dynamic obsFiscoDet = new System.Dynamic.ExpandoObject();
                        obsFiscoDet.xTextoDet = Left(observacao.ConteudoCampo, 60);
                        var xItem = (XElement)DynamicHelper.ConvertToXml(obsFiscoDet, "obsFiscoDet");
                        // Each observation becomes an obsFiscoDet element whose text is cut to 60
                        // characters, carrying the field name, cut to 20, as the xCampoDet
                        // attribute.
                        var attr = _xmlDoc.CreateAttribute("xCampoDet");
                        attr.Value = Left(observacao.Campo, 20);
                        var ObsFisco = _xmlDoc.ReadNode(xItem.CreateReader()) as XmlElement;
                        ObsFisco.Attributes.Append(attr);

                        obsFiscodet.Add(ObsFisco);

                    }
                }


                #endregion

                #region imposto
                dynamic impostoNode = new System.Dynamic.ExpandoObject();
                // The approximate tax value is written only when positive.
                if (item.ValorAproximadoTributos > 0)
                    impostoNode.vItem12741 = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorAproximadoTributos).Replace(',', '.');

                dynamic icmsNode = new System.Dynamic.ExpandoObject();
                {

                    dynamic icmsNodesn = new System.Dynamic.ExpandoObject();
                    // Any tax regime code other than "3" uses the CSOSN group; "3" uses the CST
                    // group.
                    if (!_satModel.InfoEmitente.CodigoRegimeTributario.Equals("3"))
                    {
                        icmsNodesn.Orig = item.TipoOrigemFiscal;
                        icmsNodesn.CSOSN = item.Csosn;
                        // CSOSN 102, 300 and 500 go under ICMSSN102 with origin and CSOSN only;
                        // 900 also carries pICMS and vICMS. For any other CSOSN no child is
                        // assigned to icmsNode.
                        switch (item.Csosn)
                        {
                            case "102":
                            case "300":
                            case "500":
                                icmsNode.ICMSSN102 = icmsNodesn;
                                break;
                            case "900":

                                icmsNodesn.pICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqICMS).Replace(',', '.');
                                icmsNodesn.vICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorICMS).Replace(',', '.');
                                icmsNode.ICMSSN900 = icmsNodesn;
                                break;
                        }
                    }
                    else
                    {
                        icmsNodesn.Orig = item.TipoOrigemFiscal;
                        icmsNodesn.CST = item.CstICMS;
                        // The CST text is parsed as an integer, so "00" and "0" both match case 0;
                        // non-numeric text makes Convert.ToInt32 throw FormatException.
                        switch (Convert.ToInt32(item.CstICMS))
                        {
                            // These CST values go under ICMS00 with a rate; 40, 41, 50 and 60 go
                            // under ICMS40 without one. Other values assign no child.
                            case 0:
                            case 10:
                            case 20:
                            case 51:
                            case 70:
                            case 90:
                                icmsNodesn.pICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqICMS).Replace(',', '.');
                                icmsNode.ICMS00 = icmsNodesn;
                                break;
                            case 40:
                            case 41:
                            case 50:
                            case 60:
                                icmsNode.ICMS40 = icmsNodesn;
                                break;
                        }
                    }

                }


                impostoNode.ICMS = icmsNode;

                // The same pisaliq node is placed under a different child name chosen by CST; only
                // 01, 02, 05 and 99 carry vBC and a four-decimal pPIS.
                dynamic pis = new System.Dynamic.ExpandoObject();

                dynamic pisaliq = new System.Dynamic.ExpandoObject();
                pisaliq.CST = item.CstPIS;

                switch (item.CstPIS)
                {
                    case "01":
                    case "02":
                    case "05":
                        pisaliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePis).Replace(',', '.');
                        pisaliq.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPIS).Replace(',', '.');
                        pis.PISAliq = pisaliq;
                        break;
                    case "03":
                        pis.PISQtde = pisaliq;
                        break;
                    case "04":
                    case "06":
                    case "07":
                    case "08":
                    case "09":
                        pis.PISNT = pisaliq;
                        break;

                    case "49":
                        pis.PISSN = pisaliq;
                        break;

                    case "99":
                        pisaliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePis).Replace(',', '.');
                        pisaliq.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPIS).Replace(',', '.');
                        pis.PISOutr = pisaliq;
                        break;
                }

                impostoNode.PIS = pis;

                // PISST is written only when its base is positive.
                if (item.ValorBasePISST > 0)
                {
                    dynamic pisst = new System.Dynamic.ExpandoObject();
                    pisst.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBasePISST).Replace(',', '.');
                    pisst.pPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqPISST).Replace(',', '.');
                    impostoNode.PISST = pisst;
                }

                // COFINS mirrors the PIS logic above with the same CST groups and the same choice
                // of child names.
                dynamic cofins = new System.Dynamic.ExpandoObject();

                dynamic cofinsaliq = new System.Dynamic.ExpandoObject();
                cofinsaliq.CST = item.CstCOFINS;
                switch (item.CstCOFINS)
                {
                    case "01":
                    case "02":
                    case "05":
                        cofinsaliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINS).Replace(',', '.');
                        cofinsaliq.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINS).Replace(',', '.');
                        cofins.COFINSAliq = cofinsaliq;
                        break;
                    case "03":
                        cofins.COFINSQtde = cofinsaliq;
                        break;
                    case "04":
                    case "06":
                    case "07":
                    case "08":
                    case "09":
                        cofins.COFINSNT = cofinsaliq;
                        break;

                    case "49":
                        cofins.COFINSSN = cofinsaliq;
                        break;
                    case "99":
                        cofinsaliq.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINS).Replace(',', '.');
                        cofinsaliq.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINS).Replace(',', '.');
                        cofins.COFINSOutr = cofinsaliq;
                        break;
                }

                impostoNode.COFINS = cofins;



                // COFINSST is written only when its base is positive.
                if (item.ValorBaseCOFINSST > 0)
                {
                    dynamic cofinsst = new System.Dynamic.ExpandoObject();
                    cofinsst.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseCOFINSST).Replace(',', '.');
                    cofinsst.pCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.0000}", item.AliqCOFINSST).Replace(',', '.');
                    impostoNode.COFINSST = cofinsst;
                }


                // The ISSQN group is written only when the item has a positive ISSQN value; every
                // field in it goes through the same two-decimal en-US formatting, including the
                // municipality code taken from the issuer.
                if (item.ValorISSQN > 0)
                {
                    dynamic issqnst = new System.Dynamic.ExpandoObject();
                    issqnst.vDeducISSQN = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorDeducoesISSQN).Replace(',', '.');
                    issqnst.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorBaseISSQN).Replace(',', '.');
                    issqnst.vAliq = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.AliqISSQN).Replace(',', '.');
                    issqnst.vISSQN = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ValorISSQN).Replace(',', '.');
                    issqnst.cMunFG = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _satModel.InfoEmitente.CodMunicipio).Replace(',', '.');
                    issqnst.cListServ = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.ItemListaServicosISSQN).Replace(',', '.');
                    issqnst.cServTribMun = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.CodTributacaoISSQN).Replace(',', '.');
                    issqnst.cNatOp = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.NaturezaOperacaoISSQN).Replace(',', '.');
                    issqnst.indIncFisc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", item.FlagIncentivoISSQN).Replace(',', '.');
                    impostoNode.ISSQN = issqnst;
                }

                #endregion imposto

                // prod is converted only here, after the tax nodes are built, so the observation
                // elements collected earlier can now be appended to it.
                var xProd = (XElement)DynamicHelper.ConvertToXml(prodNode, "prod");
                var prod = _xmlDoc.ReadNode(xProd.CreateReader()) as XmlElement;

                #region det
                foreach (var observacao in obsFiscodet)
                {
                    prod.AppendChild(observacao);
                }

                var xImpost = (XElement)DynamicHelper.ConvertToXml(impostoNode, "imposto");
                var imposto = _xmlDoc.ReadNode(xImpost.CreateReader()) as XmlElement;

                // det starts as an empty node; its attribute and children are added as DOM nodes
                // after ReadNode.
                dynamic det = new System.Dynamic.ExpandoObject();

                var detNumItem = _xmlDoc.CreateAttribute("nItem");
                // Written with the invariant culture so the number never picks up culture-specific
                // digits or grouping.
                detNumItem.Value = sequencial.ToString(CultureInfo.InvariantCulture);
                sequencial++;

                var xDet = (XElement)DynamicHelper.ConvertToXml(det, "det");

                var detail = _xmlDoc.ReadNode(xDet.CreateReader()) as XmlElement;

                if (detail != null)
                {
                    detail.Attributes.Append(detNumItem);


                    // Inside det, prod comes first, then imposto, then the optional infAdProd.
                    detail.AppendChild(prod);

                    detail.AppendChild(imposto);

                    if (!string.IsNullOrEmpty(item.InformacaoComplementar))
                    {
                        // infAdProd starts from an empty node and gets its text through SetValue,
                        // cut to 500 characters.
                        dynamic infAdprod = new System.Dynamic.ExpandoObject();
                        var infAd = (XElement)DynamicHelper.ConvertToXml(infAdprod, "infAdProd");
                        infAd.SetValue(Left(item.InformacaoComplementar, 500));
                        detail.AppendChild(_xmlDoc.ReadNode(infAd.CreateReader()) as XmlElement);
                    }

                }
                // The element is added to the result list even when the null check above failed.
                produtos.Add(detail);

                #endregion
            }
            return produtos;
        }

        /// <summary>
        /// Builds total; DescAcrEntr with vAcresSubtot is added only when Total exists and the
        /// surcharge is positive, otherwise total has no children set.
        /// </summary>
        private XmlElement GerarElementoTotal()
        {
            dynamic totalNode = new System.Dynamic.ExpandoObject();
            dynamic descAcrEntrNode = new System.Dynamic.ExpandoObject();

            if (_satModel.Total != null)
            {
                if (_satModel.Total.vAcresSubtot > 0)
                {
                    descAcrEntrNode.vAcresSubtot = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _satModel.Total.vAcresSubtot).Replace(',', '.');
                    totalNode.DescAcrEntr = descAcrEntrNode;
                }
            }

            var xTotal = (XElement)DynamicHelper.ConvertToXml(totalNode, "total");
            return _xmlDoc.ReadNode(xTotal.CreateReader()) as XmlElement;
        }

        /// <summary>
        /// Wraps every payment element from GerarElementoPgto in one pgto element; with no
        /// payments, pgto is written empty.
        /// </summary>
        private XmlElement GerarElementosPagamento()
        {
            var vPagtos = GerarElementoPgto();

            var pagtos = _xmlDoc.CreateElement("pgto");
            foreach (var pagto in vPagtos)
            {
                pagtos.AppendChild(pagto);
            }

            return pagtos;

        }

        /// <summary>
        /// Builds one MP element per entry in PagamentosSat, in enumeration order.
        /// </summary>
        private IList<XmlElement> GerarElementoPgto()
        {
            var vPagtos = new List<XmlElement>();


            foreach (var pg in _satModel.PagamentosSat)
            {
                dynamic pagItem = new System.Dynamic.ExpandoObject();
                pagItem.cMP = pg.CodMeioPagto;
                // The payment value uses two decimals, e.g. 35 becomes "35.00".
                pagItem.vMP = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", pg.Valor).Replace(',', '.').Replace(',', '.');
                // The card accreditor code is written only when positive and left-padded to three
                // digits, e.g. 5 becomes "005".
                if (pg.CredenciadoraCartao > 0)
                    pagItem.cAdmC = pg.CredenciadoraCartao.ToString().PadLeft(3, '0');

                var xMP = (XElement)DynamicHelper.ConvertToXml(pagItem, "MP");
                var mp = _xmlDoc.ReadNode(xMP.CreateReader()) as XmlElement;
                vPagtos.Add(mp);
            }
            return vPagtos;
        }

        /// <summary>
        /// A null text returns null and no infAdic is written; an empty string still yields
        /// infAdic, just without infCpl.
        /// </summary>
        private XmlElement GerarElementoInfoAdicional()
        {
            if (_satModel.InformacoesAdicionais == null)
                return null;

            dynamic infAdNode = new System.Dynamic.ExpandoObject();
            if (!string.IsNullOrEmpty(_satModel.InformacoesAdicionais))
                infAdNode.infCpl = Left(_satModel.InformacoesAdicionais, 5000);

            var xInfoAdic = (XElement)DynamicHelper.ConvertToXml(infAdNode, "infAdic");
            return _xmlDoc.ReadNode(xInfoAdic.CreateReader()) as XmlElement;
        }

        #endregion

        /// <summary>
        /// Truncates to at most maxLength characters, e.g. Left("ABCDEFG", 3) gives "ABC"; null or
        /// empty input is returned unchanged.
        /// </summary>
        private string Left(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;

            // A negative limit is treated as its absolute value, so -3 behaves like 3 and
            // Substring never gets a negative length.
            maxLength = Math.Abs(maxLength);

            return (value.Length <= maxLength
                   ? value
                   : value.Substring(0, maxLength));
        }
    }
}
