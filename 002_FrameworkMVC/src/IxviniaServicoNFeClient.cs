/*
 * Forwards each call, with its arguments unchanged, to the operation of the same name on the WCF
 * channel of IxviniaServicoNFe and returns the string reply as it comes. The caller supplies the
 * binding and the address through the constructor rather than through a configuration file. Faults
 * and communication errors from the channel reach the caller unhandled, and the caller is
 * responsible for closing or aborting the client.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// Cliente WCF do serviço IxviniaServicoNFe (somente as operações usadas por ServiceNFe).
/// </summary>
public class IxviniaServicoNFeClient : ClientBase<IxviniaServicoNFe>
{
    /// <summary>
    /// ClientBase opens itself on the first call made through Channel. After a fault the channel
    /// cannot be reused, so a new client is needed.
    /// </summary>
    public IxviniaServicoNFeClient(Binding binding, EndpointAddress remoteAddress)
        : base(binding, remoteAddress)
    {
    }

    public string EnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContigencia)
    {
        return base.Channel.EnviarLote(cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, naoEnviarNotaContigencia);
    }

    public string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, long numeroRecibo)
    {
        return base.Channel.ConsultarLote(cnpj, nomeCertificado, tipoAmbiente, numeroRecibo);
    }

    public string ConsultarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso)
    {
        return base.Channel.ConsultarNFe(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso);
    }

    public string CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso, string numeroProtocolo, string justificativa)
    {
        return base.Channel.CancelarNFe(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso, numeroProtocolo, justificativa);
    }

    /// <summary>
    /// The numeroInicial to numeroFinal range and anoInutilizacao are passed on without any check.
    /// </summary>
    public string InutilizarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, int anoInutilizacao, string serie, int numeroInicial, int numeroFinal, string motivoInutilizacao)
    {
        return base.Channel.InutilizarNFe(cnpj, nomeCertificado, tipoAmbiente, anoInutilizacao, serie, numeroInicial, numeroFinal, motivoInutilizacao);
    }

    public string CartaCorrecaoNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlCartaCorrecao)
    {
        return base.Channel.CartaCorrecaoNFeXml(cnpj, nomeCertificado, tipoAmbiente, XmlCartaCorrecao);
    }

    public string ConsultarDistribuicaoDFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDistribuicaoDFeXml)
    {
        return base.Channel.ConsultarDistribuicaoDFeXML(cnpj, nomeCertificado, tipoAmbiente, XmlDistribuicaoDFeXml);
    }

    public string ManifestacaoDestinatarioXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlManifestacao)
    {
        return base.Channel.ManifestacaoDestinatarioXML(cnpj, nomeCertificado, tipoAmbiente, XmlManifestacao);
    }

    public string DownloadNFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDownloadNFe)
    {
        return base.Channel.DownloadNFeXML(cnpj, nomeCertificado, tipoAmbiente, XmlDownloadNFe);
    }

    /// <summary>
    /// Takes no arguments, while every other operation takes at least the cnpj.
    /// </summary>
    public string GetVersao()
    {
        return base.Channel.GetVersao();
    }

    /// <summary>
    /// Takes only the cnpj, the XML and the DANFE configuration, with no certificate name and no
    /// environment.
    /// </summary>
    public string ImprimirDanfe(string cnpj, string arquivoXml, string configuracaoDanfe)
    {
        return base.Channel.ImprimirDanfe(cnpj, arquivoXml, configuracaoDanfe);
    }
}
