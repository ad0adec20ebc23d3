using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CentralSAT.Objetos;
using CentralSAT.SAT;
using CentralSAT.Suporte;
using Xunit;

namespace CentralSAT.Tests
{
    // GerenteSAT.TrataOperacao through the SAT device stand-in (stubs/SatDevice, mapped by CentralSAT.dll.config).
    public class GerenteSATTests
    {
        private const string Venda =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CFe><infCFe versaoDadosEnt=\"0.06\">" +
            "<ide><CNPJ>12345678000195</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>001</numeroCaixa></ide>" +
            "<emit><CNPJ>14200166000166</CNPJ><IE>111111111111</IE><indRatISSQN>N</indRatISSQN></emit><dest />" +
            "<det nItem=\"1\"><prod><cProd>001</cProd><xProd>CANETA</xProd><NCM>96081000</NCM><CFOP>5102</CFOP><uCom>UN</uCom>" +
            "<qCom>2.5000</qCom><vUnCom>3.33</vUnCom><indRegra>A</indRegra><vDesc>0.50</vDesc></prod>" +
            "<imposto><vItem12741>1.20</vItem12741><ICMS><ICMS00><Orig>0</Orig><CST>00</CST><pICMS>18.00</pICMS></ICMS00></ICMS>" +
            "<PIS><PISAliq><CST>01</CST><vBC>7.83</vBC><pPIS>0.0165</pPIS></PISAliq></PIS>" +
            "<COFINS><COFINSAliq><CST>01</CST><vBC>7.83</vBC><pCOFINS>0.0760</pCOFINS></COFINSAliq></COFINS></imposto></det>" +
            "<total /><pgto><MP><cMP>01</cMP><vMP>10.00</vMP></MP></pgto></infCFe></CFe>";

        private static ObGestor NovoGestor(string operacao, string xml, string numeroAtivacao = "12345678", int sistema = 2)
        {
            // As ObGestor.inicializar loads it: the SAT JSON of SatConfiguracoes (the default one, alert window off).
            Parametros.ConfiguracaoSAT = Funcoes.DecodeJSON("{\"NumeroAtivacao\":\"" + numeroAtivacao + "\",\"TempoEspera\":\"1000\"," +
                "\"SistemaComunicador\":" + sistema + ",\"BancoIntegracao\":\"IXVINIA2003\",\"VerificaImpressao\":false,\"AlertaExecucao\":false," +
                "\"CNPJ_SH\":\"12345678000195\",\"NomeAplicativo\":\"SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT\",\"UF\":35}");
            ObGestor gestor = new ObGestor();
            gestor.log = new LogFile(Path.Combine(Path.GetTempPath(), "CentralSAT.Tests", "GerenteSAT.log"));
            gestor.obRequisicao = new ObRequisicao { Operacao = operacao, XmlRequisicao = xml, Status = "0" };
            return gestor;
        }

        // The operations show a MessageBox on failure (code 10001, XSD, device codes); on an X display it is
        // closed here so that a failure ends the test instead of waiting for a click.
        private static bool Trata(ObGestor gestor)
        {
            using (new System.Threading.Timer(_ => FechaDialogos(), null, 200, 200))
                return new GerenteSAT(gestor).TrataOperacao();
        }

        private static void FechaDialogos()
        {
            try
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    f.BeginInvoke(new Action(f.Close));
            }
            catch (Exception) { }
        }

        private static ObRequisicao Executa(ObGestor gestor)
        {
            Assert.True(Trata(gestor), "operacao " + gestor.obRequisicao.Operacao + " falhou: " + gestor.obRequisicao.MensagemProximaEtapa);
            Assert.Equal(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor.obRequisicao.CodigoProximaEtapa);
            Assert.Equal(gestor.obRequisicao.NumeroSessao.ToString(), gestor.fcomSAT.retornoSAT.NumeroSessao);
            return gestor.obRequisicao;
        }

        [Fact]
        public void EnviaECancelaCupom()
        {
            ObRequisicao venda = Executa(NovoGestor("1", Venda, sistema: 1));
            Assert.Equal("06000", venda.CodigoRetorno);
            Cortes cortes = new Cortes(venda.XmlResposta);
            string chave = cortes.ExtraiDado2("<infCFe Id=\"", "\"");
            Assert.Matches("^CFe[0-9]{44}$", chave);
            Assert.Equal(venda.NumeroCupom, Convert.ToInt32(cortes.ExtraiDado2("<nCFe>", "</nCFe>")));
            Assert.Contains("<vCFe>7.83</vCFe>", venda.XmlResposta);

            // The cancellation request as BrilaNex's RequisicaoFactory builds it.
            string xmlCancelamento = "<CFeCanc><infCFe chCanc=\"" + chave + "\"><ide><CNPJ>12345678000195</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC>" +
                "<numeroCaixa>001</numeroCaixa></ide><emit></emit><dest></dest><total></total></infCFe></CFeCanc>";
            ObRequisicao cancelamento = Executa(NovoGestor("2", xmlCancelamento, sistema: 1));
            Assert.Equal("07000", cancelamento.CodigoRetorno);
            Assert.Equal(venda.NumeroCupom + 1, cancelamento.NumeroCupom);
            Assert.Contains("chCanc=\"" + chave + "\"", cancelamento.XmlResposta);
        }

        [Fact]
        public void VerificaBloqueiaEDesbloqueiaSAT()
        {
            ObGestor status = NovoGestor("3", null);
            Assert.True(Trata(status));
            Assert.Equal("10000", status.fcomSAT.retornoSAT.CodigoRetornoOperacao);

            Assert.Equal("16000", Executa(NovoGestor("8", null)).CodigoRetorno);
            Assert.Equal("17000", Executa(NovoGestor("9", null)).CodigoRetorno);
        }

        [Fact]
        public void ExtraiLogs()
        {
            ObRequisicao logs = Executa(NovoGestor("11", null));
            Assert.Equal("15000", logs.CodigoRetorno);
            Assert.Contains("ConsultarStatusOperacional 10000", logs.XmlResposta);
        }

        [Fact]
        public void CodigoDeAtivacaoErradoERecusado()
        {
            ObGestor gestor = NovoGestor("8", null, "87654321");
            Assert.False(Trata(gestor));
            Assert.Equal("10001", gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao);
            Assert.Equal(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor.obRequisicao.CodigoProximaEtapa);
        }
    }
}
