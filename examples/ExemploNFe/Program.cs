/*
 * Console run that drives ServiceNFe through a full invoice life cycle against the host named in
 * AppSettings. It builds a two-item invoice, sends it, fetches the batch by its receipt, queries
 * it, files a correction letter, cancels it and queries again. Results of sending and receiving
 * arrive through callbacks assigned before the calls. The callbacks store the receipt data and the
 * protocol number in locals that later steps read, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using FrameworkMVC.UtilsEspecificos.NFe;

namespace ExemploNFe
{
    /// <summary>
    /// Identifica a nota do exemplo nos eventos do ServiceNFe.
    /// </summary>
    public class NotaExemplo : IIdentificadorNota
    {
    }

    /// <summary>
    /// Faz a parte de quem chama o ServiceNFe: monta uma NF-e de dois itens, envia o lote, recebe o lote pelo recibo,
    /// consulta a nota, registra uma carta de correção, cancela e mostra o que o host NFe devolveu em cada passo.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Emitter CNPJ, used as the host's company number and, parsed to long, in the invoice
        /// identification and the correction event.
        /// </summary>
        public const string CnpjEmitente = "03654119000176";

        /// <summary>
        /// EnderecoHost comes from the EnderecoHostNFe app setting; TipoAmbiente 2 here matches the
        /// tpAmb written into the correction event.
        /// </summary>
        public static HostConfigModel Host()
        {
            return new HostConfigModel
            {
                IdEmpresa = 1,
                NomeCertificado = "CERTIFICADO EMITENTE",
                TipoAmbiente = 2,
                EnderecoHost = ConfigurationManager.AppSettings["EnderecoHostNFe"],
                NumCnpj = CnpjEmitente
            };
        }

        public static NFeModel MontarNota(int numero, int campoChave)
        {
            // Worked totals: item 1 is 2 x 15 = 30 and item 2 is 1 x 30 = 30. The header sums
            // therefore give products and invoice total 60, ICMS base 60, ICMS 10.80, PIS 1.00 and
            // COFINS 4.56.
            var itens = new List<InformacaoItem> { Item("0010", "Produto teste 1", 2, 15), Item("0003", "Produto teste 2", 1, 30) };
            // Header values are summed from the same item list rather than typed in, so they agree
            // with ItensNFe.
            var ide = new IdentificacaoEValoresDaNFe
            {
                CodUF = 35, NumCNPJEmit = long.Parse(CnpjEmitente), Modelo = "55", Serie = 1, NumeroDocumento = numero,
                CampoChaveNfe = campoChave, NatOperacao = "Venda de mercadoria", IndFormaPagto = 0, TipoMovimento = 1,
                CodMunicipio = "3543402", DataEmissao = DateTime.Now.ToString("d"),
                DataHoraEmissaoUtc = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                ValorBaseICMS = itens.Sum(i => i.ValorBaseICMS), ValorICMS = itens.Sum(i => i.ValorICMS),
                ValorPIS = itens.Sum(i => i.ValorPIS), ValorCOFINS = itens.Sum(i => i.ValorCOFINS),
                ValorProdutos = itens.Sum(i => i.ValorTotal), ValorTotalNota = itens.Sum(i => i.ValorTotal)
            };
            var nota = new NFeModel(EnumVersaoNfe.Versao310)
            {
                IdentificacaoEValoresDaNFe = ide,
                InformacoesEmitente = new InformacoesEmitenteDestinatario
                {
                    TipoPessoa = "Juridica", NumCNPJ = CnpjEmitente, RazaoSocial = "EMPRESA EMITENTE LTDA", NomeFantasia = "EMITENTE",
                    Logradouro = "Rua das Flores", Numero = "100", Bairro = "Centro", CodMunicipio = "3543402",
                    NomeMunicipio = "Ribeirao Preto", UF = "SP", CEP = "14010-000", CodPais = "1058", NomePais = "BRASIL",
                    TelefoneCom1 = "1633330000", NumInscricaoEstadual = "582000000110", CRT = "3"
                },
                InformacoesDestinatario = new InformacoesEmitenteDestinatario
                {
                    TipoPessoa = "Juridica", NumCNPJ = "16716114000172", RazaoSocial = "EMPRESA CLIENTE LTDA",
                    Logradouro = "Avenida Brasil", Numero = "2000", Bairro = "Jardim America", CodMunicipio = "3550308",
                    NomeMunicipio = "Sao Paulo", UF = "SP", CEP = "01430-000", CodPais = "1058", NomePais = "BRASIL",
                    NumInscricaoEstadual = "110042490114", IdentificacaoDestinatario = 1
                },
                ItensNFe = itens,
                InformacoesAdicionais = new InformacoesAdicionais { InfoComplementar = "Nota de exemplo do ServiceNFe" }
            };
            return nota;
        }

        private static InformacaoItem Item(string codigo, string descricao, decimal quantidade, decimal valor)
        {
            // The base of all three taxes is quantity times unit value, with no discount, since
            // ValorBruto and ValorLiquido are equal.
            decimal total = quantidade * valor;
            // PIS rounds with MidpointRounding.AwayFromZero, so 30 x 0.0165 = 0.495 becomes 0.50.
            // ICMS and COFINS use the default to-even mode of Math.Round, which gives 5.40 and
            // 2.28 here.
            return new InformacaoItem
            {
                CodProduto = codigo, Descricao = descricao, Classificacao = "84713012", IdCFOP = "5102", UnidadeVenda = "UN",
                QuantAtendida = quantidade, ValorBruto = valor, ValorLiquido = valor, ValorTotal = total, IndTot = 1,
                TipoOrigemFiscal = 0, CstICMS = "00", ModalidadeBaseICMS = "3", ValorBaseICMS = total, AliqICMS = 18, ValorICMS = Math.Round(total * 0.18M, 2),
                CstPIS = "01", ValorBasePis = total, AliqPIS = 1.65M, ValorPIS = Math.Round(total * 0.0165M, 2, MidpointRounding.AwayFromZero),
                CstCOFINS = "01", ValorBaseCOFINS = total, AliqCOFINS = 7.6M, ValorCOFINS = Math.Round(total * 0.076M, 2)
            };
        }

        /// <summary>
        /// Evento 110110 (carta de correção) que o ServiceNFe repassa ao host.
        /// </summary>
        public static string XmlCartaCorrecao(string chaveAcesso, string correcao)
        {
            XNamespace ns = "http://www.portalfiscal.inf.br/nfe";
            // The Id joins ID, the event code 110110, the access key and the sequence 01, which
            // must match nSeqEvento 1; cOrgao takes the first two characters of the key.
            var infEvento = new XElement(ns + "infEvento", new XAttribute("Id", "ID110110" + chaveAcesso + "01"),
                new XElement(ns + "cOrgao", chaveAcesso.Substring(0, 2)), new XElement(ns + "tpAmb", 2),
                new XElement(ns + "CNPJ", CnpjEmitente), new XElement(ns + "chNFe", chaveAcesso),
                new XElement(ns + "dhEvento", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XElement(ns + "tpEvento", "110110"), new XElement(ns + "nSeqEvento", 1), new XElement(ns + "verEvento", "1.00"),
                new XElement(ns + "detEvento", new XAttribute("versao", "1.00"),
                    new XElement(ns + "descEvento", "Carta de Correcao"), new XElement(ns + "xCorrecao", correcao)));
            // The event is wrapped in an envEvento batch with idLote 1 and returned without
            // indentation.
            return new XElement(ns + "envEvento", new XAttribute("versao", "1.00"), new XElement(ns + "idLote", 1),
                new XElement(ns + "evento", new XAttribute("versao", "1.00"), infEvento)).ToString(SaveOptions.DisableFormatting);
        }

        public static void Main()
        {
            // UTF-8 without a byte order mark, so accented messages such as the correction label
            // print correctly and no marker bytes come first in the output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            var service = new ServiceNFe(Host());
            var identificador = new NotaExemplo();
            var aleatorio = new Random();
            // Random.Next excludes the upper bound, so the number falls in 1..999998 and the key
            // field always has eight digits, 10000000..99999998.
            var nota = MontarNota(aleatorio.Next(1, 999999), aleatorio.Next(10000000, 99999999));

            EnvioRetDto envio = null;
            string protocolo = null;
            // Both callbacks must be set before EnviarNFe and ReceberLote. The first keeps the
            // send result, whose receipt feeds ReceberLote; the second keeps the protocol that
            // CancelarNFe needs.
            service.MetodoEnviar_afterSendLote = (id, model, retorno) => envio = retorno;
            service.MetodoReceberLote_afterReceive = (id, statusNota, xmlNota, numeroProtocolo, mensagemNota) =>
            {
                protocolo = numeroProtocolo;
                Console.WriteLine("  nota {0} - {1}, protocolo {2}", statusNota, mensagemNota, numeroProtocolo);
            };

            service.EnviarNFe(identificador, nota, 1);
            Console.WriteLine("Chave de acesso: {0}", nota.ChaveAcessoGerada);
            Console.WriteLine("Envio do lote: {0} - {1}, recibo {2}", envio.Status, envio.Mensagem, envio.NumeroRecibo);

            Console.WriteLine("Recebimento do lote {0}:", envio.NumeroRecibo);
            // The receipt arrives as a string and is parsed to long for ReceberLote.
            service.ReceberLote(identificador, long.Parse(envio.NumeroRecibo));

            Console.WriteLine("Consulta da nota:");
            service.ConsultarNota(identificador, nota.ChaveAcessoGerada);

            const string correcao = "Corrige a descricao do volume transportado";
            // The result is dynamic, so Status, MensagemStatus and StatusNota are resolved only at
            // run time, and a missing member fails there.
            dynamic carta = service.CartaCorrecaoNFe(nota.ChaveAcessoGerada, correcao, XmlCartaCorrecao(nota.ChaveAcessoGerada, correcao));
            Console.WriteLine("Carta de correção: {0} - {1}, nota {2}", carta.Status, carta.MensagemStatus, carta.StatusNota);

            // protocolo is the value last stored by the receive callback.
            dynamic cancelamento = service.CancelarNFe(nota.ChaveAcessoGerada, protocolo, "Cancelamento de teste do exemplo ServiceNFe");
            Console.WriteLine("Cancelamento: {0} - {1}, nota {2}", cancelamento.Status, cancelamento.MensagemStatus, cancelamento.StatusNota);

            Console.WriteLine("Consulta da nota:");
            // A second query after cancelling, to compare with the first.
            service.ConsultarNota(identificador, nota.ChaveAcessoGerada);
        }
    }
}
