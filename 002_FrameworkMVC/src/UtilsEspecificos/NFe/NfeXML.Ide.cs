using CentralSAT;
using System;
using System.Dynamic;
using System.Xml;
using System.Xml.Linq;
using FrameworkMVC.Classes;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        /// <summary>
        /// Builds the "ide" element from an ExpandoObject; property assignment order is the child
        /// element order in the output, so reordering assignments reorders the XML.
        /// </summary>
        private XmlElement GerarElementoIde(IdentificacaoEValoresDaNFe dadosNFe)
        {
            dynamic incNFe = new ExpandoObject();
            incNFe.cUF = dadosNFe.CodUF;
            // Pads the key field to eight digits, e.g. 1234 becomes "00001234".
            incNFe.cNF = string.Format("{0:D8}", dadosNFe.CampoChaveNfe);
            incNFe.natOp = Uteis.FormataValor(dadosNFe.NatOperacao, 60);

            incNFe.indPag = dadosNFe.IndFormaPagto;
            incNFe.mod = dadosNFe.Modelo;
            incNFe.serie = dadosNFe.Serie;
            incNFe.nNF = dadosNFe.NumeroDocumento;
            // Only layouts 200 and 310 are handled; any other version throws before anything else
            // is written.
            switch (_notaModel.VersaoNfe)
            {
                case EnumVersaoNfe.Versao200:
                    incNFe.dEmi = dadosNFe.DataEmissao;
                    break;

                case EnumVersaoNfe.Versao310:
                    incNFe.dhEmi = dadosNFe.DataHoraEmissaoUtc;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            incNFe.tpNF = dadosNFe.TipoMovimento;
            if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
            {
                // "EX" is checked first so a foreign destination yields 3 regardless of the
                // issuer's state.
                if (_notaModel.InformacoesDestinatario.UF == "EX")
                {
                    incNFe.idDest = 3;
                }
                else if (_notaModel.InformacoesEmitente.UF == _notaModel.InformacoesDestinatario.UF)
                {
                    incNFe.idDest = 1;
                }
                else if (_notaModel.InformacoesEmitente.UF != _notaModel.InformacoesDestinatario.UF)
                {
                    incNFe.idDest = 2;
                }
            }
            incNFe.cMunFG = dadosNFe.CodMunicipio;
            incNFe.tpImp = TipoImpressao;
            incNFe.tpEmis = TipoEmissao;
            incNFe.cDV = DigitoVerficador;
            incNFe.tpAmb = TipoAmbiente;
            incNFe.finNFe = dadosNFe.FinalidadeNFe;
            if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
            {
                // Any flag value other than 1 is written as 0.
                incNFe.indFinal = (_notaModel.InformacoesDestinatario.FlagConsumidorFinal == 1 ? 1 : 0);
                // Purpose 1 gets presence 9; every other purpose gets 0.
                if (dadosNFe.FinalidadeNFe == 1)
                {
                    incNFe.indPres = 9;
                }
                else
                {
                    incNFe.indPres = 0;
                }
            }

            incNFe.procEmi = ProcessoEmissao;
            incNFe.verProc = Uteis.FormataValor(VersaoProcessoEmissao, 20);

            XElement xEmit = DynamicHelper.ConvertToXml(incNFe, "ide");
            // Imports the node into _xmlDoc so the caller can append it to that document.
            return _xmlDoc.ReadNode(xEmit.CreateReader()) as XmlElement;
        }

    }
}
