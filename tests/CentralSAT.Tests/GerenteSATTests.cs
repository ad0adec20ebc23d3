/*
 * Drives GerenteSAT.TrataOperacao and single operation classes against the SAT device library that
 * is reached through P/Invoke, checking return codes, coupon numbers and session numbers.
 * NovaVenda builds one sale model and Xml turns it into request XML. NovoGestor writes the static
 * Parametros.ConfiguracaoSAT and wraps the request in a fresh ObGestor, and Trata or Executa then
 * runs it. Because ConfiguracaoSAT is static, each NovoGestor call replaces the previous settings,
 * so a gestor has to be built right before it is run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CentralSAT.Objetos;
using CentralSAT.SAT;
using CentralSAT.SAT.Comunicadores;
using CentralSAT.SAT.Operacoes;
using CentralSAT.Suporte;
using BrilaNex.SatFrame;
using Xunit;

namespace CentralSAT.Tests
{
    // GerenteSAT.TrataOperacao through the SAT device stand-in (stubs/SatDevice, mapped by CentralSAT.dll.config).
    public class GerenteSATTests
    {
        // The sale CF-e as BrilaNex's SatXML builds it (Versao007, as CupomFiscalFactory sets it).
        private static SatModel NovaVenda()
        {
            // The test later expects vCFe 7.83. That matches 2.5 × 3.33 = 8.325, rounded to 8.33,
            // less the 0.50 discount. The PIS and COFINS bases carry the same 7.83, and the single
            // payment of 10 is above it.
            return new SatModel(EnumVersaoSat.Versao007)
            {
                IdentificacaoEValoresSat = new IdentificacaoValoresSat { CnpjEmpresaDesenvolvedora = "12345678000195", AssinaturaAplicativoComercial = "SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT", NumeroCaixa = "001" },
                InfoEmitente = new InfoEmitente { NumCpfCnpj = "14200166000166", NumInscricaoEstadual = "111111111111", RateioDescontoIssqn = "N", CodigoRegimeTributario = "3" },
                InfoDestinatario = new InfoDestinatario { NumCpfCnpj = "" },
                ItensSat = new List<InfoItem> { new InfoItem { CodProduto = "001", Descricao = "CANETA", Ncm = "96081000", Cfop = "5102", UnidadeVenda = "UN",
                    QuantAtendida = 2.5m, ValorLiquido = 3.33m, RegraCalculo = "A", ValorDesconto = 0.50m, ValorAproximadoTributos = 1.20m, CstICMS = "00", AliqICMS = 18m,
                    CstPIS = "01", ValorBasePis = 7.83m, AliqPIS = 0.0165m, CstCOFINS = "01", ValorBaseCOFINS = 7.83m, AliqCOFINS = 0.0760m } },
                PagamentosSat = new List<PagamentosSat> { new PagamentosSat { CodMeioPagto = "01", Valor = 10m } }
            };
        }

        /// <summary>
        /// The XML is built by ProcessarXmlSat and only then read with GetXML, so the two calls
        /// stay in this order.
        /// </summary>
        private static string Xml(SatModel venda)
        {
            SatXML satXML = new SatXML(venda);
            satXML.ProcessarXmlSat();
            return satXML.GetXML();
        }

        /// <summary>
        /// The defaults give activation code 12345678 and communicator system 2. The sale, cancel
        /// and restart tests pass sistema: 1, and the wrong-code test passes another
        /// numeroAtivacao. XmlRequisicao may be null for operations that carry no XML.
        /// </summary>
        private static ObGestor NovoGestor(string operacao, string xml, string numeroAtivacao = "12345678", int sistema = 2)
        {
            // As ObGestor.inicializar loads it: the SAT JSON of SatConfiguracoes (the default one, alert window off).
            Parametros.ConfiguracaoSAT = Funcoes.DecodeJSON("{\"NumeroAtivacao\":\"" + numeroAtivacao + "\",\"TempoEspera\":\"1000\"," +
                "\"SistemaComunicador\":" + sistema + ",\"BancoIntegracao\":\"IXVINIA2003\",\"VerificaImpressao\":false,\"AlertaExecucao\":false," +
                "\"CNPJ_SH\":\"12345678000195\",\"NomeAplicativo\":\"SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT\",\"UF\":35}");
            ObGestor gestor = new ObGestor();
            // Every gestor the tests build logs to the same file in a CentralSAT.Tests folder
            // under the temp directory.
            gestor.log = new LogFile(Path.Combine(Path.GetTempPath(), "CentralSAT.Tests", "GerenteSAT.log"));
            gestor.obRequisicao = new ObRequisicao { Operacao = operacao, XmlRequisicao = xml, Status = "0" };
            return gestor;
        }

        // The operations show a MessageBox on failure (code 10001, XSD, device codes).
        private static bool Trata(ObGestor gestor)
        {
            // A new GerenteSAT is built on each call. Results are read back afterwards from
            // gestor.obRequisicao and from the gestor.fcomSAT that TrataOperacao leaves set.
            return Dialogos.Fechando(() => new GerenteSAT(gestor).TrataOperacao());
        }

        private static ObRequisicao Executa(ObGestor gestor)
        {
            // The assertion message carries MensagemProximaEtapa, so a refused operation reports
            // its reason.
            Assert.True(Trata(gestor), "operacao " + gestor.obRequisicao.Operacao + " falhou: " + gestor.obRequisicao.MensagemProximaEtapa);
            Assert.Equal(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor.obRequisicao.CodigoProximaEtapa);
            // The session number the request sent must equal the one the device answered with. It
            // is compared as text because retornoSAT keeps it as a string.
            Assert.Equal(gestor.obRequisicao.NumeroSessao.ToString(), gestor.fcomSAT.retornoSAT.NumeroSessao);
            return gestor.obRequisicao;
        }

        [Fact]
        public void EnviaECancelaCupom()
        {
            // The sale goes out as operation 1. Its response XML then yields the access key and
            // the coupon number.
            ObRequisicao venda = Executa(NovoGestor("1", Xml(NovaVenda()), sistema: 1));
            Assert.Equal("06000", venda.CodigoRetorno);
            Cortes cortes = new Cortes(venda.XmlResposta);
            // ExtraiDado2 returns the text between the two markers, here the Id attribute of
            // infCFe, which must be CFe followed by 44 digits.
            string chave = cortes.ExtraiDado2("<infCFe Id=\"", "\"");
            Assert.Matches("^CFe[0-9]{44}$", chave);
            Assert.Equal(venda.NumeroCupom, Convert.ToInt32(cortes.ExtraiDado2("<nCFe>", "</nCFe>")));
            // This is the 7.83 traced from NovaVenda's single item.
            Assert.Contains("<vCFe>7.83</vCFe>", venda.XmlResposta);

            // The cancellation request as BrilaNex's RequisicaoFactory builds it.
            string xmlCancelamento = "<CFeCanc><infCFe chCanc=\"" + chave + "\"><ide><CNPJ>12345678000195</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC>" +
                "<numeroCaixa>001</numeroCaixa></ide><emit></emit><dest></dest><total></total></infCFe></CFeCanc>";
            // Cancellation is operation 2 and names the sale by its key in chCanc, so it can only
            // run after the sale has returned that key.
            ObRequisicao cancelamento = Executa(NovoGestor("2", xmlCancelamento, sistema: 1));
            Assert.Equal("07000", cancelamento.CodigoRetorno);
            // The cancellation takes the number right after the sale, so both operations draw from
            // one numbering.
            Assert.Equal(venda.NumeroCupom + 1, cancelamento.NumeroCupom);
            Assert.Contains("chCanc=\"" + chave + "\"", cancelamento.XmlResposta);
        }

        // The device after the program restarts: the stand-in loaded afresh, from a copy beside it (the loaded one keeps
        // its memory), reads the state file beside it.
        private class SATReiniciado : ComunicadorGertecSAT
        {
            /// <summary>
            /// Each import names libsatreiniciado.so instead of libsatdevice.so, so the runtime
            /// loads a separate copy of the library. The test writes that file before any of these
            /// methods is first called.
            /// </summary>
            [DllImport("libsatreiniciado.so")] private static extern IntPtr ConsultarSAT(int sessao);
            [DllImport("libsatreiniciado.so")] private static extern IntPtr ConsultarStatusOperacional(int sessao, string codigo);
            [DllImport("libsatreiniciado.so")] private static extern IntPtr EnviarDadosVenda(int sessao, string codigo, string dados);
            [DllImport("libsatreiniciado.so")] private static extern IntPtr ConsultarNumeroSessao(int sessao, string codigo, int consultada);
            public SATReiniciado(LogFile log) : base(log) { }
            /// <summary>
            /// Only these four entry points are overridden; any other call still goes through
            /// ComunicadorGertecSAT.
            /// </summary>
            public override IntPtr XConsultarSAT(int sessao) { return ConsultarSAT(sessao); }
            public override IntPtr XConsultarStatusOperacional(int sessao, string codigo) { return ConsultarStatusOperacional(sessao, codigo); }
            public override IntPtr XEnviarDadosVenda(int sessao, string codigo, string dados) { return EnviarDadosVenda(sessao, codigo, dados); }
            public override IntPtr XConsultarNumeroSessao(int sessao, string codigo, int consultada) { return ConsultarNumeroSessao(sessao, codigo, consultada); }
        }

        [Fact]
        public void NumeracaoESessoesSobrevivemAoReinicio()
        {
            // This first sale, on the library already in memory, sets the coupon number and
            // session that the second copy must report.
            ObRequisicao venda = Executa(NovoGestor("1", Xml(NovaVenda()), sistema: 1));
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            // Overwrite is true so a copy left by an earlier run does not stop the test.
            File.Copy(Path.Combine(pasta, "libsatdevice.so"), Path.Combine(pasta, "libsatreiniciado.so"), true);

            // Operation 7 carries no XML and asks for the sale's session number.
            ObGestor consulta = NovoGestor("7", null, sistema: 1);
            consulta.obRequisicao.NumeroSessao = venda.NumeroSessao;
            // fcomSAT is replaced before Executar, so the query reaches the second copy and not
            // the loaded library.
            consulta.fcomSAT = new SATReiniciado(consulta.log);
            // The operation class is run directly, which keeps the fcomSAT set above in place.
            Assert.True(Dialogos.Fechando(() => new OpConsultarNumeroSessao(consulta).Executar()));
            Assert.Equal("11000", consulta.obRequisicao.CodigoRetorno);

            ObGestor proxima = NovoGestor("1", Xml(NovaVenda()), sistema: 1);
            proxima.fcomSAT = new SATReiniciado(proxima.log);
            Assert.True(Dialogos.Fechando(() => new OpEnvioCupom(proxima).Executar()));
            // A sale through the second copy must continue the numbering: the first sale's number
            // plus 1.
            Assert.Equal(venda.NumeroCupom + 1, proxima.obRequisicao.NumeroCupom);
        }

        [Fact]
        public void ItemComEanPassaEVendaSemPagamentoERecusadaPeloXSD()
        {
            // The EAN follows the product code, as the schema orders them.
            SatModel venda = NovaVenda();
            venda.ItensSat[0].CodEan = "7891234567895";
            VerificadorXML comEan = new VerificadorXML();
            // VerificarXMLEnvio returns true when validation fails, as the second check shows.
            // False here means the XML with the EAN passed, and MsgFalhaValidacao only shows if it
            // did not.
            Assert.False(comEan.VerificarXMLEnvio(Xml(venda)), comEan.MsgFalhaValidacao);
            // No payment makes SatXML write an empty <pgto>; the schema refuses it before the device is called.
            venda.PagamentosSat.Clear();
            // A new VerificadorXML reads the second XML, keeping its MsgFalhaValidacao apart from
            // the first check.
            VerificadorXML verificador = new VerificadorXML();
            Assert.True(verificador.VerificarXMLEnvio(Xml(venda)));
            Assert.StartsWith("Falha nos dados do cupom: ", verificador.MsgFalhaValidacao);
        }

        [Fact]
        public void VerificaBloqueiaEDesbloqueiaSAT()
        {
            ObGestor status = NovoGestor("3", null);
            // Operation 3 is run through Trata rather than Executa, and its outcome is read from
            // the device's return code instead of the request.
            Assert.True(Trata(status));
            Assert.Equal("10000", status.fcomSAT.retornoSAT.CodigoRetornoOperacao);

            // Operations 8 and 9 run in this order, and each must return its own code under the
            // default system 2 and activation code.
            Assert.Equal("16000", Executa(NovoGestor("8", null)).CodigoRetorno);
            Assert.Equal("17000", Executa(NovoGestor("9", null)).CodigoRetorno);
        }

        [Fact]
        public void ExtraiLogs()
        {
            // Operation 11 returns the extracted log in XmlResposta, which must contain a
            // ConsultarStatusOperacional entry with code 10000.
            ObRequisicao logs = Executa(NovoGestor("11", null));
            Assert.Equal("15000", logs.CodigoRetorno);
            Assert.Contains("ConsultarStatusOperacional 10000", logs.XmlResposta);
        }

        [Fact]
        public void CodigoDeAtivacaoErradoERecusado()
        {
            // Activation code 87654321 differs from the 12345678 used everywhere else. Trata
            // returns false, the device answers 10001, and the request is left at
            // FALHA_TENTE_NOVAMENTE instead of a success step.
            ObGestor gestor = NovoGestor("8", null, "87654321");
            Assert.False(Trata(gestor));
            Assert.Equal("10001", gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao);
            Assert.Equal(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor.obRequisicao.CodigoProximaEtapa);
        }
    }
}
