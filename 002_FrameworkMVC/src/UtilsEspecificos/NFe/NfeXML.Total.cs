/*
 * Builds the totals element of an NF-e draft from the note's aggregated values. Each amount is
 * read from the dynamic dadosNFe and written as a string with two decimals and a dot separator
 * into an ExpandoObject. That object is nested under ICMSTot, turned into an XElement named total
 * by DynamicHelper, and then read into _xmlDoc as an XmlElement. Which optional fields appear
 * depends on _notaModel.VersaoNfe and FlagGeraTotalPartilhaICMS.
 */
#region using

using CentralSAT;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Globalization;
using System.Security.Policy;
#endregion

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        #region Nfe Rascunho
    /// <summary>
    /// dadosNFe is dynamic, so a missing property or a non-numeric value fails only at run time,
    /// when that member is read.
    /// </summary>
    private XmlElement GerarElementoTotal(dynamic dadosNFe)
		{
			
			dynamic icmsTot = new ExpandoObject();
			// The invariant culture pattern gives two decimals, so a value of 1234.5 becomes
			// "1234.50".
			icmsTot.vBC = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorBaseICMS).Replace(',', '.');
			icmsTot.vICMS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorICMS).Replace(',', '.');
			// vICMSDeson is written only when the note is set to Versao310.
			if (this._notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
			{
				icmsTot.vICMSDeson = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorICMSDesonerado).Replace(',', '.');
			}
			// The three partilha fields are written together when any amount is above zero, or
			// when the flag is set. With the flag set and all amounts zero, each field holds
			// "0.00".
			if (dadosNFe.ValorFCP > 0 || dadosNFe.ValorPartilhaICMSOrigem > 0 || dadosNFe.ValorPartilhaICMSDestino > 0 || this.FlagGeraTotalPartilhaICMS)
			{
				icmsTot.vFCPUFDest = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorFCP).Replace(',', '.');
				icmsTot.vICMSUFDest = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorPartilhaICMSDestino).Replace(',', '.');
				icmsTot.vICMSUFRemet = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorPartilhaICMSOrigem).Replace(',', '.');
			}
			icmsTot.vBCST = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorBaseICMSST).Replace(',', '.');
			icmsTot.vST = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorICMSST).Replace(',', '.');
			icmsTot.vProd = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorProdutos).Replace(',', '.');
			icmsTot.vFrete = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorFrete).Replace(',', '.');
			icmsTot.vSeg = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorSeguro).Replace(',', '.');
			icmsTot.vDesc = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorDescProdutos).Replace(',', '.');
			icmsTot.vII = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorII).Replace(',', '.');
			icmsTot.vIPI = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorIPI).Replace(',', '.');
			icmsTot.vPIS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorPIS).Replace(',', '.');
			icmsTot.vCOFINS = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorCOFINS).Replace(',', '.');
			icmsTot.vOutro = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorDespesas).Replace(',', '.');
			icmsTot.vNF = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", dadosNFe.ValorTotalNota).Replace(',', '.');
			dynamic total = new ExpandoObject();
			((IDictionary<string, object>)total).Add("ICMSTot", icmsTot);
			// The wrapper's single key makes ICMSTot the only child of the total element.
			XElement xelement = DynamicHelper.ConvertToXml(total, "total");
			// ReadNode creates the node in _xmlDoc, so the caller can append the result to that
			// document.
			XmlElement result = _xmlDoc.ReadNode(xelement.CreateReader()) as XmlElement;
			return result;
		}
        #endregion
    }
}
