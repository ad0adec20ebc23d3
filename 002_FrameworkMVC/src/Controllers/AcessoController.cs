/*
 * Exposes controller actions that save access permissions and produce a sample SAT XML file. The
 * two permission actions pass their request data to RepoAcesso or to Classes.AcessoPrograma. They
 * answer with a ConfirmResult serialized as JSON, whose Sucesso flag and Portuguese message tell
 * the client whether the save worked. XmlSat instead builds a fixed SatModel in memory, runs
 * SatXML over it and writes the result to disk, returning nothing to the client.
 */
using DevExpress.Web;
using DevExpress.Web.Mvc;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.UtilsEspecificos.SAT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace FrameworkMVC.Controllers
{
    public class AcessoController : BaseController
    {

        /// <summary>
        /// Saves one program's value permissions and CRUD permissions for a profile group. The
        /// boolean from RepoAcesso.GravarPropriedadesBanco alone decides both Sucesso and which
        /// message is sent.
        /// </summary>
        public JsonResult GravarPermissaoValorBanco(string programa, int idPerfilGrupo, List<Classes.Permissao> permissoes, List<Classes.PermissaoCrud> permissoesCrud)
        {

            var repo = new RepoAcesso();

            var retorno = new ConfirmResult();

            retorno.Sucesso = repo.GravarPropriedadesBanco(programa, idPerfilGrupo, permissoes, permissoesCrud);

            if (retorno.Sucesso)
                retorno.Mensagem = "Permissões salvas com sucesso";
            else
                retorno.Mensagem = "Erro ao salvar Permissões.";

            // AllowGet lets the action answer GET requests too; without it ASP.NET MVC refuses to
            // return JSON to a GET.
            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Concede (1) ou retira (0) do grupo os menus e os layouts de relatório ("IdRelatorio___IdLayout") informados.
        /// </summary>
        public JsonResult GravarPermissaoGrupo(int idPerfilGrupo, Dictionary<string, int> menus, Dictionary<string, int> relatorios)
        {
            // Each dictionary is optional and a null one is skipped, so a caller can update only
            // menus or only reports in one request.
            if (menus != null)
                Classes.AcessoPrograma.SetPermissaoGrupo(idPerfilGrupo, menus);
            if (relatorios != null)
                Classes.AcessoPrograma.SetPermissaoGrupoRelatorio(idPerfilGrupo, relatorios);

            // The reply reports success unconditionally, since no result from the two calls above
            // is inspected.
            return Json(new ConfirmResult { Sucesso = true, Mensagem = "Permissões salvas com sucesso" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a fixed sample sale with two items, four payments and a delivery address, then
        /// serializes it to a file through SatXML.
        /// </summary>
        public void XmlSat()
        {
            SatModel aux = new SatModel(EnumVersaoSat.Versao006)
            {
                IdentificacaoEValoresSat = new IdentificacaoValoresSat
                {
                    AssinaturaAplicativoComercial = "SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT",
                    CnpjEmpresaDesenvolvedora = "16716114000172",
                    NumeroCaixa = "123"
                },
                InfoDestinatario = new InfoDestinatario
                {
                    NumCpfCnpj = "16716114000172",
                    RazaoSocial = "EMPRESA TESTE",
                    TipoPessoa = "Juridica"

                },
                InfoEmitente = new InfoEmitente
                {
                    NumCpfCnpj = "03654119000176",
                    NumInscricaoEstadual = "000052619494",
                    RateioDescontoIssqn = "N",
                    CodigoRegimeTributario = "3"
                },
                ItensSat = new List<InfoItem>(),

            };


            // Only this first item carries a fiscal observation and a complementary text, so the
            // sample holds one item with those fields and one without.
            var item1 = new InfoItem
            {
                CodProduto = "0010",
                Descricao = "Produto teste 1",
                Ncm = "02042100",
                Cfop = "5020",
                UnidadeVenda = "kg",
                QuantAtendida = 2,
                ValorLiquido = 15,
                RegraCalculo = "A",
                ObservacoesFisco = new List<InfoFisco> {
                new InfoFisco{
                    Campo="Cod. Produto",
                    ConteudoCampo = "9999999999999999"}},
                CstICMS = "40",
                TipoOrigemFiscal = 2,
                CstPIS = "02",
                ValorBasePis = 30,
                AliqPIS = 0.025M,
                ValorBasePISST = 30,
                AliqPISST = 0.025M,
                CstCOFINS = "02",
                ValorBaseCOFINS = 30,
                AliqCOFINS = 0.025M,
                ValorBaseCOFINSST = 30,
                AliqCOFINSST = 0.025M,
                InformacaoComplementar = "caractere 1 "
            };

            aux.ItensSat.Add(item1);

            var item2 = new InfoItem
            {
                CodProduto = "0003",
                Descricao = "Produto teste 2",
                Ncm = "54031000",
                Cfop = "5020",
                UnidadeVenda = "kg",
                QuantAtendida = 1,
                ValorLiquido = 30,
                RegraCalculo = "A",
                CstICMS = "40",
                TipoOrigemFiscal = 2,
                CstPIS = "02",
                ValorBasePis = 30,
                AliqPIS = 0.025M,
                ValorBasePISST = 30,
                AliqPISST = 0.025M,
                CstCOFINS = "02",
                ValorBaseCOFINS = 30,
                AliqCOFINS = 0.025M,
                ValorBaseCOFINSST = 30,
                AliqCOFINSST = 0.025M
            };
            aux.ItensSat.Add(item2);

            // The four payments add up to 10 + 15 + 15 + 20 = 60. Two of them share code "03", and
            // only the first of those sets CredenciadoraCartao.
            aux.PagamentosSat = new List<PagamentosSat>();

            var PagSat1 = new PagamentosSat
            {
                CodMeioPagto = "01",
                Valor = 10,
            };
            aux.PagamentosSat.Add(PagSat1);

            var PagSat2 = new PagamentosSat
            {
                CodMeioPagto = "02",
                Valor = 15,
            };
            aux.PagamentosSat.Add(PagSat2);

            var PagSat3 = new PagamentosSat
            {
                CodMeioPagto = "03",
                Valor = 15,
                CredenciadoraCartao = 4
            };
            aux.PagamentosSat.Add(PagSat3);

            var PagSat4 = new PagamentosSat
            {
                CodMeioPagto = "03",
                Valor = 20,
            };
            aux.PagamentosSat.Add(PagSat4);


            aux.InfoEntrega = new InfoEntrega
            {
                Bairro = "Teste",
                Logradouro = "Rua teste",
                Complemento = "Casa 1",
                NomeMunicipio = "Ribeirao Preto",
                Numero = "123",
                UF = "SP"
            };

            aux.InformacoesAdicionais = "Teste de informacoes gerais";

            var testePSat = new SatXML(aux);
            // ProcessarXmlSat is called only after the model is fully filled in, and before Salvar
            // writes the file.
            testePSat.ProcessarXmlSat();
            // The target path is the "ArquivoXmlSat" app setting, or c:\testeSat.Xml when that
            // setting is missing, joined to the application base directory. Path.Combine returns
            // the second part unchanged when it is rooted, so the fallback path and any absolute
            // setting ignore the base directory.
            testePSat.Salvar(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["ArquivoXmlSat"] ?? @"c:\testeSat.Xml"));

        }
    }
}
