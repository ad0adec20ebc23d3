/*
 * Builds the ide element of an NF-e from the given identification data and the partial class's
 * shared state. Fields are set one by one on a dynamic ExpandoObject, converted to an XElement by
 * DynamicHelper and read into _xmlDoc. _notaModel.VersaoNfe decides the field set: version 2.00
 * writes dEmi, while 3.10 writes dhEmi, idDest, indFinal and indPres.
 */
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
        private XmlElement GerarElementoIde(IdentificacaoEValoresDaNFe dadosNFe)
        {
            dynamic ide = new ExpandoObject();
            ide.cUF = dadosNFe.CodUF;
            // cNF is padded with zeros to eight digits, so 123 becomes "00000123".
            ide.cNF = string.Format("{0:D8}", dadosNFe.CampoChaveNfe);
            ide.natOp = Uteis.FormataValor(dadosNFe.NatOperacao, 60);

            ide.indPag = dadosNFe.IndFormaPagto;
            ide.mod = dadosNFe.Modelo;
            ide.serie = dadosNFe.Serie;
            ide.nNF = dadosNFe.NumeroDocumento;
            // Any version other than 2.00 or 3.10 throws, so no element is produced.
            switch (_notaModel.VersaoNfe)
            {
                case EnumVersaoNfe.Versao200:
                    ide.dEmi = dadosNFe.DataEmissao;
                    break;

                case EnumVersaoNfe.Versao310:
                    ide.dhEmi = dadosNFe.DataHoraEmissaoUtc;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            ide.tpNF = dadosNFe.TipoMovimento;
            if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
            {
                // idDest is 3 when the recipient's UF is "EX", 1 when both UFs match and 2 when
                // they differ.
                if (_notaModel.InformacoesDestinatario.UF == "EX")
                {
                    ide.idDest = 3;
                }
                else if (_notaModel.InformacoesEmitente.UF == _notaModel.InformacoesDestinatario.UF)
                {
                    ide.idDest = 1;
                }
                else if (_notaModel.InformacoesEmitente.UF != _notaModel.InformacoesDestinatario.UF)
                {
                    ide.idDest = 2;
                }
            }
            ide.cMunFG = dadosNFe.CodMunicipio;
            ide.tpImp = TipoImpressao;
            ide.tpEmis = TipoEmissao;
            ide.cDV = DigitoVerficador;
            ide.tpAmb = TipoAmbiente;
            ide.finNFe = dadosNFe.FinalidadeNFe;
            if (_notaModel.VersaoNfe == EnumVersaoNfe.Versao310)
            {
                // Only a FlagConsumidorFinal of exactly 1 gives 1; any other value gives 0.
                ide.indFinal = (_notaModel.InformacoesDestinatario.FlagConsumidorFinal == 1 ? 1 : 0);
                // indPres is 9 only when FinalidadeNFe is 1, and 0 for every other purpose.
                if (dadosNFe.FinalidadeNFe == 1)
                {
                    ide.indPres = 9;
                }
                else
                {
                    ide.indPres = 0;
                }
            }

            ide.procEmi = ProcessoEmissao;
            ide.verProc = Uteis.FormataValor(VersaoProcessoEmissao, 20);

            XElement xIde = DynamicHelper.ConvertToXml(ide, "ide");
            // ReadNode creates the node owned by _xmlDoc, so the caller can append it there.
            return _xmlDoc.ReadNode(xIde.CreateReader()) as XmlElement;
        }

    }
}
