/*
 * Builds one NFref element for a referenced document, filling only the child group that matches
 * the document's type. The values are collected in a dynamic object, turned into a LINQ element by
 * DynamicHelper.ConvertToXml, and then read into the shared _xmlDoc so the caller gets a node that
 * belongs to that document.
 */
using CentralSAT;

namespace FrameworkMVC.UtilsEspecificos.NFe
{

    public partial class NfeXML
    {
        private System.Xml.XmlElement GerarNotasFiscaisReferenciadas(NotaFiscalReferenciada nota)
        {
            // Each handled case adds exactly one member to refNfs, so the output carries a single
            // reference group.
            dynamic refNfs = new System.Dynamic.ExpandoObject();

            switch (nota.TipoDocumentoReferenciado)
            {
                case TipoRefDocumento.NFeModelo55:

                    // A model 55 reference needs only the access key, with no nested group.
                    refNfs.refNFe = nota.ChaveAcesso;

                    break;
                case TipoRefDocumento.NFModelo1:

                    // A nested ExpandoObject is used so that these fields sit under their own
                    // child group rather than directly under NFref.
                    dynamic refNF = new System.Dynamic.ExpandoObject();


                    refNF.cUF = nota.CodUFEmitente;
                    refNF.AAMM = nota.AnoMesEmissao;
                    refNF.CNPJ = nota.CnpjEmitente;
                    refNF.mod = nota.Modelo;
                    refNF.serie = nota.Serie;
                    refNF.nNF = nota.NumeroDocumento;

                    refNfs.refNF = refNF;

                    break;
                case TipoRefDocumento.NFProdutorRural:

                    dynamic refNFProdutorRural = new System.Dynamic.ExpandoObject();


                    refNFProdutorRural.cUF = nota.CodUFEmitente;
                    refNFProdutorRural.AAMM = nota.AnoMesEmissao;
                    refNFProdutorRural.CNPJ = nota.CnpjEmitente;
                    refNFProdutorRural.CPF = nota.CpfEmitente;
                    refNFProdutorRural.IE = nota.NumInscricaoEstadual;
                    refNFProdutorRural.mod = nota.Modelo;
                    refNFProdutorRural.serie = nota.Serie;
                    refNFProdutorRural.nNF = nota.NumeroDocumento;

                    refNFProdutorRural.refCTe = nota.ChaveAcesso;
                    refNfs.refNFP = refNFProdutorRural;

                    break;
                case TipoRefDocumento.CupomFiscal:
                    dynamic refECF = new System.Dynamic.ExpandoObject();

                    refECF.mod = nota.ModeloCupomFiscal;
                    refECF.nECF = nota.SeqCupomFiscal;
                    refECF.nCOO = nota.NumeroCupomFiscalCOO;

                    refNfs.refECF = refECF;
                    break;
                // Any other type leaves refNfs with no members before conversion.
                default:
                    break;
            }





            System.Xml.Linq.XElement element = DynamicHelper.ConvertToXml(refNfs, "NFref");


            // The as cast yields null instead of throwing if the node read is not an element.
            return _xmlDoc.ReadNode(element.CreateReader()) as System.Xml.XmlElement;
        }


    }
}
