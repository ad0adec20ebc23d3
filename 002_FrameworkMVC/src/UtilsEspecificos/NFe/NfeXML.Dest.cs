/*
 * Builds the recipient "dest" element of the NF-e XML from the note model's recipient data. Fields
 * go onto a dynamic ExpandoObject with a nested enderDest address, then DynamicHelper.ConvertToXml
 * turns it into an XElement that is read into _xmlDoc.
 */
using CentralSAT;
using FrameworkMVC.Classes;
using System;
using System.Dynamic;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
  public partial class NfeXML
  {
    #region Private Methods
    
    private XmlElement GerarElementoDest()
    {

      var dest = _notaModel.InformacoesDestinatario;
      dynamic destinatario = new ExpandoObject();

      // Any TipoPessoa other than "Juridica" is sent as a CPF; numbers are zero-padded on the
      // left, so "1234567890" becomes "01234567890".
      if (dest.TipoPessoa == "Juridica") destinatario.CNPJ = dest.NumCNPJ.PadLeft(14, '0');
      else destinatario.CPF = dest.NumCNPJ.PadLeft(11, '0');

      if (TipoAmbiente == 2)
        destinatario.xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
      else
        destinatario.xNome = Uteis.FormataValor(dest.RazaoSocial, 60);


      dynamic enderDest = new ExpandoObject();
      enderDest.xLgr = Uteis.FormataValor(dest.Logradouro, 60);
      enderDest.nro = string.IsNullOrEmpty(dest.Numero) ? "s/n" : Uteis.FormataValor(dest.Numero, 60);
      enderDest.xBairro = Uteis.FormataValor(dest.Bairro, 60);
      enderDest.cMun = dest.CodMunicipio;
      enderDest.xMun = Uteis.FormataValor(dest.NomeMunicipio, 60);
      enderDest.UF = Uteis.FormataValor(dest.UF, 2);
      // CEP "1234-567" becomes "01234567".
      enderDest.CEP = dest.CEP.Replace("-", "").PadLeft(8, '0');
      enderDest.cPais = dest.CodPais;
      enderDest.xPais = Uteis.FormataValor(dest.NomePais, 60);
      enderDest.fone = dest.TelefoneCom1;

      destinatario.enderDest = enderDest;
      


      if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
        destinatario.indIEDest = dest.IdentificacaoDestinatario;

      if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
      {
        // Version 3.10 omits IE when it is empty, "ISENTO" in any letter case, or when
        // IdentificacaoDestinatario is 9; other versions copy it unchanged.
        if (!string.IsNullOrEmpty(dest.NumInscricaoEstadual) && dest.NumInscricaoEstadual.ToUpper()!="ISENTO" && dest.IdentificacaoDestinatario != 9) destinatario.IE = dest.NumInscricaoEstadual;
      }
      else
        destinatario.IE = dest.NumInscricaoEstadual;

      XElement x = DynamicHelper.ConvertToXml(destinatario, "dest");

      // ReadNode creates the node in _xmlDoc's context, so the caller can append it to that
      // document.
      return _xmlDoc.ReadNode(x.CreateReader()) as XmlElement;

    }    
    

    #endregion Private Methods;


  }
}
