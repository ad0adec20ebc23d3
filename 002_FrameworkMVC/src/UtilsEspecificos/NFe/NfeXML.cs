/*
 * Builds an NF-e submission batch as an XML document in memory from an NFeModel. ProcessarXmlNFe
 * clears the shared document, writes the declaration and the enviNFe root with its batch id, then
 * asks GerarElementoNFe for the NFe element. GerarElementoNFe derives the access key, stores it on
 * the model and on this object, and assembles the ide, emit, dest, items, total, transp, cobr and
 * additional-info blocks in a fixed order. TipoEmissao feeds the key, so it must be set before
 * processing, and ToString, GetXML and Salvar only return content after ProcessarXmlNFe has run.
 */
#region Declaração using's

using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;


#endregion Declaração using's

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    public partial class NfeXML
    {
        #region Declaração de atributos

        /// <summary>
        /// The one document every build writes into. ProcessarXmlNFe empties it first, so each call
        /// replaces the earlier output rather than adding to it.
        /// </summary>
        private XmlDocument _xmlDoc;

        /// <summary>
        /// Supplies the version, identification data and duplicates, and receives the generated
        /// access key in ChaveAcessoGerada.
        /// </summary>
        private NFeModel _notaModel;

        private Int32 _tipoImpressao;

        private Int32 _tipoEmissao;

        private Int32 _digitoVerficador;

        private Int32 _tipoAmbiente;

        /// <summary>
        /// Backing field for CampoChave. GerarElementoNFe overwrites it with the model's
        /// CampoChaveNfe, so a value set from outside does not survive a build.
        /// </summary>
        private Int32 _celulaChaveBarras;

        private string _chaveAcesso;
       
        /// <summary>
        /// Reset to false at the start of every GerarElementoNFe call.
        /// </summary>
        private Boolean _geraTotalPartilhaICMS = false;

        #endregion Declaração de atributos

        #region Declaração dos Campos Obrigatórios

        public Int32 TipoImpressao {
            get {
                return _tipoImpressao;
            }
            set {
                _tipoImpressao = value;
            }
        }

        /// <summary>
        /// Passed into the access-key base, so it must be assigned before ProcessarXmlNFe;
        /// otherwise the key is built with the default 0.
        /// </summary>
        public Int32 TipoEmissao {
            get {
               
                return _tipoEmissao;
            }
            set {
                _tipoEmissao = value;
            }
        }

        /// <summary>
        /// Receives the check digit computed from the key base during GerarElementoNFe.
        /// </summary>
        private Int32 DigitoVerficador {
            get {
                return _digitoVerficador;
            }
            set {
                _digitoVerficador = value;
            }
        }

        public Int32 TipoAmbiente {
            get {
                return _tipoAmbiente;
            }
            set {
                _tipoAmbiente = value;
            }
        }

        #endregion Declaração dos Campos Obrigatórios
        #region Declaração de propriedades

        public Int32 ProcessoEmissao {
            get;
            set;
        }

        public String VersaoProcessoEmissao {
            get;
            set;
        }

        public DateTime? DataHoraEntradaContingencia {
            get;
            set;
        }

        public String JustificativaContingencia {
            get;
            set;
        }

        public String ChaveAcesso {
            get {
                return _chaveAcesso;
            }
            set {
                _chaveAcesso = value;
            }
        }

        public Int32 CampoChave {
            get {
                return _celulaChaveBarras;
            }
            set {
                _celulaChaveBarras = value;
            }
        }

        private Boolean FlagGeraTotalPartilhaICMS {
            get {
                return _geraTotalPartilhaICMS;
            }
            set {
                _geraTotalPartilhaICMS = value;
            }
        }

        #endregion Declaração de propriedades
        #region Construtores

        /// <summary>
        /// Only stores the model and creates an empty document; no XML exists until ProcessarXmlNFe
        /// is called.
        /// </summary>
        public NfeXML(NFeModel notaModel) {
            _xmlDoc = new XmlDocument();

            _notaModel = notaModel ;
        }

        #endregion Construtores

        #region Métodos Principais

        /// <summary>
        /// Same result as GetXML; an empty string before the first build.
        /// </summary>
        public override string ToString() {
            return _xmlDoc.OuterXml;
        }

        /// <summary>
        /// Rebuilds the whole batch. For idLote 42 the result is an enviNFe root holding an idLote
        /// element with text 42, followed by the NFe element.
        /// </summary>
        public void ProcessarXmlNFe(Int64 idLote) {
            //// Remove todos os elementos anteriores ////////////////////
            _xmlDoc.RemoveAll();

            // Add the XML declaration to the document.
            XmlDeclaration xmlDeclaration = _xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

            _xmlDoc.AppendChild(xmlDeclaration);

            ///* root element *///
            XmlElement eleRoot = _xmlDoc.CreateElement("enviNFe");
            XmlAttribute xmlRootVerAtt = _xmlDoc.CreateAttribute("versao");
            // Only versions 2.00 and 3.10 map to text. Any other value throws after the
            // declaration was already appended, so the document then holds only that declaration.
            switch (_notaModel.VersaoNfe)
            {
                case EnumVersaoNfe.Versao200:
                    xmlRootVerAtt.Value = "2.00";
                    break;
                case EnumVersaoNfe.Versao310:
                    xmlRootVerAtt.Value = "3.10";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            eleRoot.Attributes.Append(xmlRootVerAtt);

            XmlAttribute xmlRootXmlnsAtt = _xmlDoc.CreateAttribute("xmlns");
            xmlRootXmlnsAtt.Value = @"http://www.portalfiscal.inf.br/nfe";
            eleRoot.Attributes.Append(xmlRootXmlnsAtt);

            _xmlDoc.AppendChild(eleRoot);

            ///* idLote *///
            XmlElement xmlIdLote = _xmlDoc.CreateElement("idLote");
            XmlText xmlIdLoteText = _xmlDoc.CreateTextNode(String.Format("{0}", idLote));
            xmlIdLote.AppendChild(xmlIdLoteText);
            eleRoot.AppendChild(xmlIdLote);

            ///* NFe *///
            XmlElement xmlNfe = GerarElementoNFe();
            eleRoot.AppendChild(xmlNfe);

            _xmlDoc.AppendChild(eleRoot);
        }

        /// <summary>
        /// XmlDocument.Save writes the current content to the path, replacing any existing file
        /// there.
        /// </summary>
        public void Salvar(String path) {
            _xmlDoc.Save(path);
        }

        public string GetXML()
        {
            return _xmlDoc.OuterXml;
        }

        #endregion Métodos principais

        #region Métodos Auxiliares

        /// <summary>
        /// Checks the key field, derives the access key and check digit, then builds every child
        /// block before appending them into infNFe in document order. Returns NFe detached; the
        /// caller places it under the root.
        /// </summary>
        private XmlElement GerarElementoNFe() {
            IdentificacaoEValoresDaNFe identNfe = _notaModel.IdentificacaoEValoresDaNFe;

            // Chave de acesso
            Int32 campoChave = identNfe.CampoChaveNfe;
            // Zero means the key field was not informed. The throw happens after enviNFe and
            // idLote were already written, so the document is left partial.
            if (campoChave == 0) {
                throw new FrameworkMVC.Code.IxviniaWebException("Não é possível gerar a Chave de acesso pois o CAMPO CHAVE da NFe não foi informado.");
            }
            else {
                CampoChave = campoChave;
            }

            FlagGeraTotalPartilhaICMS = false;

            // DataEmissao is parsed twice with DateTime.Parse, only for its year and month; text
            // that cannot be parsed raises FormatException.
            String chaveAcessoBase = GerarChaveAcessoBase(
                identNfe.CodUF,
                DateTime.Parse(identNfe.DataEmissao).Year,
                DateTime.Parse(identNfe.DataEmissao).Month,
                identNfe.NumCNPJEmit, identNfe.Modelo,
                identNfe.Serie,
                identNfe.NumeroDocumento,
                TipoEmissao, campoChave
            );
            String chaveAcessoComplt = GerarChaveAcesso(chaveAcessoBase);
            // The check digit is computed from the base key, not from the completed key.
            DigitoVerficador = CalcularDigitoVerificador(chaveAcessoBase);

            // Written to both the model and this object so callers can read the key once
            // processing ends.
            _notaModel.ChaveAcessoGerada = chaveAcessoComplt;
            ChaveAcesso = chaveAcessoComplt;

            ///* NFe *///
            XmlElement eleNFe = _xmlDoc.CreateElement("NFe");
            // NFe XMLNS attribute
            XmlAttribute xmlNFeXmlnsAtt = _xmlDoc.CreateAttribute("xmlns");
            xmlNFeXmlnsAtt.Value = @"http://www.portalfiscal.inf.br/nfe";
            eleNFe.Attributes.Append(xmlNFeXmlnsAtt);


            ///* infNFe *///
            XmlElement eleInfNFe = _xmlDoc.CreateElement("infNFe");
            // infNFe versao attribute
            XmlAttribute xmlInfNFeVerAtt = _xmlDoc.CreateAttribute("versao");
            // Must give the same value as the root versao; an unknown version throws here as well.
            switch (_notaModel.VersaoNfe)
            {
                case EnumVersaoNfe.Versao200:
                    xmlInfNFeVerAtt.Value = "2.00";
                    break;
                case EnumVersaoNfe.Versao310:
                    xmlInfNFeVerAtt.Value = "3.10";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            eleInfNFe.Attributes.Append(xmlInfNFeVerAtt);
            // infNFe Id attribute
            XmlAttribute xmlInfNFeIdAtt = _xmlDoc.CreateAttribute("Id");
            // The Id is the literal prefix NFe followed by the full access key, so a key K gives
            // Id NFeK.
            xmlInfNFeIdAtt.Value = String.Format("NFe{0}", chaveAcessoComplt);
            eleInfNFe.Attributes.Append(xmlInfNFeIdAtt);
            eleNFe.AppendChild(eleInfNFe);

            ///* ide *///
            XmlElement eleIde = GerarElementoIde(identNfe);

            ///* emit *///
            XmlElement eleEmit = GerarElementoEmit();

            ///* destTO *///
            XmlElement eleDest = GerarElementoDest();

            ///* entrega **///
            XmlElement eleEntrega = GerarElementoEntrega();

            ///* Itens *///
            IList<XmlElement> eleListaItens = GerarElementosItens();

            ///* total *///
            XmlElement eleTotal = GerarElementoTotal(identNfe);

            ///* transp *///
            XmlElement eleTransp = GerarElementoTransp(identNfe.TipoModalidadeFrete);

            XmlElement eleInfoAdicional = GerarElementoInfoAdicional();

            // Referenced notes go inside ide, one element per entry; a null or empty list adds
            // nothing.
            if (identNfe.NotasFiscaisReferenciadas != null && identNfe.NotasFiscaisReferenciadas.Count > 0) {
                foreach (NotaFiscalReferenciada notaRef in identNfe.NotasFiscaisReferenciadas) {
                    eleIde.AppendChild(GerarNotasFiscaisReferenciadas(notaRef));
                }
            }

            // Append tags na infNFe
            eleInfNFe.AppendChild(eleIde);
            eleInfNFe.AppendChild(eleEmit);
            eleInfNFe.AppendChild(eleDest);
            // The delivery block is optional, and a null result leaves it out.
            if (eleEntrega != null) eleInfNFe.AppendChild(eleEntrega);
            // Items follow dest and the optional entrega and come before total, in the order the
            // list returns them.
            foreach (XmlElement eleItem in eleListaItens) {
                eleInfNFe.AppendChild(eleItem);
            }
            eleInfNFe.AppendChild(eleTotal);
            eleInfNFe.AppendChild(eleTransp);

            // The cobr block is added only when duplicates exist; it sits after transp and before
            // the additional information.
            if (_notaModel.DuplicatasNFe != null && _notaModel.DuplicatasNFe.Count > 0) {
                XmlElement eleCobr = GerarElementoCobranca();
                eleInfNFe.AppendChild(eleCobr);
            }

            // Informações Adicionais
            if (eleInfoAdicional != null)
            {
                eleInfNFe.AppendChild(eleInfoAdicional);
            }
            // Returned without being attached; ProcessarXmlNFe appends it to enviNFe.
            return eleNFe;
        }

        #endregion Métodos Auxiliares
    }
}
