/*
 * Builds the NF-e transp XML element, holding the freight mode, an optional carrier block and one
 * volume entry per package with its seals. Values from _notaModel.InformacoesTransporte are
 * gathered into ExpandoObjects and converted by DynamicHelper.ConvertToXml into XElements. Each
 * XElement is then loaded into _xmlDoc through ReadNode, so the nodes belong to that document and
 * can be appended to one another.
 */
using CentralSAT;
using FrameworkMVC.Classes;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        /// <summary>
        /// modalidadeFrete is always written as modFrete; when the note has no transport info, the
        /// element carries only that field.
        /// </summary>
        private XmlElement GerarElementoTransp(int modalidadeFrete)
        {

            InformacoesTransporte dadosTransp = _notaModel.InformacoesTransporte;

            dynamic transp = new ExpandoObject();
            transp.modFrete = modalidadeFrete;
            if (dadosTransp != null)
            {
                dynamic transporta = new ExpandoObject();
                if (!String.IsNullOrEmpty(dadosTransp.TipoPessoa))
                {
                    if (dadosTransp.TipoPessoa == "Juridica")
                    {
                        // The same number feeds both CNPJ and CPF, zero-padded to 14 or 11 digits,
                        // e.g. 1234 becomes "00000000001234". Any non-empty type other than
                        // "Juridica" yields a CPF.
                        transporta.CNPJ = dadosTransp.NumCNPJ.ToString().PadLeft(14, '0');
                    }
                    else
                    {
                        transporta.CPF = dadosTransp.NumCNPJ.ToString().PadLeft(11, '0');
                    }
                }
                if (!String.IsNullOrEmpty(dadosTransp.RazaoSocial)) transporta.xNome = Uteis.FormataValor(dadosTransp.RazaoSocial, 60);
                if(_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
                {
                    // For version 3.10, an IE equal to "ISENTO" in any letter case is left out;
                    // other versions write it unchanged.
                    if (!String.IsNullOrEmpty(dadosTransp.NumInscricaoEstadual) && dadosTransp.NumInscricaoEstadual.ToUpper() != "ISENTO")
                        transporta.IE = dadosTransp.NumInscricaoEstadual;
                }
                else
                {
                    if (!String.IsNullOrEmpty(dadosTransp.NumInscricaoEstadual)) transporta.IE = dadosTransp.NumInscricaoEstadual;
                }

                // Street and number are joined as "Logradouro,Numero" with no space, so an empty
                // number still leaves a trailing comma.
                if (!String.IsNullOrEmpty(dadosTransp.Logradouro)) transporta.xEnder = Uteis.FormataValor(String.Format("{0},{1}", dadosTransp.Logradouro, dadosTransp.Numero), 60);
                if (!String.IsNullOrEmpty(dadosTransp.UF)) transporta.UF = dadosTransp.UF;
                transp.transporta = transporta;
            }
            XElement elementoTransp = ((XElement)DynamicHelper.ConvertToXml(transp, "transp"));
            // ReadNode creates the node in _xmlDoc, which the later AppendChild calls need, since
            // XmlDocument rejects nodes owned by another document.
            XmlElement elemRetorno = _xmlDoc.ReadNode(elementoTransp.CreateReader()) as XmlElement;

            if (dadosTransp != null)
            {
                // Tratar as embalagens.
                if (dadosTransp.ListaEmbalagens != null)
                {
                    // Each package becomes its own vol element; fields that are empty, zero or
                    // negative are simply not written.
                    foreach (InformacoesTransporte.Embalagem itemEmb in dadosTransp.ListaEmbalagens)
                    {
                        dynamic emb = new ExpandoObject();
                        if (itemEmb.Quantidade > 0) emb.qVol = itemEmb.Quantidade;
                        if (!String.IsNullOrEmpty(itemEmb.Especie)) emb.esp = Uteis.FormataValor(itemEmb.Especie,60);
                        if (!String.IsNullOrEmpty(itemEmb.Marca)) emb.marca = Uteis.FormataValor(itemEmb.Marca,60);
                        if (!String.IsNullOrEmpty(itemEmb.Numeracao)) emb.nVol = Uteis.FormataValor(itemEmb.Numeracao,60);
                        // Weights get exactly three decimals with a dot separator, e.g. 12.3456
                        // becomes "12.346".
                        if (itemEmb.PesoLiquido > 0) emb.pesoL = String.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.000}", itemEmb.PesoLiquido).Replace(',', '.');
                        if (itemEmb.PesoBruto > 0) emb.pesoB = String.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.000}", itemEmb.PesoBruto).Replace(',', '.');

                        // Trata os lacres.
                        List<XmlElement> elemLacres = new List<XmlElement>();
                        if (itemEmb.Lacres!=null && itemEmb.Lacres.Count>0)
                        {
                            foreach(string numLacre in itemEmb.Lacres)
                            {
                                dynamic lacre = new ExpandoObject();
                                lacre.nLacre = Uteis.FormataValor(numLacre, 60);
                                // Every seal number becomes a separate lacres element holding one
                                // nLacre child.
                                XElement elemLacre = ((XElement)DynamicHelper.ConvertToXml(lacre, "lacres"));
                                XmlElement elemLacre1 = _xmlDoc.ReadNode(elemLacre.CreateReader()) as XmlElement;
                                elemLacres.Add(elemLacre1);
                            }
                        }

                        XElement elementoEmb = ((XElement)DynamicHelper.ConvertToXml(emb, "vol"));
                        XmlElement elemRetorno2 = _xmlDoc.ReadNode(elementoEmb.CreateReader()) as XmlElement;
                        // If either conversion gives no element, this package and its seals are
                        // dropped with no error; otherwise the seals are added after the volume's
                        // own fields.
                        if (elemRetorno != null && elemRetorno2 != null)
                        {
                            foreach(XmlElement itemLacre in elemLacres)
                            {
                                elemRetorno2.AppendChild(itemLacre);
                            }
                            elemRetorno.AppendChild(elemRetorno2);
                        }
                    }
                }
            }
            return elemRetorno;
        }
    
    }
}
