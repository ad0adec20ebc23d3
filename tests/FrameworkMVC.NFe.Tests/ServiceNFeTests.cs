/*
 * Runs the NFe service client end to end against the NFe host. The first test chains its calls on
 * one randomly built note: send, fetch the result by receipt number, correct, cancel and query.
 * Callbacks set on the service capture what send and receive report, so the steps must run in this
 * order. The second test checks that an unknown key is refused by both query and cancel.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ExemploNFe;
using FrameworkMVC.Code;
using FrameworkMVC.UtilsEspecificos.NFe;
using Xunit;

namespace FrameworkMVC.NFe.Tests
{
    /// <summary>
    /// ServiceNFe pelo IxviniaServicoNFeClient contra o host NFe (o stand-in stubs/NFeService, iniciado pelo make test).
    /// </summary>
    public class ServiceNFeTests
    {
        [Fact]
        public void NotaEnviadaEAutorizadaPeloRecibo_ECorrigidaECancelada()
        {
            var service = new ServiceNFe(Program.Host());
            // Random arguments make each run build a different note, and so a different access
            // key.
            var nota = Program.MontarNota(new Random().Next(1, 999999), new Random().Next(10000000, 99999999));
            EnvioRetDto envio = null;
            string statusNota = null, xmlNota = null, protocolo = null;
            // The callback captures the send result; if it never runs, envio stays null and the
            // next assert throws.
            service.MetodoEnviar_afterSendLote = (id, model, retorno) => envio = retorno;
            service.MetodoReceberLote_afterReceive = (id, status, xml, numeroProtocolo, mensagem) =>
            {
                statusNota = status;
                xmlNota = xml;
                protocolo = numeroProtocolo;
            };

            service.EnviarNFe(new NotaExemplo(), nota, 1);
            Assert.Equal(EnvioRetDto.StatusEnvioLote.Enviado, envio.Status);

            // The receipt number from the send is the key for fetching the result; long.Parse
            // throws if it is not numeric.
            service.ReceberLote(new NotaExemplo(), long.Parse(envio.NumeroRecibo));
            Assert.Equal("100", statusNota);
            XNamespace ns = "http://www.portalfiscal.inf.br/nfe";
            // Single requires exactly one infNFe in the NFe namespace in the returned XML.
            var infNFe = XElement.Parse(xmlNota).Descendants(ns + "infNFe").Single();
            // Id is "NFe" followed by the access key the note generated.
            Assert.Equal("NFe" + nota.ChaveAcessoGerada, (string)infNFe.Attribute("Id"));
            // Each det's prod/vProd must read 30.00, in document order, and there must be exactly
            // two of them.
            Assert.Equal(new[] { "30.00", "30.00" }, infNFe.Elements(ns + "det").Select(d => d.Element(ns + "prod").Element(ns + "vProd").Value));

            const string correcao = "Corrige a descricao do volume transportado";
            dynamic carta = service.CartaCorrecaoNFe(nota.ChaveAcessoGerada, correcao, Program.XmlCartaCorrecao(nota.ChaveAcessoGerada, correcao));
            Assert.Equal("135", carta.Status);

            // Cancel uses the protocol captured on receive, so it has to follow ReceberLote.
            dynamic cancelamento = service.CancelarNFe(nota.ChaveAcessoGerada, protocolo, "Cancelamento pedido pelo teste automatizado");
            Assert.Equal("135", cancelamento.Status);
            dynamic consulta = service.ConsultarNota(new NotaExemplo(), nota.ChaveAcessoGerada);
            Assert.Equal("101", consulta.StatusNota);
        }

        [Fact]
        public void ChaveDesconhecidaRecusada()
        {
            var service = new ServiceNFe(Program.Host());
            const string chave = "35991203654119000176550019999999991000000010";

            // Querying an unknown key throws IxviniaWebException with "não consta" in its message,
            // while cancelling it returns status 217 instead of throwing.
            var erro = Assert.Throws<IxviniaWebException>(() => service.ConsultarNota(new NotaExemplo(), chave));
            Assert.Contains("não consta", erro.Message);
            dynamic cancelamento = service.CancelarNFe(chave, "126000000000001", "Cancelamento de uma chave que o host não tem");
            Assert.Equal("217", cancelamento.Status);
        }
    }
}
