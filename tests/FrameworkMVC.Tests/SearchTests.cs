/*
 * Exercises the running site through a signed-in browser session to check grid queries, field
 * lookups, server commands, session variables, utility endpoints, postal-code lookup and sent
 * mail. Tests seed their own rows with names ending in a random suffix and filter on that suffix,
 * so rows left by other tests or earlier runs don't change the counts. NovoCliente inserts a
 * client and reads its key back by name, and that key is later passed as idObjeto or valor.
 * Mensagem reads the mail folder named in the Smtp settings to find a delivered message by
 * subject.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace FrameworkMVC.Tests
{
    // simple searches, server commands, session and utilities with the CEP stand-in, e-mail
    [Collection("Site")]
    public class SearchTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own eight hex
        /// characters taken from a fresh GUID.
        /// </summary>
        readonly string Sufixo = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Blocks on Result to read the whole body as a string.
        /// </summary>
        static string Texto(HttpResponseMessage resposta) => resposta.Content.ReadAsStringAsync().Result;

        static int NovoCliente(string nome, decimal limite)
        {
            // Every seeded client gets the same registration date; only the name and limit vary.
            Site.Executa("INSERT INTO tbCliente (Nome, DataCadastro, Limite) VALUES (@p0, @p1, @p2)", nome, new DateTime(2024, 1, 10), limite);
            using (var cn = new System.Data.SqlClient.SqlConnection(Site.ConnectionString))
            using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT IdCliente FROM tbCliente WHERE Nome = @p0", cn))
            {
                cmd.Parameters.AddWithValue("@p0", nome);
                cn.Open();
                // The key is found by name, so the suffix must keep names unique; ExecuteScalar
                // returns only the first row's first column.
                return (int)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void ConsultaComParametroFiltroEPaginaEPesquisaPorCodigo()
        {
            // Limits 500, 2000 and 3000 are chosen around the 1000,00 minimum sent below.
            NovoCliente("Alfa " + Sufixo, 500m);
            var beta = NovoCliente("Beta " + Sufixo, 2000m);
            NovoCliente("Gama " + Sufixo, 3000m);
            using (var b = Navegador.Entra())
            {
                var pagina = b.Texto("Consulta/Clientes");
                Assert.Contains("id='LimiteMinimo'", pagina);
                Assert.Contains("id=\"Clientes_jqxgrid\"", pagina);
                // LimiteMinimo 1000,00 uses a comma decimal and drops Alfa (500), leaving Beta and
                // Gama; the name filter on the suffix hides other rows, and sorting Nome
                // descending with page size 1 on page 0 returns only Gama.
                var grid = Navegador.Json(b.Post("ConsultaSimples/GetRegistrosConsultaGrid", "id=Clientes", "pagenum=0", "pagesize=1", "sortdatafield=Nome", "sortorder=desc",
                    "pesquisaUnificada=false", "parametros=[{\"IdParametro\":\"LimiteMinimo\",\"Valor1\":\"1000,00\"}]",
                    "filtros=[{\"Campo\":\"Nome\",\"Operador\":\"Contenha\",\"Valor\":\"" + Sufixo + "\"}]"));
                // totalRows counts every matching row, not just the one on the page.
                Assert.Equal(2, (int)grid["totalRows"]);
                Assert.Equal("Gama " + Sufixo, (string)grid["rows"].Single()["Nome"]);
                // Looking up one record by its key returns just its Nome as a JSON string.
                Assert.Equal("Beta " + Sufixo, (string)Navegador.Json(b.Get("ConsultaSimples/GetRegistroConsulta?id=Clientes&idObjeto=" + beta)));
                Assert.Contains("id='Cliente_Nome'", b.Texto("Consulta/ClientesCadastro"));

                // modoIframe=true asks for the lookup page that holds the pesquisaSimples grid.
                Assert.Contains("pesquisaSimples_jqxgrid", b.Texto("Pesquisa/IdCliente/Pedido_IdCliente?modoIframe=true"));
                Assert.Equal("Beta " + Sufixo, (string)Navegador.Json(b.Get("PesquisaSimples/GetRegistro?idCampo=IdCliente&valor=" + beta)));
                // The JSON body describes the IdCliente field of form Pedido with an
                // external-database lookup type.
                var pedido = new StringContent("{\"campoFormulario\":{\"Id\":\"IdCliente\",\"IdFormulario\":\"Pedido\",\"CampoTabela\":\"IdCliente\",\"CampoFormularioPesquisa\":{\"TipoPesquisa\":\"BancoExterno\"}}}", Encoding.UTF8, "application/json");
                // The response is an object keyed by each client's id as text, so Beta's name is
                // read under beta.ToString().
                Assert.Equal("Beta " + Sufixo, (string)Navegador.Json(b.Http.PostAsync("ConsultaSimples/GetPesquisaCampo", pedido).Result)[beta.ToString()]);
            }
        }

        [Fact]
        public void ComandosServerIncluemAlteramConsultamEExcluem()
        {
            var id = NovoCliente("Delta " + Sufixo, 10m);
            using (var b = Navegador.Entra())
            {
                // One call inserts both categories from a JSON array; only the status is checked
                // here.
                var inclusao = b.Post("ComandoServer/ExecutarMetodoFormularioObjeto", "grupoComando=Categorias", "nomeComando=IncluirCategoria",
                    "parametro=[{\"Descricao\":\"Cat1 " + Sufixo + "\"},{\"Descricao\":\"Cat2 " + Sufixo + "\"}]");
                Assert.Equal(HttpStatusCode.OK, inclusao.StatusCode);
                // Parameters are sent as repeated parametros=Name=value fields, and the limit uses
                // the dotted-thousands, comma-decimal form; the body "1" is the expected result.
                Assert.Equal("1", Texto(b.Post("ComandoServer/ExecutarMetodoFormulario", "grupoComando=Clientes", "nomeComando=DefinirLimite",
                    "parametros=IdCliente=" + id, "parametros=Limite=1.234,50")));
                var clientes = Navegador.Json(b.Get("ComandoServer/ExecutarSelect?grupoComando=Clientes&nomeComando=ListarClientes&parametros=" + Uri.EscapeDataString("Nome=Delta " + Sufixo), true));
                // 1.234,50 sent above comes back as 1234.50, which shows how the server parsed the
                // value.
                Assert.Equal(1234.50m, (decimal)clientes.Single()["Limite"]);
                Assert.Equal("True", Texto(b.Post("ComandoServer/VerificarExiste", "grupoComando=Clientes", "nomeComando=ExisteCliente", "parametros=Nome=Delta " + Sufixo)));
                Assert.Equal("False", Texto(b.Post("ComandoServer/VerificarExiste", "grupoComando=Clientes", "nomeComando=ExisteCliente", "parametros=Nome=Nenhum " + Sufixo)));
                // The pattern Cat_ plus the suffix matches both Cat1 and Cat2 rows, which is why
                // the count is 2.
                Assert.Equal("Quantidade de Registros excluídos: 2", Texto(b.Post("ComandoServer/ExcluirRegistros", "grupoComando=Categorias", "nomeComando=ExcluirCategoria",
                    "parametros=Descricao=Cat_ " + Sufixo)));
            }
        }

        [Fact]
        public void ComandoDesconhecidoOuSemParametroERecusado()
        {
            using (var b = Navegador.Entra())
            {
                var desconhecido = b.Post("ComandoServer/ExecutarSelect", "grupoComando=Clientes", "nomeComando=NaoExiste");
                Assert.Equal(HttpStatusCode.InternalServerError, desconhecido.StatusCode);
                // A command name the group lacks fails with status 500 and a JSON Mensagem.
                Assert.Equal("MetodoServer não pode ser nulo ao criar um novo executor", (string)Navegador.Json(desconhecido)["Mensagem"]);
                // IdCliente is left out on purpose, so the server reports it in the list of
                // missing parameters.
                var semParametro = b.Post("ComandoServer/ExecutarMetodoFormulario", "grupoComando=Clientes", "nomeComando=DefinirLimite", "parametros=Limite=1,00");
                Assert.Equal(HttpStatusCode.InternalServerError, semParametro.StatusCode);
                Assert.Contains("Parâmetro(s) Faltante(s):<b> IdCliente", (string)Navegador.Json(semParametro)["Mensagem"]);
            }
        }

        [Fact]
        public void SessaoUtilitariosECep()
        {
            using (var b = Navegador.Entra())
            {
                b.Get("ComandoServer/SetVariavelSessao?nomeVariavel=a" + Sufixo + "&valor=1");
                b.Get("ComandoServer/SetVariavelSessao?nomeVariavel=b" + Sufixo + "&valor=2");
                Assert.Equal("1", (string)Navegador.Json(b.Get("ComandoServer/GetVariavelSessao?nomeVariavel=a" + Sufixo)));
                // Several names go in one call, separated by semicolons.
                b.Get("ComandoServer/LimparVariavelSessao?nomeVariavel=a" + Sufixo + ";b" + Sufixo);
                // A cleared variable reads back as an empty string, not as null or an error.
                Assert.Equal("", (string)Navegador.Json(b.Get("ComandoServer/GetVariavelSessao?nomeVariavel=b" + Sufixo)));
                // a page's variable named as a value the server keeps leaves the signed-in connection alone
                b.Get("ComandoServer/SetVariavelSessao?nomeVariavel=ConexaoAtual&valor=1");
                Assert.Equal("1", (string)Navegador.Json(b.Get("ComandoServer/GetVariavelSessao?nomeVariavel=ConexaoAtual")));

                // The server date plus dias=1 is returned as dd/MM/yyyy and compared with the test
                // machine's clock.
                Assert.Equal(DateTime.Now.AddDays(1).ToString("dd/MM/yyyy"), (string)Navegador.Json(b.Get("Configuracao/GetDataServidor?dias=1")));
                Assert.Equal("Registro gravado com sucesso.", (string)Navegador.Json(b.Get("Configuracao/GetMensagemPersonalizada?codigo=M1"))["Descricao"]);
                // The resource name is the assembly-qualified path of the shared utils script.
                Assert.Contains("var utils", b.Texto("Configuracao/GetEmbeddedResource?resourceName=FrameworkMVC.Scripts.shared.utils.js"));
                var arquivo = Path.Combine(Site.Pasta, "Scripts", "shared", "utils.js");
                // The endpoint returns the file's bytes as Base64 even for a script, so the
                // expected value is built from the same file on disk.
                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(arquivo)), b.Texto("ComandoServer/GetImagemFromFile?arquivo=" + Uri.EscapeDataString(arquivo)));

                // The postal code is sent with its hyphen, and the reply is an address object.
                var endereco = Navegador.Json(b.Get("WebApi/GetCep?cep=01001-000"));
                Assert.Equal("Praça da Sé", (string)endereco["Logradouro"]);
                Assert.Equal("São Paulo", (string)endereco["Cidade"]);
                // A code with no address gives a JSON error Mensagem.
                var desconhecido = b.Get("WebApi/GetCep?cep=99999999", true);
                Assert.Equal("Erro ao acessar WebApi de CEP", (string)Navegador.Json(desconhecido)["Mensagem"]);
            }
        }

        // the mail server stand-in (stubs/Smtp) keeps each message as a file in its Maildir folder pasta/new
        internal static string Mensagem(string assunto)
        {
            // Only lines starting with pasta= are kept; Single throws if the settings hold none or
            // more than one.
            var ajustes = File.ReadAllLines(Path.Combine(Site.Pasta, "..", "stubs", "Smtp", "Smtp.settings")).Where(l => l.StartsWith("pasta="));
            // Substring(6) drops the six characters of pasta=, leaving the folder path.
            var pasta = Path.Combine(ajustes.Single().Substring(6), "new");
            // Returns null when no file has the subject, and throws if two match, which the suffix
            // in each subject prevents.
            return Directory.GetFiles(pasta).Select(File.ReadAllText).SingleOrDefault(m => m.Contains("Subject: " + assunto));
        }

        [Fact]
        public void EmailsGuardadosPeloServidor()
        {
            using (var b = Navegador.Entra())
            {
                var envio = Navegador.Json(b.Post("ComandoServer/EnviarEmail", "emailDe=admin@empresa.example", "emailPara=cliente@cliente.example", "copiaOculta=",
                    "assunto=Pedido " + Sufixo, "htmlBody=<p>Total:< table><tr><td>10</td></tr>< /table></p>"));
                // The server's Mensagem is shown as the failure text when Sucesso is false.
                Assert.True((bool)envio["Sucesso"], (string)envio["Mensagem"]);
                var mensagem = Mensagem("Pedido " + Sufixo);
                Assert.Contains("To: cliente@cliente.example", mensagem);
                // The body sent with a space after '<' arrives as tags with the space moved before
                // '>', so this checks the rewritten HTML.
                Assert.Contains("<p>Total:<table ><tr><td>10</td></tr></table ></p>", mensagem);

                // Mail goes out through the server chosen by command Email/ServidorUsuario with
                // parameter Apelido.
                var comando = Navegador.Json(b.Post("ComandoServer/EnviarEmailComando", "grupoComando=Email", "nomeComando=ServidorUsuario", "parametrosComando=Apelido=admin",
                    "emailDe=admin@empresa.example", "emailPara=outro@cliente.example", "copiaOculta=", "assunto=Comando " + Sufixo, "htmlBody=<p>ok</p>"));
                Assert.True((bool)comando["Sucesso"], (string)comando["Mensagem"]);
                // The X-RcptTo header is checked for the recipient.
                Assert.Contains("X-RcptTo: outro@cliente.example", Mensagem("Comando " + Sufixo));
            }
        }
    }
}
