/*
 * Builds the issuer ("emit") element of the invoice XML from the issuer data in _notaModel.
 * Address fields go into one dynamic object, which is nested inside a second one holding the tax
 * ID, names, state registration and CRT. DynamicHelper.ConvertToXml turns that object into an
 * XElement, which is then read into _xmlDoc.
 */
using CentralSAT;
using System;
using System.Xml;
using FrameworkMVC.UtilsEspecificos.NFe;
using System.Dynamic;
using System.Xml.Linq;
using FrameworkMVC.Classes;
using Utils;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        #region Metodos Privados

        private XmlElement GerarElementoEmit()
        {
            var modelEmit = _notaModel.InformacoesEmitente;
            dynamic enderEmit = new System.Dynamic.ExpandoObject();
            enderEmit.xLgr = modelEmit.Logradouro.FormataValor(60);

            // A null or empty street number is written as "s/n".
            enderEmit.nro = String.IsNullOrEmpty(modelEmit.Numero) ? "s/n" : modelEmit.Numero.FormataValor(60);

            enderEmit.xBairro = modelEmit.Bairro.FormataValor(60);
            enderEmit.cMun = modelEmit.CodMunicipio;
            enderEmit.xMun = modelEmit.NomeMunicipio.FormataValor(60);
            enderEmit.UF = modelEmit.UF.FormataValor(2);
            // Strips hyphens and left-pads with zeros, e.g. "1234-567" becomes "1234567" and then
            // "01234567".
            enderEmit.CEP = modelEmit.CEP.Replace("-", "").PadLeft(8, '0');
            enderEmit.cPais = modelEmit.CodPais;
            enderEmit.xPais = modelEmit.NomePais.FormataValor(60);
            enderEmit.fone = modelEmit.TelefoneCom1;

            dynamic emit = new System.Dynamic.ExpandoObject();
            //---------------------Pessoa Juridica----------------------
            if (modelEmit.TipoPessoa == "Juridica")
            {
                emit.CNPJ = modelEmit.NumCNPJ.PadLeft(14, '0');
            }
            else //Pessoa Fisica
            {
                emit.CPF = modelEmit.NumCNPJ.PadLeft(11, '0');
            }

            emit.xNome = modelEmit.RazaoSocial.FormataValor(60);
            emit.xFant = modelEmit.NomeFantasia.FormataValor(60);
            emit.enderEmit = enderEmit;
            emit.IE = modelEmit.NumInscricaoEstadual.FormataValor(14);
            emit.CRT = modelEmit.CRT;



            XElement designationEmitElement = DynamicHelper.ConvertToXml(emit, "emit");
            // ReadNode creates a node owned by _xmlDoc but does not insert it, so the caller must
            // append the returned element.
            return _xmlDoc.ReadNode(designationEmitElement.CreateReader()) as XmlElement;
        }
        #endregion
    }
}
