/*
 * Talks to a remote NF-e host service over SOAP and turns its XML replies into objects the callers
 * can read. Each public operation follows the same path: it checks that a host configuration
 * exists, builds a new client for the configured address, calls one remote method (most pass the
 * configured CNPJ, certificate name and environment), and parses the reply. Most parsers search
 * the reply with "descendant::" XPath and copy the inner markup of the first match onto an
 * ExpandoObject, so a member exists only when its element was found. Sending and querying also
 * raise the delegate fields as hooks, before and after the remote call. The only state shared
 * between calls is the read-only host configuration and those delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using FrameworkMVC.Code;

namespace FrameworkMVC.UtilsEspecificos.NFe
{
    /// <summary>
    /// Stateless apart from the configuration and the hook delegates, so one instance can be used
    /// for several operations in sequence.
    /// </summary>
    public class ServiceNFe
    {
        /// <summary>
        /// Supplies the address, CNPJ, certificate name and environment for every remote call. It
        /// may be null; every public remote operation runs ValidarConfigHost to report that case.
        /// </summary>
        private readonly HostConfigModel _hostConfigModel;

        /// <summary>
        /// Does not check for null. A missing configuration surfaces later, when an operation calls
        /// ValidarConfigHost.
        /// </summary>
        public ServiceNFe(HostConfigModel hostConfigModel)
        {
            _hostConfigModel = hostConfigModel;
        }

        /// <summary>
        /// Turns a missing configuration into a user-facing message that points to the registration
        /// screen. It is called before a client is built from EnderecoHost, which would otherwise
        /// be read from a null reference.
        /// </summary>
        private void ValidarConfigHost()
        {
            if (_hostConfigModel == null)
            {
                throw new IxviniaWebException(string.Format("A configuração do Host NFe não foi encontrada.{0}{1}",
                    Environment.NewLine,
                    "Realize a configuração através do cadastro no menu Cadastros-> Tabelas Básicas-> Fiscal-> Configuração Host NFe"));
            }
        }

        /// <summary>
        /// Creates a new client for each operation. No client instance is cached or shared between
        /// calls.
        /// </summary>
        private static IxviniaServicoNFeClient GetIxviniaServicoNFeClient(string enderecoHost)
        {
            // Every size quota is raised to its type's maximum. Whole notes, batches and zipped
            // distribution documents travel as strings, and the binding's default limits (such as
            // the 65536-byte received-message size) would reject large replies.
            var basicHttpBinding = new BasicHttpBinding
            {
                MaxBufferPoolSize = long.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas =
                {
                    MaxStringContentLength = int.MaxValue,
                    MaxArrayLength = int.MaxValue
                }
            };

            var endPoint = string.Format("{0}", enderecoHost.ToLower().Contains("http://") ? enderecoHost : string.Format("http://{0}", enderecoHost));
            var endpointAdress = new EndpointAddress(endPoint);

            var ixviniaServicoNFeClient = new IxviniaServicoNFeClient(basicHttpBinding, endpointAdress);
            return ixviniaServicoNFeClient;
        }

        /// <summary>
        /// The order matters: the note XML is built and processed first, then the before-send hook
        /// runs, then the configuration is checked, the batch is sent, the reply is parsed and the
        /// after-send hook runs. The emission values set below are fixed for every send; only the
        /// environment comes from the configuration.
        /// </summary>
        public void EnviarNFe(IIdentificadorNota identificadorNota, NFeModel notaModel, long idLote)
        {
            var nfeXML = new NfeXML(notaModel)
            {
                TipoAmbiente = _hostConfigModel.TipoAmbiente,
                TipoEmissao = 1,
                TipoImpressao = 1,
                ProcessoEmissao = 0,
                VersaoProcessoEmissao = "3.03"
            };

            // Processing uses the batch id. It must run before the hook and before GetXML, so that
            // both see the finished document.
            nfeXML.ProcessarXmlNFe(idLote);

            // The hook gets the same NfeXML instance whose GetXML is read afterwards, so the
            // handler sees the processed object before its XML is taken.
            if (MetodoEnviar_beforeSendLote != null)
            {
                MetodoEnviar_beforeSendLote.Invoke(identificadorNota, nfeXML);
            }

            // This check comes after the XML was built. The object initializer above has already
            // read TipoAmbiente from the configuration.
            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlNFe = nfeXML.GetXML();

            string xmlRetorno;
            // Only the remote call is wrapped. A parse failure in ProcessarRetornoEnvioLote
            // propagates unchanged and is not reported as a connection problem.
            try
            {
                xmlRetorno = ixviniaServicoNFeClient.EnviarLote(_hostConfigModel.NumCnpj,
                    _hostConfigModel.NomeCertificado,
                    _hostConfigModel.TipoAmbiente,
                    xmlNFe,
                    false);
            }
            catch (Exception ex)
            {
                // Rethrows with the host's configuration details so the user can check the
                // address, CNPJ, certificate and environment. An environment of 1 is labelled
                // "Produção" and any other value "Homologação". Only the original exception's
                // Message text is carried over.
                throw new IxviniaWebException(string.Format("Atenção. Não foi possível contatar o Host para envio da Nota Fiscal."
                                                         + "Verifique se o Host está em execução e está ativo."
                                                         + "Dados de Configuração do Host:"
                                                         + "Endereço: {0} "
                                                         + "CNPJ: {1} "
                                                         + "Certificado: {2} "
                                                         + "Ambiente: {3} - {4} "
                                                         + "Erro: {5}",
                    _hostConfigModel.EnderecoHost,
                    _hostConfigModel.NumCnpj,
                    _hostConfigModel.NomeCertificado,
                    _hostConfigModel.TipoAmbiente,
                    _hostConfigModel.TipoAmbiente == 1 ? "Produção" : "Homologação",
                    ex.Message));
            }

            // The after-send hook receives the parsed result, not the raw XML. If the reply lacks
            // StatusLote, the DTO keeps its default Status.
            var envioRetDto = ProcessarRetornoEnvioLote(xmlRetorno);

            if (MetodoEnviar_afterSendLote != null)
            {
                MetodoEnviar_afterSendLote.Invoke(identificadorNota, notaModel, envioRetDto);
            }
        }

        /// <summary>
        /// Reads the send reply into an EnvioRetDto. "descendant::" finds the first matching
        /// element anywhere below the root, never the root itself, and an absent element simply
        /// leaves that property unset. A reply that is not well-formed XML makes LoadXml throw.
        /// </summary>
        private EnvioRetDto ProcessarRetornoEnvioLote(string xmlRetorno)
        {
            var envioRetDto = new EnvioRetDto();

            var xmlDoc = new XmlDocument(new NameTable());
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            var statusLote = xmlRoot.SelectSingleNode("descendant::StatusLote");
            var mensagemStatus = xmlRoot.SelectSingleNode("descendant::MensagemStatus");
            var notasDoLote = xmlRoot.SelectSingleNode("descendant::NotasDoLote");

            if (statusLote != null)
            {
                // Enum.Parse takes the element text as a member name or numeric value and is
                // case-sensitive. Text that matches neither throws ArgumentException, which aborts
                // EnviarNFe after the batch was already sent.
                envioRetDto.Status = (EnvioRetDto.StatusEnvioLote)Enum.Parse(typeof(EnvioRetDto.StatusEnvioLote), statusLote.InnerXml);
                // The receipt number is read only for the Enviado status. For any other status
                // NumeroRecibo stays unset, even if the element is present.
                if (envioRetDto.Status == EnvioRetDto.StatusEnvioLote.Enviado)
                {
                    var numeroRecibo = xmlRoot.SelectSingleNode("descendant::NumeroRecibo");
                    if (numeroRecibo != null)
                        envioRetDto.NumeroRecibo = numeroRecibo.InnerXml;
                }
            }

            if (mensagemStatus != null)
            {
                envioRetDto.Mensagem = mensagemStatus.InnerXml;
            }

            if (notasDoLote != null)
            {
                // The predicate selects the first Nota that has an XmlNota child. Its whole inner
                // markup is stored, including XmlNota and any sibling elements, not just the
                // XmlNota text.
                var notaXML = notasDoLote.SelectSingleNode("descendant::Nota[XmlNota]");
                if (notaXML != null)
                {
                    envioRetDto.XmlNota = notaXML.InnerXml;
                }
            }

            return envioRetDto;
        }

        /// <summary>
        /// Optional hook, invoked by EnviarNFe after the XML is processed and before the host is
        /// contacted. It stays null unless the caller assigns it.
        /// </summary>
        public delegate void enviar_beforeSendLote(IIdentificadorNota identificadorNota, NfeXML xmlNFe);
        public enviar_beforeSendLote MetodoEnviar_beforeSendLote;

        /// <summary>
        /// Optional hook, invoked by EnviarNFe once the host's reply has been parsed. It does not
        /// run if sending or parsing threw.
        /// </summary>
        public delegate void enviar_afterSendLote(IIdentificadorNota identificadorNota, NFeModel notaModel, EnvioRetDto envioRetDto);
        public enviar_afterSendLote MetodoEnviar_afterSendLote;

        /// <summary>
        /// Shared by ReceberLote and ConsultarNota, so a single handler receives the note status,
        /// XML, protocol and message from either a batch query or a query by access key.
        /// </summary>
        public delegate void receberLoter_afterReceive(IIdentificadorNota identificadorNota, string StatusNota, string XmlNota, string NumeroProtocolo, string MensagemNota);
        public receberLoter_afterReceive MetodoReceberLote_afterReceive;

        /// <summary>
        /// Reads an ExpandoObject member through its dictionary view. It returns null when the
        /// member is absent and also when the value is not a string, because of the "as" cast.
        /// </summary>
        private static string LerMembro(IDictionary<string, object> membros, string nome)
        {
            object valor;
            return membros.TryGetValue(nome, out valor) ? valor as string : null;
        }

        /// <summary>
        /// Queries a batch by its receipt number. It ends either by invoking the receive hook or by
        /// throwing; nothing is returned. If no hook is assigned, a successful query has no visible
        /// effect.
        /// </summary>
        public void ReceberLote(IIdentificadorNota identificadorNota, long numeroReciboLote)
        {
            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.ConsultarLote(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, numeroReciboLote);

            // Null only when the host returned a null string. Otherwise the expando carries
            // whichever members the reply contained.
            dynamic retorno = ProcessarRetornoConsultaLote(xmlRetorno);

            if (retorno != null)
            {
                // StatusConsulta is read through dynamic binding. If the reply had no
                // StatusConsulta element the member was never set, and reading it throws
                // RuntimeBinderException instead of reaching the error branches.
                if (retorno.StatusConsulta == "0")
                {
                    // Only the combination StatusConsulta "0" with StatusLote "2" leads to the
                    // hook. Any other StatusLote throws with the host's MensagemStatus as the
                    // whole message.
                    if (retorno.StatusLote == "2")
                    {
                        if (MetodoReceberLote_afterReceive != null)
                        {
                            // Every argument is read from the expando. If the matching element was
                            // absent from the reply, the member was never set and null is passed.
                            var membros = (IDictionary<string, object>)retorno;
                            MetodoReceberLote_afterReceive(identificadorNota, LerMembro(membros, "StatusNota"), LerMembro(membros, "XmlNota"), LerMembro(membros, "NumeroProtocolo"), LerMembro(membros, "MensagemNota"));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("{0}", retorno.MensagemStatus));
                    }
                }
                else
                {
                    // A StatusConsulta other than "0" throws with a fixed prefix followed by the
                    // host's MensagemStatus.
                    throw new Exception(string.Format("Erro ao realizar a consulta do lote - {0}", retorno.MensagemStatus));
                }
            }
            else
            {
                throw new Exception("Erro ao realizar a consulta do lote. Método ReceberLote");
            }
        }

        /// <summary>
        /// The expando is created before the null check, but for a null reply null is returned
        /// instead, and ReceberLote treats that as a failed query.
        /// </summary>
        private dynamic ProcessarRetornoConsultaLote(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new System.Dynamic.ExpandoObject();

            if (xmlRetorno == null)
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura o StatusConsulta
            var statusConsulta = xmlRoot.SelectSingleNode("descendant::StatusConsulta");

            if (statusConsulta != null)
            {
                retorno.StatusConsulta = statusConsulta.InnerXml;
            }

            // Procura o status do Lote
            var statusLote = xmlRoot.SelectSingleNode("descendant::StatusLote");

            if (statusLote != null)
            {
                retorno.StatusLote = statusLote.InnerXml;
            }

            // Procura mensagem de status
            var mensagemStatus = xmlRoot.SelectSingleNode("descendant::MensagemStatus");

            if (mensagemStatus != null)
            {
                retorno.MensagemStatus = mensagemStatus.InnerXml;
            }

            // Procura as notas que fazem parte do lote
            var notasDoLote = xmlRoot.SelectSingleNode("descendant::NotasDoLote[Nota]");

            if (notasDoLote != null)
            {
                // Procura o status da Nota Fatura
                var statusNota = notasDoLote.SelectSingleNode("descendant::StatusNota");
                if (statusNota != null)
                {
                    retorno.StatusNota = statusNota.InnerXml;
                }

                // Procura a mensagem da Nota Fatura
                var mensagemNota = notasDoLote.SelectSingleNode("descendant::MensagemNota");
                if (mensagemNota != null)
                {
                    retorno.MensagemNota = mensagemNota.InnerXml;
                }

                // Procura o número de protocolo da Nota Fatura
                var numeroProtocolo = notasDoLote.SelectSingleNode("descendant::NumeroProtocolo");
                if (numeroProtocolo != null)
                {
                    retorno.NumeroProtocolo = numeroProtocolo.InnerXml;
                }

                // Procura o XML da Nota Fatura
                var xmlNota = notasDoLote.SelectSingleNode("descendant::XmlDistribuicaoNota");
                if (xmlNota != null)
                {
                    retorno.XmlNota = xmlNota.InnerXml;
                }
            }

            return retorno;
        }


        /// <summary>
        /// Queries one note by access key. Unlike ReceberLote, success here is StatusConsulta "1".
        /// On success the hook runs and the parsed expando is returned; any other status throws
        /// with the host's message.
        /// </summary>
        public object ConsultarNota(IIdentificadorNota identificadorNota, string chaveAcesso)
        {
            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.ConsultarNFe(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, chaveAcesso);

            // The result is used without a null check. A null reply string makes
            // ProcessarRetornoConsulta return null, and reading StatusConsulta from it then
            // throws.
            dynamic retorno = ProcessarRetornoConsulta(xmlRetorno);

            if (retorno.StatusConsulta == "1")
            {
                if (MetodoReceberLote_afterReceive != null)
                {
                    // Arguments are bound dynamically from the expando. NumeroProtocolo and
                    // XmlNota are always set by ProcessarRetornoConsulta, but StatusNota and
                    // MensagemNota exist only if the reply had them; reading a missing one throws.
                    MetodoReceberLote_afterReceive(identificadorNota, retorno.StatusNota, retorno.XmlNota, retorno.NumeroProtocolo, retorno.MensagemNota);
                }
            }
            else
            {
                // This message reads MensagemNota, which the parser fills from the Mensagem
                // element.
                throw new IxviniaWebException(string.Format("Ocorreram problemas ao realizar a consulta: {0}", retorno.MensagemNota));
            }

            return retorno;

        }

        /// <summary>
        /// Parses a note-query reply. NumeroProtocolo and XmlNota are always present on the result
        /// (with fallbacks "0" and ""), while StatusConsulta, MensagemNota and StatusNota are set
        /// only when their elements exist. It is public, so other callers can parse a stored reply
        /// the same way.
        /// </summary>
        public dynamic ProcessarRetornoConsulta(string xmlRet)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new System.Dynamic.ExpandoObject();

            if (xmlRet == null)
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRet);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura o StatusConsulta
            var statusConsulta = xmlRoot.SelectSingleNode("descendant::StatusConsulta");

            if (statusConsulta != null)
            {
                retorno.StatusConsulta = statusConsulta.InnerXml;
            }

            // Procura a mensagem da nota
            var mensagemNota = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (mensagemNota != null)
            {
                retorno.MensagemNota = mensagemNota.InnerXml;
            }

            // Procura o numero do protocolo
            var numeroProtocolo = xmlRoot.SelectSingleNode("descendant::NumeroProtocolo");
            if (numeroProtocolo != null)
            {
                retorno.NumeroProtocolo = numeroProtocolo.InnerXml;
            }
            else
            {
                // "0" is the fallback when neither the direct element nor the embedded protocol is
                // found. For example, a reply without NumeroProtocolo whose XmlRetConsulta holds
                // root > protNFe > infProt > nProt with value 123 yields "123"; without that chain
                // it stays "0".
                retorno.NumeroProtocolo = "0";

                // Procura o protocolo no XML de retorno da consulta
                var XmlRetConsulta = xmlRoot.SelectSingleNode("descendant::XmlRetConsulta");
                if (XmlRetConsulta != null)
                {
                    // The inner markup of XmlRetConsulta is parsed as a separate document, so it
                    // must consist of a single root element. Element() looks only at direct
                    // children, so protNFe must sit directly under that root in the portalfiscal
                    // namespace.
                    var doc = XDocument.Parse(XmlRetConsulta.InnerXml);
                    var root = doc.Root;
                    var elProtNFe = root.Element("{http://www.portalfiscal.inf.br/nfe}protNFe");
                    if (elProtNFe != null)
                    {
                        var elInfProt = elProtNFe.Element(XName.Get("infProt", "http://www.portalfiscal.inf.br/nfe"));
                        if (elInfProt != null)
                        {
                            var elNProt = elInfProt.Element(XName.Get("nProt", "http://www.portalfiscal.inf.br/nfe"));
                            if (elNProt != null)
                            {
                                retorno.NumeroProtocolo = elNProt.Value;
                            }
                        }
                    }
                }
            }


            // Procura o XML da Nota Fatura
            var xmlNota = xmlRoot.SelectSingleNode("descendant::XmlDistribuicaoNota");
            if (xmlNota != null)
            {
                retorno.XmlNota = (xmlNota.InnerXml);
            }
            else
            {
                // An empty string, not an absent member, lets ConsultarNota pass XmlNota to the
                // hook even when the reply carried no note XML.
                retorno.XmlNota = ("");
            }

            // Procura o status da Nota Fatura
            var statusNota = xmlRoot.SelectSingleNode("descendant::StatusNota");
            if (statusNota != null)
            {
                retorno.StatusNota = statusNota.InnerXml;
            }

            return retorno;
        }
        
        /// <summary>
        /// Returns true whenever it returns at all; every failure is signalled by an exception. The
        /// justification must be non-blank and longer than 15 characters, counting spaces, so 15
        /// characters are rejected and 16 are accepted.
        /// </summary>
        private bool ValidarCancelamento(string chaveAcesso, string numeroProtocolo , string justificativa)
        {
            if (string.IsNullOrEmpty(chaveAcesso))
            {
                throw new IxviniaWebException(string.Format("Não foi informada a chave de acesso para cancelamento."));
            }
            if (string.IsNullOrEmpty (numeroProtocolo))
            {
                throw new IxviniaWebException(string.Format("Não foi informada o número do protocolo para cancelamento."));
            }
            if (string.IsNullOrWhiteSpace(justificativa) || justificativa.Length <= 15)
            {
                throw new IxviniaWebException(string.Format("A justificativa deve possuir mais de 15 caracteres"));
            }


            return true;
        }
         
        /// <summary>
        /// The client is built before the arguments are validated, but validation runs before the
        /// remote call, so invalid input never reaches the host. The parsed expando is returned
        /// as-is; the expando created first is not used in the result.
        /// </summary>
        public object CancelarNFe(string chaveAcesso , string numeroProtocolo, string justificativa)
        {
            dynamic retorno = new System.Dynamic.ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            ValidarCancelamento(chaveAcesso, numeroProtocolo, justificativa);

            var xmlRetorno = ixviniaServicoNFeClient.CancelarNFe(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, chaveAcesso , numeroProtocolo, justificativa);

            dynamic retornoCancelamento = ProcessarRetornoCancelamento(xmlRetorno);

            return retornoCancelamento;

        }

        /// <summary>
        /// Maps the reply's Status, Mensagem, ChaveAcesso, StatusNota and XmlRetornoConsulta
        /// elements to Status, MensagemStatus, ChaveAcesso, StatusNota and XmlCancelamento. Absent
        /// elements leave members unset, so callers should test for them. A null or malformed reply
        /// makes LoadXml throw.
        /// </summary>
        private dynamic ProcessarRetornoCancelamento(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura Status
            var xmlStatus = xmlRoot.SelectSingleNode("descendant::Status");

            if (xmlStatus != null)
            {
                retorno.Status = xmlStatus.InnerXml;
            }

            // Procura a mensagem
            var xmlMensagem = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (xmlMensagem != null)
            {
                retorno.MensagemStatus = xmlMensagem.InnerXml;
            }

            // Procura chave acesso
            var xmlChaveAcesso = xmlRoot.SelectSingleNode("descendant::ChaveAcesso");

            if (xmlChaveAcesso != null)
            {
                retorno.ChaveAcesso = xmlChaveAcesso.InnerXml;
            }

            // Procura o status da Nota Fatura
            var statusNota = xmlRoot.SelectSingleNode("descendant::StatusNota");
            if (statusNota != null)
            {
                retorno.StatusNota = statusNota.InnerXml;
            }

            // Procura o XML de retorno do cancelamento
            var xmlRetornoConsulta = xmlRoot.SelectSingleNode("descendant::XmlRetornoConsulta");
            if (xmlRetornoConsulta != null)
            {
                retorno.XmlCancelamento = xmlRetornoConsulta.InnerXml;
            }
            return retorno;
        }

        /// <summary>
        /// Same contract as ValidarCancelamento: it returns true or throws. The correction must be
        /// non-blank and longer than 15 characters.
        /// </summary>
        private bool ValidarCartaCorrecao(string chaveAcesso ,   string correcao)
        {
            if (string.IsNullOrEmpty(chaveAcesso))
            {
                throw new IxviniaWebException(string.Format("Não foi informada a chave de acesso para carta de correção."));
            }
            if (string.IsNullOrWhiteSpace(correcao) || correcao.Length <= 15)
            {
                throw new IxviniaWebException(string.Format("A correção deve possuir mais de 15 caracteres"));
            }
            return true;
        }

        /// <summary>
        /// The access key and correction text are only validated. What is sent to the host is
        /// xmlCartaCorrecao, which is passed through unchanged.
        /// </summary>
        public object CartaCorrecaoNFe(string chaveAcesso, string correcao, string xmlCartaCorrecao)
        {
            dynamic retorno = new System.Dynamic.ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            ValidarCartaCorrecao(chaveAcesso, correcao);

            var xmlRetorno = ixviniaServicoNFeClient.CartaCorrecaoNFeXml(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, xmlCartaCorrecao);

            dynamic retornoCartaCorrecao = ProcessarRetornoCartaCorrecao(xmlRetorno);

            return retornoCartaCorrecao;

        }
        /// <summary>
        /// Same element mapping as the cancellation parser, except that XmlRetornoConsulta is
        /// stored as XmlCartaCorrecao.
        /// </summary>
        private dynamic ProcessarRetornoCartaCorrecao(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura Status
            var xmlStatus = xmlRoot.SelectSingleNode("descendant::Status");

            if (xmlStatus != null)
            {
                retorno.Status = xmlStatus.InnerXml;
            }

            // Procura a mensagem
            var xmlMensagem = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (xmlMensagem != null)
            {
                retorno.MensagemStatus = xmlMensagem.InnerXml;
            }

            // Procura chave acesso
            var xmlChaveAcesso = xmlRoot.SelectSingleNode("descendant::ChaveAcesso");

            if (xmlChaveAcesso != null)
            {
                retorno.ChaveAcesso = xmlChaveAcesso.InnerXml;
            }

            // Procura o status da Nota Fatura
            var statusNota = xmlRoot.SelectSingleNode("descendant::StatusNota");
            if (statusNota != null)
            {
                retorno.StatusNota = statusNota.InnerXml;
            }

            // Procura o XML de retorno da carta de correção
            var xmlRetornoConsulta = xmlRoot.SelectSingleNode("descendant::XmlRetornoConsulta");
            if (xmlRetornoConsulta != null)
            {
                retorno.XmlCartaCorrecao = xmlRetornoConsulta.InnerXml;
            }

            return retorno;
        }

        /// <summary>
        /// Passes the year, series, number range and justification straight to the host. No local
        /// validation runs here apart from the configuration check.
        /// </summary>
        public object InutilizarNFe(int anoInutilizacao,string serie,int numeroInicial,int numeroFinal, string justificativa)
        {
            dynamic retorno = new System.Dynamic.ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.InutilizarNFe(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, anoInutilizacao, serie , numeroInicial , numeroFinal ,justificativa);

            dynamic retornoInutilizar = ProcessarRetornoInutilizarNFe(xmlRetorno);

            return retornoInutilizar;

        }

        /// <summary>
        /// Unlike the other parsers, it keeps the raw reply as the xmlRetorno member. The embedded
        /// reply XML is stored under XmlCancelamento, the same member name the cancellation parser
        /// uses.
        /// </summary>
        private dynamic ProcessarRetornoInutilizarNFe(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();
            retorno.xmlRetorno = xmlRetorno;

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            var xmlStatus = xmlRoot.SelectSingleNode("descendant::Status");
            if (xmlStatus != null)
            {
                retorno.Status = xmlStatus.InnerXml;
            }
            var xmlMensagem = xmlRoot.SelectSingleNode("descendant::Mensagem");
            if (xmlMensagem != null)
            {
                retorno.MensagemStatus = xmlMensagem.InnerXml;
            }
            var xmlChaveAcesso = xmlRoot.SelectSingleNode("descendant::ChaveAcesso");
            if (xmlChaveAcesso != null)
            {
                retorno.ChaveAcesso = xmlChaveAcesso.InnerXml;
            }
            var xmlstatusNota = xmlRoot.SelectSingleNode("descendant::StatusNota");
            if(  xmlstatusNota != null)
            {
                retorno.StatusNota = xmlstatusNota.InnerXml;
            }
            var xmlretornoConsulta = xmlRoot.SelectSingleNode("descendant::XmlRetornoConsulta");
            if (xmlretornoConsulta != null)
            {
                retorno.XmlCancelamento = xmlretornoConsulta.InnerXml;
            }

            return retorno;
        }

        /// <summary>
        /// Uses the cnpj argument, not the configured one, and returns the host's reply without
        /// parsing it. The configuration is still required, because it supplies the address.
        /// </summary>
        public object ImprimirDanfe(string cnpj,string  xmlAutorizado,string xmlConfiguracao)
        {

            dynamic retorno = new System.Dynamic.ExpandoObject(); 
            // Turns a configuration serialized with an <object> root into a document with an XML
            // declaration and a Configuracoes root. For example, "<object><A>1</A></object>"
            // becomes "<?xml ...?><Configuracoes xmlns:xsi=...
            // xmlns:xsd=...><A>1</A></Configuracoes>". Replace rewrites every occurrence,
            // including nested ones.
            xmlConfiguracao = xmlConfiguracao.Replace("<object>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuracoes xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
            xmlConfiguracao = xmlConfiguracao.Replace("</object>", "</Configuracoes>");

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var retornoImprimirDanfe = ixviniaServicoNFeClient.ImprimirDanfe(cnpj, xmlAutorizado , xmlConfiguracao);


            return retornoImprimirDanfe;


        }

        /// <summary>
        /// Sends a caller-built distribution request XML. The reply is parsed into status, message,
        /// NSU values and the decompressed documents.
        /// </summary>
        public object ConsultarDistribuicaoDFe(string xmlDistribuicaoDFe)
        {
            dynamic retorno = new System.Dynamic.ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.ConsultarDistribuicaoDFeXML(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, xmlDistribuicaoDFe);

            dynamic retornoDistribuicao = ProcessarRetornoDistribuicaoDFe(xmlRetorno);

            return retornoDistribuicao;
        }
        
        /// <summary>
        /// Copies in 11000-byte chunks until Read returns 0, which marks the end of the stream.
        /// Each write uses only the bytes actually read in that pass.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[11000];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Reverses the encoding of a docZip element: Base64 text to bytes, GZip decompression,
        /// then UTF-8 text. Invalid Base64 throws FormatException, and corrupt GZip data throws
        /// during the copy.
        /// </summary>
        private static string DecodificarGZip(string contZip)
        {            
            var converte = Convert.FromBase64String(contZip);

            using (var compressStream = new MemoryStream(converte))
            {
                using (var resultStream = new MemoryStream())
                {
                    // The GZip stream is disposed before ToArray runs, while resultStream is still
                    // open, so the copied bytes are read before the outer usings close.
                    using (var zipStream = new System.IO.Compression.GZipStream(compressStream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        CopyTo(zipStream, resultStream);
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    string converteString = System.Text.Encoding.UTF8.GetString(resultStream.ToArray());
                    // Loading the text into an XmlDocument makes any document that is not
                    // well-formed throw. The InnerXml returned is the document re-serialized, not
                    // the decompressed text verbatim.
                    xmlDoc.LoadXml(converteString);
                    return xmlDoc.InnerXml;

                }
            }
        } 

        /// <summary>
        /// Returns null for a null reply. Otherwise Status and Mensagem come from the wrapper, and
        /// StatusDistribuicao, UltimoNSU, MaximoNSU and DocXML come from the XmlRetorno payload,
        /// each only when present.
        /// </summary>
        private dynamic ProcessarRetornoDistribuicaoDFe(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();

            if (xmlRetorno == null)
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            var statusDocXml = xmlRoot.SelectSingleNode("descendant::Status");

            if (statusDocXml != null)
            {
                retorno.Status = statusDocXml.InnerXml;
            }

            var mensagemDocXml = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (mensagemDocXml != null)
            {
                retorno.Mensagem = mensagemDocXml.InnerXml;
            }
             
            var retornoDocXml = xmlRoot.SelectSingleNode("descendant::XmlRetorno");

            if (retornoDocXml != null)
            {
                // The payload is parsed on its own. Each value below is looked up by Element(), so
                // it must be a direct child of the payload root in the portalfiscal namespace.
                var doc = XDocument.Parse(retornoDocXml.InnerXml);
                var root = doc.Root;

                var statusDocumento = root.Element(XName.Get("cStat", "http://www.portalfiscal.inf.br/nfe"));
                if (statusDocumento != null)
                {
                    retorno.StatusDistribuicao = statusDocumento.Value;
                }
                var ultimoNSU = root.Element(XName.Get("ultNSU", "http://www.portalfiscal.inf.br/nfe"));
                if (ultimoNSU != null)
                {
                    retorno.UltimoNSU = ultimoNSU.Value;
                }
                var maximoNSU = root.Element(XName.Get("maxNSU", "http://www.portalfiscal.inf.br/nfe"));
                if (maximoNSU != null)
                {
                    retorno.MaximoNSU = maximoNSU.Value;
                }


                var loteDistDFeInt = root.Element(XName.Get("loteDistDFeInt", "http://www.portalfiscal.inf.br/nfe"));
                if (loteDistDFeInt != null)
                {
                    // DocXML exists only when loteDistDFeInt is present; a lot with no docZip
                    // children gives an empty list. Documents are decoded in document order, and
                    // one that fails to decode throws, losing the entire result.
                    retorno.DocXML = new List<string>();
                    var listaDocZip = loteDistDFeInt.Elements(XName.Get("docZip", "http://www.portalfiscal.inf.br/nfe"));
                    foreach (var item in listaDocZip)
                    {
                        var distXml = item.Value;
                        var xmlD = DecodificarGZip(distXml);
                        retorno.DocXML.Add(xmlD);
                    }

                }


            }

            return retorno;

        }

        /// <summary>
        /// Sends a caller-built manifestation XML. The parsed expando is returned, and the expando
        /// created first is not part of the result.
        /// </summary>
        public object ManifestacaoDestinatario(string xmlManifestacaoDestinatario)
        {
            dynamic retorno = new ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.ManifestacaoDestinatarioXML(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, xmlManifestacaoDestinatario);

            dynamic retornoManifestacao = ProcessarRetornoManifestacaoDestinatario(xmlRetorno);

            return retornoManifestacao;
        }



        /// <summary>
        /// Maps Status, Mensagem, StatusNota and XmlRetorno to Status, MensagemStatus, StatusNota
        /// and XmlManifestacao. An absent element leaves its member unset.
        /// </summary>
        private dynamic ProcessarRetornoManifestacaoDestinatario(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura o Status
            var statusManifestacaoDestinatario = xmlRoot.SelectSingleNode("descendant::Status");

            if (statusManifestacaoDestinatario != null)
            {
                retorno.Status = statusManifestacaoDestinatario.InnerXml;
            }

            // Procura a mensagem
            var mensagemManifestacao = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (mensagemManifestacao != null)
            {
                retorno.MensagemStatus = mensagemManifestacao.InnerXml;
            }

            // Procura o Status da Nota
            var statusNota = xmlRoot.SelectSingleNode("descendant::StatusNota");

            if (statusNota != null)
            {
                retorno.StatusNota = statusNota.InnerXml;
            }
            
            // Procura o XML de retorno da manifestação
            var retornoXml = xmlRoot.SelectSingleNode("descendant::XmlRetorno");

            if (retornoXml != null)
            {
                retorno.XmlManifestacao = retornoXml.InnerXml;
            }


            return retorno;
        }

        /// <summary>
        /// Sends a caller-built download request XML and returns the parsed result, including the
        /// downloaded nfeProc markup when the reply carries one.
        /// </summary>
        public object DownloadNFe(string xmlDownload)
        {
            dynamic retorno = new ExpandoObject();

            ValidarConfigHost();

            var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);

            var xmlRetorno = ixviniaServicoNFeClient.DownloadNFeXML(_hostConfigModel.NumCnpj, _hostConfigModel.NomeCertificado, _hostConfigModel.TipoAmbiente, xmlDownload);

            dynamic retornoDownload = ProcessarRetornoDownloadNFe(xmlRetorno);

            return retornoDownload;

        }
        /// <summary>
        /// Reads the wrapper's Status and Mensagem, then the cStat of the XmlRetorno payload root
        /// and, inside retNFe, that note's cStat, reason and nfeProc element.
        /// </summary>
        private dynamic ProcessarRetornoDownloadNFe(string xmlRetorno)
        {

            // Inicialização do objeto para resposta
            dynamic retorno = new ExpandoObject();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRetorno);
            var xmlRoot = xmlDoc.DocumentElement;

            // Procura o Status
            var statusDownloadNFe = xmlRoot.SelectSingleNode("descendant::Status");

            if (statusDownloadNFe != null)
            {
                retorno.Status = statusDownloadNFe.InnerXml;
            }

            // Procura a mensagem
            var mensagemDowloadNFe = xmlRoot.SelectSingleNode("descendant::Mensagem");

            if (mensagemDowloadNFe != null)
            {
                retorno.MensagemStatus = mensagemDowloadNFe.InnerXml;
            }

            // Procura o XML de retorno
            var retornoXml = xmlRoot.SelectSingleNode("descendant::XmlRetorno");

            // Procura a informações no XML
            if (retornoXml != null)
            {
                var doc = XDocument.Parse(retornoXml.InnerXml);
                var root = doc.Root;
                var elStatus = root.Element(XName.Get("cStat", "http://www.portalfiscal.inf.br/nfe"));
                if (elStatus != null)
                {
                    retorno.StatusDownload = elStatus.Value;
                }

                var elretNFe = root.Element(XName.Get("retNFe", "http://www.portalfiscal.inf.br/nfe"));
                if (elretNFe != null)
                {
                    var elStatusDownloadNF = elretNFe.Element(XName.Get("cStat", "http://www.portalfiscal.inf.br/nfe"));
                    if (elStatusDownloadNF != null)
                    {
                        retorno.StatusDownloadNF = elStatusDownloadNF.Value;
                    }
                    var elMensagemStatusDownload = elretNFe.Element(XName.Get("xMotivo", "http://www.portalfiscal.inf.br/nfe"));
                    if (elMensagemStatusDownload != null)
                    {
                        // When retNFe has an xMotivo, it replaces the MensagemStatus taken earlier
                        // from the wrapper's Mensagem, so the per-note reason wins.
                        retorno.MensagemStatus = elMensagemStatusDownload.Value;
                    }

                    var listaNfeProc = elretNFe.Element(XName.Get("procNFe", "http://www.portalfiscal.inf.br/nfe"));
                    if (listaNfeProc != null)
                    {
                        var elNfeProc = listaNfeProc.Element(XName.Get("nfeProc", "http://www.portalfiscal.inf.br/nfe"));
                        // XElement.ToString serializes the element with its markup and default
                        // indentation. It is read from procNFe > nfeProc with direct-child
                        // lookups.
                        retorno.XmlDownload = (elNfeProc.ToString());
                    }
                }
            }

            return retorno;

        }



        /// <summary>
        /// Checks that the host answers. The version string itself is not returned; on success only
        /// Sucesso = true is. A null version also passes the comparison with "" and counts as
        /// success.
        /// </summary>
        public object GetVersao()
        {
            dynamic retorno = new ExpandoObject();
            ValidarConfigHost();
            // The empty-version exception is thrown inside this try, so it is caught below and
            // rethrown with the same message. Connection failures are rewrapped the same way,
            // keeping only their message text.
            try
            {
                var ixviniaServicoNFeClient = GetIxviniaServicoNFeClient(_hostConfigModel.EnderecoHost);
                var versao = ixviniaServicoNFeClient.GetVersao();

                retorno = new ExpandoObject();
                dynamic ret = retorno;
                if (versao != "")
                {
                    retorno.Sucesso = true;
                    return ret;
                }

                retorno.Sucesso = false;
                throw new IxviniaWebException("O retorno do método GetVersao() está vazio.");

            }
            catch (Exception ex)
            {
                throw new IxviniaWebException(ex.Message);
            }
        }

    }
}
