/*
 * Builds a SAT CFe XML document from a SatModel and keeps it in one XmlDocument, which ToString,
 * GetXML and Salvar read back. ProcessarXmlSat clears the document, writes the declaration and CFe
 * root, and calls GerarElementoNFe. GerarElementoNFe assembles infCFe by calling each section
 * builder in output order. The builders fill an ExpandoObject, turn it into an XElement with
 * DynamicHelper.ConvertToXml, and import it with ReadNode. The SemDest flag links two steps:
 * GerarElementoDest sets it, and the later entrega check reads it.
 */
using CentralSAT;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FrameworkMVC.UtilsEspecificos.SAT
{
  /// <summary>
  /// Classe que criarar os XMLs compativeis para especificação do sistema SAT - E-COF 
  /// </summary>
  public partial class SatXML
  {
    /// <summary>
    /// Reused across calls; ProcessarXmlSat must run before it is read or saved.
    /// </summary>
    private XmlDocument _xmlDoc;

    private SatModel _satModel;

    /// <summary>
    /// Set to true only by GerarElementoDest; nothing here sets it back to false after
    /// construction.
    /// </summary>
    private bool SemDest;

    public SatXML(SatModel satModel)
    {
      _xmlDoc = new XmlDocument();
      _satModel = satModel;
      SemDest = false;
    }

    public override string ToString()
    {
      return _xmlDoc.OuterXml;
    }

    public void ProcessarXmlSat()
    {
      // Clears earlier content so repeated calls do not stack a second declaration and root.
      _xmlDoc.RemoveAll();
      XmlDeclaration xmlDeclaration = _xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
      _xmlDoc.AppendChild(xmlDeclaration);

      XmlElement cFeNode = _xmlDoc.CreateElement("CFe");
      _xmlDoc.AppendChild(cFeNode);

      XmlElement infNFeNode = GerarElementoNFe();
      cFeNode.AppendChild(infNFeNode);

      _xmlDoc.AppendChild(cFeNode);
    }

    public void Salvar(string path)
    {
      _xmlDoc.Save(path);
    }

    public string GetXML()
    {
      return _xmlDoc.OuterXml;
    }

    private XmlElement GerarElementoNFe()
    {
      //Carregar dados do Model
      var identificacaoSat = _satModel.IdentificacaoEValoresSat;

      XmlElement infCFeNode = _xmlDoc.CreateElement("infCFe");
      XmlAttribute versaoDadosEntAttribute = _xmlDoc.CreateAttribute("versaoDadosEnt");
      // Any version other than Versao007, including Versao006, writes "0.06".
      switch (_satModel.VersaoSat)
      {
        case EnumVersaoSat.Versao006:
          versaoDadosEntAttribute.Value = "0.06";
          break;
        case EnumVersaoSat.Versao007:
          versaoDadosEntAttribute.Value = "0.07";
          break;
        default:
          versaoDadosEntAttribute.Value = "0.06";
          break;
      }
      infCFeNode.Attributes.Append(versaoDadosEntAttribute);

      XmlElement ideNode = GerarElementoIde(identificacaoSat);
      infCFeNode.AppendChild(ideNode);

      XmlElement emitNode = GerarElementoEmit();
      infCFeNode.AppendChild(emitNode);

      // Must run before the SemDest check below, because this call is what sets the flag.
      XmlElement destNode = GerarElementoDest();
      infCFeNode.AppendChild(destNode);

      if (!SemDest)
      {
        XmlElement entregaNode = GerarElementoEntrega();
        if (entregaNode != null)
        {
          infCFeNode.AppendChild(entregaNode);
        }
      }

      IList<XmlElement> detNodes = GerarElementosItens();
      foreach (var nodeElement in detNodes)
        infCFeNode.AppendChild(nodeElement);

      XmlElement totalNode = GerarElementoTotal();
      infCFeNode.AppendChild(totalNode);

      XmlElement pagNodes = GerarElementosPagamento();
      infCFeNode.AppendChild(pagNodes);

      XmlElement infAdicNode = GerarElementoInfoAdicional();
      if (infAdicNode != null)
      {
        infCFeNode.AppendChild(infAdicNode);
      }

      return infCFeNode;
    }

    private XmlElement GerarElementoIde(IdentificacaoValoresSat dadosSat)
    {
      dynamic identificacao = new System.Dynamic.ExpandoObject();
      // Left-pads to 14 digits, e.g. "1234" becomes "00000000001234".
      identificacao.CNPJ = dadosSat.CnpjEmpresaDesenvolvedora.PadLeft(14, '0');
      identificacao.signAC = dadosSat.AssinaturaAplicativoComercial;
      identificacao.numeroCaixa = dadosSat.NumeroCaixa;
      XElement ideElement = DynamicHelper.ConvertToXml(identificacao, "ide");
      // ReadNode creates the node inside _xmlDoc so the caller can append it to infCFe.
      return _xmlDoc.ReadNode(ideElement.CreateReader()) as XmlElement;
    }

    private XmlElement GerarElementoEmit()
    {
      //Carregar dados do Model
      var dadosEmit = _satModel.InfoEmitente;

      dynamic emitente = new System.Dynamic.ExpandoObject();

      emitente.CNPJ = dadosEmit.NumCpfCnpj.PadLeft(14, '0');
      emitente.IE = dadosEmit.NumInscricaoEstadual;
      // An empty municipal registration adds no IM member to the ExpandoObject.
      if (!string.IsNullOrEmpty(dadosEmit.NumInscricaoMunicipal))
        emitente.IM = dadosEmit.NumInscricaoMunicipal;
      emitente.indRatISSQN = dadosEmit.RateioDescontoIssqn;

      XElement emitElement = DynamicHelper.ConvertToXml(emitente, "emit");
      return _xmlDoc.ReadNode(emitElement.CreateReader()) as XmlElement;
    }

    private XmlElement GerarElementoDest()
    {
      var dadosDest = _satModel.InfoDestinatario;
      dynamic destinatario = new System.Dynamic.ExpandoObject();

      // A missing document sets SemDest and leaves the ExpandoObject empty, which is still
      // converted as "dest".
      if (string.IsNullOrEmpty(dadosDest.NumCpfCnpj))
      {
        SemDest = true;
      }
      else
      {
        // A TipoPessoa starting with "J" pads the number to a 14-digit CNPJ; any other value pads
        // it to an 11-digit CPF.
        if (dadosDest.TipoPessoa.StartsWith("J"))
          destinatario.CNPJ = dadosDest.NumCpfCnpj.PadLeft(14, '0');
        else
          destinatario.CPF = dadosDest.NumCpfCnpj.PadLeft(11, '0');
        // xNome is added only when RazaoSocial is non-empty, and is passed through Left with 60.
        if (!string.IsNullOrEmpty(dadosDest.RazaoSocial))
          destinatario.xNome = Left(dadosDest.RazaoSocial, 60);
      }

      XElement destElement = DynamicHelper.ConvertToXml(destinatario, "dest");
      return _xmlDoc.ReadNode(destElement.CreateReader()) as XmlElement;
    }
  }
}
