/*
 * Opens, lists, saves and deletes records of the database-defined forms (Cliente, Pedido with
 * PedidoItem, Categoria) and opens the Razor form Contato, posting to the same endpoints the page
 * scripts use. Each test names its records with Sufixo and finds them again through the grid's
 * Contenha filter on Nome, so rows from other tests or from the seed don't match. Dates are sent
 * as dd/MM/yyyy, and amounts are sent as typed, with a thousands dot and a decimal comma.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkMVC.Tests
{
    // forms defined in the database (FormulariosBD) and in a Razor view (Formularios): open, grid, save, delete, commands
    [Collection("Site")]
    public class FormTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own 8 hex digits,
        /// as in "Alfa 3f2a9c1b".
        /// </summary>
        readonly string Sufixo = Guid.NewGuid().ToString("N").Substring(0, 8);

        // FormularioDto as the page's script posts it: Id, TipoOperacao and the fields (CampoTabela = Valor)
        static object Dto(string id, string operacao, params string[] campos) => new
        {
            Id = id, TipoOperacao = operacao,
            ListaCampos = campos.Select(c => new { Id = c.Split('=')[0], CampoTabela = c.Split('=')[0], Valor = c.Substring(c.IndexOf('=') + 1) })
        };

        /// <summary>
        /// Wraps the DTO for form Cliente in a formulario property. The parsed reply carries
        /// Sucesso, Mensagem and the trigger results.
        /// </summary>
        static JToken SalvaCliente(Navegador b, string operacao, params string[] campos) =>
            Navegador.Json(b.PostJson("FormulariosBD/SaveRegistroFormulario", new { formulario = Dto("Cliente", operacao, campos) }));

        /// <summary>
        /// Asks for page 0 of the Cliente grid with pagesize rows, filtered to names that contain
        /// filtro. A sort order switches sorting to Nome; without one, both sort fields go empty.
        /// parametros restricts the rows by key, and "[]" means no restriction. For example,
        /// Grid(b, Sufixo, 1, "desc") gives the first row by Nome descending, while Rows still
        /// counts every match.
        /// </summary>
        static JToken Grid(Navegador b, string filtro, int pagesize, string ordem = "", string parametros = "[]")
        {
            return Navegador.Json(b.Post("FormulariosBD/GetRegistrosFormularioGrid", "formularioId=Cliente", "pagenum=0", "pagesize=" + pagesize, "limit=" + pagesize,
                "sortdatafield=" + (ordem == "" ? "" : "Nome"), "sortorder=" + ordem, "listaParametros=" + parametros, "pesquisaUnificada=false",
                "filtros=[{\"Campo\":\"Nome\",\"Operador\":\"Contenha\",\"Valor\":\"" + filtro + "\"}]"));
        }

        [Fact]
        public void AbreFormulariosDoBancoEDaView()
        {
            using (var b = Navegador.Entra())
            {
                var cliente = b.Texto("FormularioBD/Cliente");
                Assert.Contains("id='Cliente_Nome'", cliente);
                Assert.Contains("id='Cliente_BtnNovo'", cliente);
                Assert.Contains("id='Cliente_jqxgrid'", cliente);
                Assert.Contains("id='Contato_Nome'", b.Texto("Formulario/Contato"));
                // An unknown form id yields a page that names it as not found.
                Assert.Contains("O formulário: <b>NaoExiste</b> não foi encontrado", b.Texto("FormularioBD/NaoExiste"));
            }
        }

        [Fact]
        public void GridPaginaOrdenaFiltraNovoEExcel()
        {
            using (var b = Navegador.Entra())
            {
                SalvaCliente(b, "Insert", "Nome=Alfa " + Sufixo, "DataCadastro=10/01/2024", "Limite=10,00");
                SalvaCliente(b, "Insert", "Nome=Beta " + Sufixo, "DataCadastro=11/01/2024", "Limite=20,00");
                var pagina = Grid(b, Sufixo, 1, "desc");
                // Rows is the total of 2, while Data holds only the one row of the page;
                // descending order by Nome puts Beta first.
                Assert.Equal(2, (int)pagina["Rows"]);
                Assert.Equal("Beta " + Sufixo, (string)pagina["Data"].Single()["Nome"]);
                var id = (string)pagina["Data"][0]["IdCliente"];
                // Registros comes back as a JSON string inside the reply, so it is parsed a second
                // time. The date reads back in the dd/MM/yyyy form it was sent in.
                var registro = JArray.Parse((string)Navegador.Json(b.PostJson("FormulariosBD/GetRegistroFormulario",
                    new { formularioId = "Cliente", listaParametros = new[] { new { CampoTabela = "IdCliente", ValorCampo = id } } }))["Registros"]);
                Assert.Equal("11/01/2024", (string)registro[0]["DataCadastro"]);
                // a key value given with the filter keeps its restriction, in the grid and in the plain list
                var chave = "[{\"CampoTabela\":\"IdCliente\",\"ValorCampo\":\"" + id + "\"}]";
                // The name filter alone matches both clients, so a count of 1 shows that the key
                // kept its restriction.
                Assert.Equal(1, (int)Grid(b, Sufixo, 10, "", chave)["Rows"]);
                var lista = (JArray)Navegador.Json(b.PostJson("FormulariosBD/GetRegistrosFormulario", new { formularioId = "Cliente",
                    listaParametros = JArray.Parse(chave), filtros = new[] { new { Campo = "Nome", Operador = "Contenha", Valor = Sufixo } }, limit = -1 }));
                Assert.Equal("Beta " + Sufixo, (string)lista.Single()["Nome"]);
                // A new record's DataCadastro defaults to the current date, in dd/MM/yyyy.
                var novo = Navegador.Json(b.PostJson("FormulariosBD/GetRegistroFormularioNovo", new { formularioId = "Cliente" }));
                Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), (string)novo["Registros"]["ListaCampos"].First(c => (string)c["Id"] == "DataCadastro")["Valor"]);
                // The spreadsheet export takes the parameters and filters URL-encoded, where
                // %5B%5D is "[]". With none of them given, it includes Alfa.
                Assert.Contains("Alfa " + Sufixo, b.Texto("Configuracao/ExportToExcel?formularioId=Cliente&listaParametros=%5B%5D&filtros=%5B%5D&pesquisaUnificada=false"));
            }
        }

        [Fact]
        public void InsereAlteraEExcluiComIdentidade()
        {
            using (var b = Navegador.Entra())
            {
                // Sends the limit as a user types it, with a thousands dot and a decimal comma.
                var inclusao = SalvaCliente(b, "Insert", "Nome=Gama " + Sufixo, "DataCadastro=12/01/2024", "Limite=1.500,75");
                Assert.True((bool)inclusao["Sucesso"]);
                // Reads the new key from the grid; it must then appear in the message the insert
                // trigger returned.
                var id = (string)Grid(b, "Gama " + Sufixo, 10)["Data"][0]["IdCliente"];
                Assert.Contains("Cliente Gama " + Sufixo + " incluído com o código " + id, (string)inclusao["TriggerResultado"][0]["Mensagens"][0]);
                // the unified search finds the limit as it is typed, with the thousands dot and the decimal comma
                var limite = Navegador.Json(b.Post("FormulariosBD/GetRegistrosFormularioGrid", "formularioId=Cliente", "pagenum=0", "pagesize=10", "limit=10",
                    "sortdatafield=", "sortorder=", "listaParametros=[]", "pesquisaUnificada=true", "filtros=[{\"Campo\":\"Limite\",\"Valor\":\"1.500,75\"}]"));
                Assert.Contains(id, limite["Data"].Select(x => (string)x["IdCliente"]));
                Assert.True((bool)SalvaCliente(b, "Update", "IdCliente=" + id, "Nome=Gama2 " + Sufixo, "DataCadastro=12/01/2024", "Limite=99,00")["Sucesso"]);
                // The amount sent as "99,00" comes back from the grid as the number 99.
                Assert.Equal(99m, (decimal)Grid(b, "Gama2 " + Sufixo, 10)["Data"][0]["Limite"]);
                // The delete also posts dadosDetailRemover, here an empty JSON list; afterwards
                // the filter finds no row.
                var exclusao = Navegador.Json(b.PostJson("FormulariosBD/DeleteRegistroFormulario",
                    new { formulario = Dto("Cliente", "Delete", "IdCliente=" + id), dadosDetailRemover = "[]" }));
                Assert.True((bool)exclusao["Sucesso"]);
                Assert.Equal(0, (int)Grid(b, "Gama2 " + Sufixo, 10)["Rows"]);
            }
        }

        [Fact]
        public void TriggerRecusaLimiteAlto()
        {
            using (var b = Navegador.Entra())
            {
                var recusa = SalvaCliente(b, "Insert", "Nome=Delta " + Sufixo, "DataCadastro=12/01/2024", "Limite=200.000,00");
                // The trigger's refusal comes back as Sucesso false with its message, and the grid
                // count of 0 shows the insert was not kept.
                Assert.False((bool)recusa["Sucesso"]);
                Assert.Equal("O limite de crédito do cliente Delta " + Sufixo + " não pode passar de 100.000,00", (string)recusa["Mensagem"]);
                Assert.Equal(0, (int)Grid(b, "Delta " + Sufixo, 10)["Rows"]);
            }
        }

        [Fact]
        public void CampoRequeridoVazioERecusado()
        {
            using (var b = Navegador.Entra())
            {
                var resposta = b.PostJson("FormulariosBD/SaveRegistroFormulario", new { formulario = Dto("Cliente", "Insert", "Nome=Epsilon " + Sufixo, "DataCadastro=") });
                // An empty required field is refused with HTTP 500. The message is lowercased so
                // the field name matches whatever its letter case.
                Assert.Equal(HttpStatusCode.InternalServerError, resposta.StatusCode);
                Assert.Contains("datacadastro", ((string)Navegador.Json(resposta)["Mensagem"]).ToLowerInvariant());
                Assert.Equal(0, (int)Grid(b, "Epsilon " + Sufixo, 10)["Rows"]);
            }
        }

        [Fact]
        public void ArquivoGravadoEBaixado()
        {
            using (var b = Navegador.Entra())
            {
                SalvaCliente(b, "Insert", "Nome=Zeta " + Sufixo, "DataCadastro=12/01/2024");
                var id = (string)Grid(b, "Zeta " + Sufixo, 10)["Data"][0]["IdCliente"];
                var multipart = new MultipartFormDataContent();
                // The multipart body mirrors the page's submit. Each plain field is a string part
                // named by the text before "=", Arquivo_Nome is left empty, and the file itself is
                // the part Arquivo with its file name.
                foreach (var campo in new[] { "idFormulario=Cliente", "TipoOperacao=Update", "IdCliente=" + id, "Nome=Zeta " + Sufixo, "DataCadastro=12/01/2024", "Arquivo_Nome=" })
                    multipart.Add(new StringContent(campo.Substring(campo.IndexOf('=') + 1)), campo.Split('=')[0]);
                multipart.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("contrato " + Sufixo)), "Arquivo", "contrato.txt");
                Assert.True((bool)Navegador.Json(b.Http.PostAsync("FormulariosBD/SaveRegistroFormularioSubmit", multipart).Result)["Sucesso"]);
                // The download is addressed by the record's key, sent as an escaped JSON list. The
                // file name comes from Content-Disposition, with its quotes trimmed.
                var download = b.Get("Formularios/Download?formularioId=Cliente&campo=Arquivo&listaParametros=" +
                    Uri.EscapeDataString("[{\"CampoTabela\":\"IdCliente\",\"ValorCampo\":\"" + id + "\"}]"));
                Assert.Equal("contrato.txt", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Equal("contrato " + Sufixo, download.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void MestreDetalheEInline()
        {
            using (var b = Navegador.Entra())
            {
                SalvaCliente(b, "Insert", "Nome=Eta " + Sufixo, "DataCadastro=12/01/2024");
                var cliente = (string)Grid(b, "Eta " + Sufixo, 10)["Data"][0]["IdCliente"];
                var itens = "[{\"PedidoItem\":[{\"Produto\":\"Caneta\",\"Quantidade\":\"3\",\"Valor\":\"2,50\",\"operacaoCRUD\":\"Insert\"}," +
                            "{\"Produto\":\"Caderno\",\"Quantidade\":\"1\",\"Valor\":\"15,00\",\"operacaoCRUD\":\"Insert\"}]}]";
                // Saves the master with IdPedido empty and dadosDetail as a JSON string keyed by
                // the detail form PedidoItem, with each row marked operacaoCRUD Insert. The key
                // given to the new order is then read from FormularioTransacaoDto.
                var mestre = Navegador.Json(b.PostJson("FormulariosBD/SaveRegistroFormularioComDetails", new
                {
                    formulario = Dto("Pedido", "Insert", "IdPedido=", "IdCliente=" + cliente, "DataPedido=13/01/2024", "Observacao=" + Sufixo),
                    dadosDetail = itens
                }));
                Assert.True((bool)mestre["Sucesso"]);
                var idPedido = (string)mestre["FormularioTransacaoDto"]["ListaCampos"].First(c => (string)c["Id"] == "IdPedido")["Valor"];
                var detalhe = (JArray)Navegador.Json(b.PostJson("FormulariosBD/GetRegistrosFormulario", new
                {
                    formularioId = "PedidoItem", listaParametros = new[] { new { CampoTabela = "IdPedido", ValorCampo = idPedido } }, filtros = new object[0], limit = -1
                }));
                // The items must come back in the order they were sent.
                Assert.Equal(new[] { "Caneta", "Caderno" }, detalhe.Select(x => (string)x["Produto"]));

                // The inline save takes the rows as JSON, each with an empty key and status
                // insert.
                var inline = b.Post("FormulariosBD/SaveFormularioInline", "idFormulario=Categoria",
                    "parametro=[{\"IdCategoria\":\"\",\"Descricao\":\"Cat " + Sufixo + "\",\"status\":\"insert\"}]");
                Assert.True((bool)Navegador.Json(inline)["Sucesso"]);
                var categorias = (JArray)Navegador.Json(b.PostJson("FormulariosBD/GetRegistrosFormulario",
                    new { formularioId = "Categoria", listaParametros = new object[0], filtros = new object[0], limit = -1 }));
                Assert.Contains(categorias, c => (string)c["Descricao"] == "Cat " + Sufixo);
            }
        }

        [Fact]
        public void ComandosDoFormulario()
        {
            using (var b = Navegador.Entra())
            {
                SalvaCliente(b, "Insert", "Nome=Teta " + Sufixo, "DataCadastro=12/01/2024", "Limite=50,00");
                var id = (string)Grid(b, "Teta " + Sufixo, 10)["Data"][0]["IdCliente"];
                // DefinirLimite receives IdCliente as a bare number and the limit as typed.
                // ExecutarSelect then takes its parameters as name=value, with "=" escaped as %3D.
                var atualizacao = b.Post("ComandoFormulario/ExecutarComandoFormularioObjeto", "formulario=Cliente", "nomeComando=DefinirLimite",
                    "parametro=[{\"IdCliente\":" + id + ",\"Limite\":\"98.765,00\"}]");
                Assert.Equal(HttpStatusCode.OK, atualizacao.StatusCode);
                var selecao = (JArray)Navegador.Json(b.Get("ComandoFormulario/ExecutarSelect?formulario=Cliente&nomeComando=ClientesAcimaLimite&parametros=LimiteMinimo%3D98765", true));
                Assert.Contains(selecao, c => (string)c["Nome"] == "Teta " + Sufixo);
                var grid = Navegador.Json(b.Post("ComandoFormulario/ExecutarSelectRegistrosGrid", "formularioId=Cliente", "nomeComando=ClientesAcimaLimite",
                    "limparGrid=false", "pagenum=0", "pagesize=1", "limit=1", "listaParametros=[\"LimiteMinimo=98765\"]"));
                // Other clients may also be above the limit, so the total is only checked to be at
                // least 1, while pagesize 1 leaves exactly one row in dados.
                Assert.True((int)grid["total"] >= 1);
                Assert.Single(grid["dados"]);
            }
        }
    }
}
