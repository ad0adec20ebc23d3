using System;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://IxviniaNFe.WebServices/IxviniaServicoNFe", ConfigurationName="IxviniaServicoNFe")]
public interface IxviniaServicoNFe {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/EnviarLote", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/EnviarLoteResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string EnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContigencia);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarLote", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarLoteResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, long numeroRecibo);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarLoteXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarLoteXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarLoteXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaLote);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFe", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaNFe);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CancelarNFe", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CancelarNFeResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso, string numeroProtocolo, string justificativa);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CancelarNFeXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CancelarNFeXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string CancelarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlCancelamento);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/InutilizarNFe", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/InutilizarNFeResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string InutilizarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, int anoInutilizacao, string serie, int numeroInicial, int numeroFinal, string motivoInutilizacao);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/InutilizarNFeXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/InutilizarNFeXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string InutilizarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlInutilizacao);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarCadastro", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarCadastroResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarCadastro(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string siglaEstado, string inscricaoEstadual, string cnpjContribuinte, string cpfContribuinte);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarCadastroXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarCadastroXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarCadastroXml(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string xmlConsultaCadastro);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeEntrada", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeEntradaResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarNFeEntrada(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeEntradaXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarNFeEntradaXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarNFeEntradaXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNFeEntrada);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/StatusServico", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/StatusServicoResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string StatusServico(string cnpj, string nomeCertificado, int tipoAmbiente);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/StatusServicoXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/StatusServicoXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string StatusServicoXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaStatusServico);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CartaCorrecaoNFeXml", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/CartaCorrecaoNFeXmlResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string CartaCorrecaoNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlCartaCorrecao);

    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarDistribuicaoDFeXML", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ConsultarDistribuicaoDFeXM" +
        "LResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ConsultarDistribuicaoDFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDistribuicaoDFeXml);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ManifestacaoDestinatarioXML" +
        "", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ManifestacaoDestinatarioXMLResp" +
        "onse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ManifestacaoDestinatarioXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlManifestacao);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/DownloadNFeXML", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/DownloadNFeXMLRespons" +
        "e")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string DownloadNFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDownloadNFe);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/GetVersao", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/GetVersaoResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string GetVersao();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeEnvioLoteSincrono", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeEnvioLoteSincron" +
        "oResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeEnvioLoteSincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeEnvioLoteAssincrono", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeEnvioLoteAssincron" +
        "oResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeEnvioLoteAssincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarLote", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarLoteRespo" +
        "nse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroRecibo);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeCancelarNota", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeCancelarNotaRespon" +
        "se")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeCancelarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelamento);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarPorRps", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarPorRpsR" +
        "esponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeConsultarPorRps(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroRps, string serie);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarPorNumeroNota" +
        "", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/NFSeConsultarPorNumeroNotaRespo" +
        "nse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string NFSeConsultarPorNumeroNota(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroNota);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ImprimirDanfe", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoNFe/ImprimirDanfeResponse")]
    [System.ServiceModel.DataContractFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc)]
    string ImprimirDanfe(string cnpj, string arquivoXml, string configuracaoDanfe);
}
