/*
 * Checks the report ClientesCadastro through each output the site offers: HTML, text, xls and PDF
 * exports, the SQL preview, e-mail, the pivot grid, the report grid, print jobs and the Web API.
 * It also takes report definitions through create, copy, export, import and delete. Tests insert
 * their own clients into tbCliente, named with Sufixo and dated after the seed's, so a start date
 * past the seed leaves only the test's rows. Rendering keeps the result in a server session whose
 * id Sessao reads from the page, and the export, print, cube and grid endpoints are then called
 * with that id. Print jobs are compared both in the reply and in the .wcpj files written to the
 * folder PastaImpressao finds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkMVC.Tests
{
    // reports, their definitions, pivot grid, report grid, client printing, Web API
    [Collection("Site")]
    public class RelatorioTests
    {
        /// <summary>
        /// Created anew for each test instance, so names from two tests never collide.
        /// </summary>
        readonly string Sufixo = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Reads the body as a string, waiting on the task.
        /// </summary>
        static string Texto(HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;

        // the report ClientesCadastro as the parameter panel posts it: the date (valor único) and, when given, the name
        static object Dados(string data, string nome, string layout = "Padrao", string comparacao = "Igual") => new
        {
            relatorioDto = new
            {
                Id = "ClientesCadastro",
                ListaParametrosRelatorio = new object[] {
                    new { IdParametro = "DataInicial", Valor = data },
                    nome == null ? (object)new { IdParametro = "Nome", FlagSelecionado = false }
                        : new { IdParametro = "Nome", FlagSelecionado = true, Valor = nome, ListaValores = new[] { new { Valor1 = nome, TipoComparacao = comparacao } } } }
            },
            idLayout = layout, dinamico = false
        };

        // a client of this test only, registered in 2031 (the seed's are of 2024)
        string NovoCliente(string nome, string data = "2031-05-20", decimal limite = 1234.5m)
        {
            // Inserts the client directly, with parameters @p0 to @p2. The date string is parsed
            // with DateTime.Parse, and the name gets the suffix, as in "Alfa 3f2a9c1b".
            Site.Executa("INSERT INTO tbCliente (Nome, DataCadastro, Limite) VALUES (@p0, @p1, @p2)", nome + " " + Sufixo, DateTime.Parse(data), limite);
            return nome + " " + Sufixo;
        }

        /// <summary>
        /// Returns the digits of the first data-sessao attribute in a rendered page, the id that
        /// later endpoints take as sid or idSession.
        /// </summary>
        static string Sessao(string html) => Regex.Match(html, "data-sessao=\"([0-9]+)\"").Groups[1].Value;

        /// <summary>
        /// Takes the PastaImpressaoCliente value out of Web.config's text with a regex and combines
        /// it with the site folder. Path.Combine keeps a relative value under Site.Pasta and
        /// returns an absolute one unchanged.
        /// </summary>
        static string PastaImpressao() => Path.Combine(Site.Pasta, Regex.Match(File.ReadAllText(Path.Combine(Site.Pasta, "Web.config")),
            "key=\"PastaImpressaoCliente\" value=\"([^\"]*)\"").Groups[1].Value);

        [Fact]
        public void RelatorioMostraAsLinhasDosParametrosEExporta()
        {
            // Alfa gets the default date and Beta a later one, so a start date between the two
            // tells them apart.
            string alfa = NovoCliente("Alfa"), beta = NovoCliente("Beta", "2031-07-01");
            using (var b = Navegador.Entra())
            {
                Assert.Contains("ClientesCadastro|Padrao", Texto(b.Get("Relatorio/GetRelatorios?dinamico=false", true)));
                Assert.Contains("DataInicial_1", Texto(b.Post("Relatorio/GetParametrosRelatorio", "idRelatorio=ClientesCadastro", "idLayout=Padrao", "dinamico=false")));
                // The date parameter alone keeps Beta and drops Alfa, along with the seed's
                // clients, which are dated earlier.
                var html = Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("01/06/2031", null)));
                Assert.Contains(beta, html);
                Assert.DoesNotContain(alfa, html);
                Assert.DoesNotContain("Ana Souza", html);
                // With the name given as Igual, only Alfa is shown, although both clients are past
                // the date.
                Assert.Contains(alfa, Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("01/01/2031", alfa))));
                Assert.DoesNotContain(beta, Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("01/01/2031", alfa))));
                html = Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("01/01/2031", beta)));
                // The text export reuses the session of the page just rendered. It shows the limit
                // 1234.5 formatted as 1.234,50, and a count of one row.
                var texto = Texto(b.Get("Relatorio/ExportReportViewer/" + Sessao(html) + "?format=txt"));
                Assert.Matches(beta + @"\s+01/07/2031\s+1\.234,50", texto);
                Assert.Contains("Total: 1", texto);
                var xls = b.Get("Relatorio/ExportReportViewer/" + Sessao(html) + "?format=xls").Content.ReadAsByteArrayAsync().Result;
                // The xls export must start with a fixed four-byte signature.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Take(4).ToArray());
                // The preview shows the dd/MM/yyyy parameter turned into a yyyy-MM-dd literal cast
                // to DATETIME.
                Assert.Contains("DataCadastro >= CAST('2031-06-01' AS DATETIME)", (string)Navegador.Json(b.PostJson("Relatorio/VisualizaSql", Dados("01/06/2031", null))));
                // The PDF route needs the parameters prepared first; the PDF is then fetched by
                // report and layout, and its bytes read as text must contain Beta's name.
                b.Post("Relatorio/PreparaRelatorioExport", "idRelatorio=ClientesCadastro", "idLayout=Padrao", "parametros=DataInicial=01/06/2031");
                var pdf = b.Get("Relatorio/GeraPdfRelatorioParametros?idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false").Content.ReadAsByteArrayAsync().Result;
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
                Assert.Contains(beta, Encoding.GetEncoding(1252).GetString(pdf));
            }
            using (var b = Navegador.Entra("usuario", "usuario123"))
                Assert.DoesNotContain("L|", Texto(b.Get("Relatorio/GetRelatorios?dinamico=false", true)));
            // a layout granted to two of the user's groups is listed once
            Site.Executa("INSERT INTO fwPerfilGrupoRelatorio (IdPerfilGrupo, IdRelatorio, IdLayout) VALUES (2, 'ClientesCadastro', 'Padrao')");
            // User 1 is added to group 2 while group 2 holds a grant for ClientesCadastro/Padrao;
            // with both grants in place, the layout list must still have exactly 2 entries.
            Site.Executa("INSERT INTO fwUsuarioPerfilGrupo (IdUsuario, IdPerfilGrupo) VALUES (1, 2)");
            try
            {
                using (var b = Navegador.Entra())
                    Assert.Equal(2, ((JArray)Navegador.Json(b.Get("Relatorio/GetLayoutRelatorioBase?idRelatorio=ClientesCadastro&dinamico=false", true))).Count);
            }
            finally
            {
                // Both rows are removed in finally, so other tests see user 1 and group 2 as
                // before.
                Site.Executa("DELETE FROM fwUsuarioPerfilGrupo WHERE IdUsuario = 1 AND IdPerfilGrupo = 2");
                Site.Executa("DELETE FROM fwPerfilGrupoRelatorio WHERE IdPerfilGrupo = 2 AND IdRelatorio = 'ClientesCadastro'");
            }
        }

        [Fact]
        public void RelatorioVaiPorEmailComOPdf()
        {
            string nome = NovoCliente("Email");
            using (var b = Navegador.Entra())
            {
                var html = Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("01/01/2031", nome)));
                // Sends the session's report as a Pdf attachment. The subject carries Sufixo so
                // the message can be found again.
                var envio = Navegador.Json(b.Post("Relatorio/EnviarRelatorioEmail", "tipoExportacao=Pdf", "assunto=Relatorio " + Sufixo, "corpoEmail=Segue o relatório.",
                    "emailPara=cliente@cliente.example", "idSessao=" + Sessao(html)));
                // Mensagem is passed as the assertion's text, so a failed send shows the server's
                // reason.
                Assert.True((bool)envio["Sucesso"], (string)envio["Mensagem"]);
                // Takes the base64 body of the part whose filename is ClientesCadastro_Padrao.pdf,
                // with its line breaks, which Convert.FromBase64String ignores.
                var anexo = Regex.Match(SearchTests.Mensagem("Relatorio " + Sufixo), @"filename=ClientesCadastro_Padrao\.pdf\s+([A-Za-z0-9+/=\s]+)").Groups[1].Value;
                var pdf = Encoding.GetEncoding(1252).GetString(Convert.FromBase64String(anexo));
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains(nome, pdf);
            }
        }

        [Fact]
        public void ParametrosVaziosDeixamAsCondicoesDeFora()
        {
            string alfa = NovoCliente("Vazio");
            using (var b = Navegador.Entra())
            {
                // the date left empty makes the rule false, and the name left empty drops its # line: every client
                var sql = (string)Navegador.Json(b.PostJson("Relatorio/VisualizaSql", Dados("", null)));
                // With both parameters empty, neither condition appears in the SQL, and the page
                // lists the test's client as well as the seed's.
                Assert.DoesNotContain("DataCadastro >=", sql);
                Assert.DoesNotContain("Nome =", sql);
                var html = Texto(b.PostJson("Relatorio/GeraRelatorio", Dados("", null)));
                Assert.Contains(alfa, html);
                Assert.Contains("Ana Souza", html);
                // the name as a range whose end is left empty: from the start on
                Assert.Contains("Nome >= 'Beta'", (string)Navegador.Json(b.PostJson("Relatorio/VisualizaSql", Dados("", "Beta", comparacao: "Between"))));
            }
        }

        [Fact]
        public void DefinicaoCriaCopiaExportaImportaEExclui()
        {
            // The id is "Def" plus the suffix, 11 characters in all.
            string id = "Def" + Sufixo;
            using (var b = Navegador.Entra())
            {
                // Creates the report first from form fields with the relatorioDto. prefix; its
                // parameter and command, and then its layout, are saved in separate calls.
                Assert.True((bool)Navegador.Json(b.Post("Relatorio/SaveRelatorio", "relatorioDto.Id=" + id, "relatorioDto.Titulo=Definição " + Sufixo, "dinamico=false"))["Sucesso"]);
                // Defines one decimal parameter, Minimo, with a single value, which the command's
                // SQL uses as [Minimo]; gravarXsd is also set.
                var definicao = new
                {
                    relatorioDto = new
                    {
                        Id = id,
                        ListaParametrosRelatorio = new[] { new { IdParametro = "Minimo", TipoCampo = "Decimal", FlagValorUnico = true, CampoReferente = "Limite", Label = "Mínimo" } },
                        ListaComandosRelatorio = new[] { new { Id = "Limites", Comando = "SELECT Nome, Limite FROM tbCliente WHERE Limite >= [Minimo]", Ordem = 1, FlagExecucao = true } },
                        ListaRegrasRelatorio = new object[0], ListaLigacoesRelatorio = new object[0]
                    },
                    gravarXsd = true, dinamico = false
                };
                Assert.Contains("Definição de relatório", Texto(b.PostJson("Relatorio/SaveDefinicaoRelatorio", definicao)));
                Assert.True((bool)Navegador.Json(b.Post("Relatorio/SaveLayoutRelatorio", "layoutRelatorioDto.Id=Lista", "layoutRelatorioDto.IdRelatorio=" + id,
                    "layoutRelatorioDto.Titulo=Lista", "layoutRelatorioDto.TipoRelatorio=Grafico", "dinamico=false"))["Sucesso"]);
                // The definition page shows the command text and the layout just saved.
                var pagina = Texto(b.Get("Definicao/" + id));
                Assert.Contains("WHERE Limite >= [Minimo]", pagina);
                Assert.Contains("\"Id\":\"Lista\"", pagina);
                Assert.Contains("mnt_IdParametro", Texto(b.Post("Relatorio/GetManutencaoParametro", "dinamico=false")));
                b.Post("Relatorio/SaveRelatorioCopia", "idRelatorio=" + id, "tituloNovoRelatorio=Copia" + Sufixo, "dinamico=false");
                Assert.Contains("Copia" + Sufixo, Texto(b.Get("Relatorio/GetRelatoriosBase?dinamico=false", true)));
                // a title past the id's 45 characters, copied twice: the second id ends in 1 within the 45
                var longo = ("Longo" + Sufixo).Replace("0", "") + new string('x', 45);
                // Worked example: with suffix 3f2a9c1b, "Longo3f2a9c1b" has 13 characters, and
                // adding 45 x gives 58. The first copy takes the first 45 characters as its id;
                // the second copy clashes with it and gets the first 44 followed by 1.
                b.Post("Relatorio/SaveRelatorioCopia", "idRelatorio=" + id, "tituloNovoRelatorio=" + longo, "dinamico=false");
                b.Post("Relatorio/SaveRelatorioCopia", "idRelatorio=" + id, "tituloNovoRelatorio=" + longo, "dinamico=false");
                var copias = Texto(b.Get("Relatorio/GetRelatoriosBase?dinamico=false", true));
                Assert.Contains("\"" + longo.Substring(0, 45) + "\"", copias);
                Assert.Contains("\"" + longo.Substring(0, 44) + "1\"", copias);
                // The export covers the report with layout Lista, selected as id;Lista. The bytes
                // are kept for the import after the delete.
                var exportado = b.Get("Relatorio/ExportarRelatorios?dados=" + id + ";Lista&dinamico=false").Content.ReadAsByteArrayAsync().Result;
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=" + id, "dinamico=false");
                Assert.DoesNotContain("\"" + id + "\"", Texto(b.Get("Relatorio/GetRelatoriosBase?dinamico=false", true)));
                // The import posts the action, the same selection and the file; the reply lists
                // the imported layout.
                var arquivo = new MultipartFormDataContent { { new StringContent("Importar"), "acao" }, { new StringContent(id + ";Lista"), "selecao" },
                    { new ByteArrayContent(exportado), "arquivo", "exportacao_relatorios.xml" } };
                Assert.Equal("Lista", (string)Navegador.Json(b.Http.PostAsync("Relatorio/ImportarRelatorios?dinamico=false", arquivo).Result)[0]["IdLayout"]);
                var importado = Texto(b.Get("Definicao/" + id));
                Assert.Contains("Definição " + Sufixo, importado);
                Assert.Contains("\"Id\":\"Lista\"", importado);
                // Every report made here, the copies included, is deleted at the end.
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=" + id, "dinamico=false");
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=Copia" + Sufixo, "dinamico=false");
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=" + longo.Substring(0, 45), "dinamico=false");
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=" + longo.Substring(0, 44) + "1", "dinamico=false");
                // a new report saved with the dynamic flag is a dynamic one
                b.Post("Relatorio/SaveRelatorio", "relatorioDto.Id=" + id, "relatorioDto.Titulo=Dinâmico " + Sufixo, "dinamico=true");
                // The same id, saved again with the dynamic flag, must show in the dynamic list.
                Assert.Contains("\"" + id + "\"", Texto(b.Get("Relatorio/GetRelatoriosBase?dinamico=true", true)));
                b.Post("Relatorio/ExcluirRelatorio", "idRelatorio=" + id, "dinamico=true");
            }
        }

        [Fact]
        public void CuboPorTabelaTotaisSalvaExportaEExclui()
        {
            string nome = NovoCliente("Cubo");
            using (var b = Navegador.Entra())
            {
                // Builds the pivot grid from the same parameters as the report and keeps it under
                // its own session.
                var html = Texto(b.PostJson("PivotGrid/GeraPivotGrid", Dados("01/01/2031", nome)));
                var s = Sessao(html);
                Assert.Contains("Limite por cliente", html);
                // The client's name cell is followed by its limit, 1.234,50.
                Assert.Matches("<td[^>]*>" + nome + "</td><td[^>]*>1.234,50</td>", html);
                // Starts with & because it is appended to query strings that already carry
                // parameters.
                string consulta = "&idSessionPivotGrid=" + s + "&idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false";
                // Visualization 0 puts the grand total before the client's row.
                var totais = Texto(b.Get("PivotGrid/AlteraVisualizacaoTotal?idCubo=1&tipoVisualizacao=0" + consulta, true));
                Assert.True(totais.IndexOf("Total Geral") < totais.IndexOf(nome));
                // tabela=1 switches the cube to the orders table, whose fields include IdPedido.
                var pedidos = Texto(b.Get("PivotGrid/AlterarTabela?tabela=1" + consulta, true));
                Assert.Contains("IdPedido", pedidos);
                // "Salvar como novo" sends the table the combo shows
                var salvo = Navegador.Json(b.Post("PivotGrid/SaveCuboLayout", "idSessionPivotGrid=" + s, "idRelatorio=ClientesCadastro", "idLayout=Padrao",
                    "idSequencia=0", "titulo=Cubo " + Sufixo, "tabela=" + Regex.Match(pedidos, "fwPivotTabela[\\s\\S]*?selected>([^<]*)<").Groups[1].Value, "dinamico=false"));
                // The cube saved as new is listed under Pedidos, the table taken from the page's
                // combo. The lazy [\s\S]*? in the regex stops at the first option marked selected
                // after fwPivotTabela.
                Assert.Contains("Cubo " + Sufixo, Texto(b.Get("PivotGrid/GetCubosTabela?tabela=Pedidos&idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false", true)));
                // Deletes the cube by the Id the save returned; afterwards the list no longer has
                // it.
                b.Post("PivotGrid/ExcluirCuboLayout", "idSequencia=" + (string)salvo["Id"]);
                Assert.DoesNotContain("Cubo " + Sufixo, Texto(b.Get("PivotGrid/GetCubosTabela?tabela=Pedidos&idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false", true)));
                Assert.Contains(nome, Texto(b.Get("PivotGrid/AlterarCubo?idCubo=1" + consulta, true)));
                // The session was built for one client, so the grand total in the text export
                // equals that client's limit, 1.234,50.
                Assert.Matches(@"Total Geral\s+1\.234,50", Texto(b.Get("PivotGrid/ExportTo?ExportType=Text&PrintRowHeaders=true&PrintColumnHeaders=true&PrintDataHeaders=true&idSessionPivotGrid=" + s)));
            }
        }

        [Fact]
        public void CamposDoCuboMudamAGradeESaoSalvos()
        {
            using (var b = Navegador.Entra())
            {
                // An early start date admits every client, so the cube has rows to show.
                var s = Sessao(Texto(b.PostJson("PivotGrid/GeraPivotGrid", Dados("01/01/2020", null))));
                string consulta = "idSessionPivotGrid=" + s + "&idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false";
                var campos = (JArray)Navegador.Json(b.Get("PivotGrid/GetCamposCubo?idSessionPivotGrid=" + s, true));
                // Only the caption of field Limite changes, and the whole field list is posted
                // back as compact JSON in camposRelatorio.
                campos.First(c => (string)c["Name"] == "Limite")["Caption"] = "Limite " + Sufixo;
                // consulta is split back into name=value pairs so the same query values go as form
                // fields; the reply already shows the new caption.
                Assert.Contains("Limite " + Sufixo, Texto(b.Post("PivotGrid/SaveCamposRelatorio", consulta.Split('&').Concat(new[] { "idCubo=1", "camposRelatorio=" + campos.ToString(Formatting.None) }).ToArray())));
                var salvo = Navegador.Json(b.Post("PivotGrid/SaveCuboLayout", consulta.Split('&').Concat(new[] { "idSequencia=0", "titulo=Campos " + Sufixo, "tabela=Clientes" }).ToArray()));
                // Reopening the saved cube by its Id must keep the changed caption.
                Assert.Contains("Limite " + Sufixo, Texto(b.Get("PivotGrid/AlterarCubo?idCubo=" + (string)salvo["Id"] + "&" + consulta, true)));
                b.Post("PivotGrid/ExcluirCuboLayout", "idSequencia=" + (string)salvo["Id"]);
            }
        }

        [Fact]
        public void GradeTrocaTabelaESalvaLayout()
        {
            string nome = NovoCliente("Grade");
            using (var b = Navegador.Entra())
            {
                var html = Texto(b.PostJson("Grid/GeraGrid", Dados("01/01/2031", nome)));
                var s = Sessao(html);
                Assert.Contains(nome, html);
                // The report grid opens on the table whose option value is 2, shown as selected.
                Assert.Contains("<option value=\"2\" selected>Por limite</option>", html);
                var pedidos = Navegador.Json(b.Get("Grid/AlterarTabela?tabela=1&idSessionGrid=" + s + "&idRelatorio=ClientesCadastro&idLayout=Padrao&dinamico=false", true));
                // tabela=1 switches to the orders table, whose first column is IdPedido.
                Assert.Equal("IdPedido", (string)pedidos["listaGrid"][0]["Name"]);
                // The saved layout carries the grid state as a JSON string, which AlterarCubo
                // reads back unchanged.
                var salvo = Navegador.Json(b.Post("Grid/SaveGridLayout", "idSessionGrid=" + s, "idRelatorio=ClientesCadastro", "idLayout=Padrao", "idSequencia=0",
                    "titulo=Grade " + Sufixo, "tabela=Clientes", "dinamico=false", "estado={\"sortcolumn\":\"Nome\"}"));
                var id = (string)salvo["IdCuboSalvo"];
                Assert.Contains(salvo["Cubos"], c => (string)c["Value"] == "Grade " + Sufixo);
                Assert.Equal("{\"sortcolumn\":\"Nome\"}", (string)Navegador.Json(b.Get("Grid/AlterarCubo?idCubo=" + id + "&idSessionGrid=" + s + "&dinamico=false", true))["estado"]);
                // Deleting answers with the cubes that remain, which no longer include this one.
                var restantes = Navegador.Json(b.Post("Grid/ExcluirGridLayout", "idSessionGrid=" + s, "idRelatorio=ClientesCadastro", "idLayout=Padrao", "idSequencia=" + id, "tabela=Clientes", "dinamico=false"));
                Assert.DoesNotContain(restantes["Cubos"], c => (string)c["Value"] == "Grade " + Sufixo);
            }
        }

        [Fact]
        public void TrabalhosDeImpressaoVaoParaAPasta()
        {
            string nome = NovoCliente("Matricial");
            using (var b = Navegador.Entra())
            {
                // Parameters are prepared first; layout Matricial then returns a sid for the print
                // endpoint.
                b.Post("Relatorio/PreparaRelatorioExport", "idRelatorio=ClientesCadastro", "idLayout=Matricial", "parametros=DataInicial=01/01/2031");
                var sid = (string)Navegador.Json(b.Get("Relatorio/GeraRelatorioMatricialParametros?idRelatorio=ClientesCadastro&idLayout=Matricial&dinamico=false", true));
                var impressora = "Matricial " + Sufixo;
                var job = Texto(b.Get("ComandoServer/ImpressaoRelatorioMatricial?printerName=" + Uri.EscapeDataString(impressora) + "&sid=" + sid));
                // The job begins with a line naming the printer, then a blank line, then fixed
                // control bytes before the report text.
                Assert.StartsWith("printer: " + impressora + "\n\n\u0012\u001bM", job);
                Assert.Contains(nome, job);
                Assert.DoesNotContain("Ana Souza", job);
                // Sufixo in the printer name makes the file pattern match only this test's job,
                // and Single fails unless exactly one file was written.
                var arquivo = Directory.GetFiles(PastaImpressao(), impressora + "_*.wcpj").Single();
                // The file's bytes, read with code page 28591, must equal the reply's text.
                Assert.Equal(job, File.ReadAllText(arquivo, Encoding.GetEncoding(28591)));

                // Sends two parametros fields, ImprimirPedidoDireto together with the date.
                var pdf = Texto(b.Post("Relatorio/GeraRelatorioParametros", "idRelatorio=ClientesCadastro", "idLayout=Padrao", "dinamico=false",
                    "parametros=DataInicial=01/01/2031", "parametros=ImprimirPedidoDireto=true"));
                var jobPdf = Texto(b.Get("ComandoServer/ImpressaoRelatorioPDF?printerName=PDF" + Sufixo + "&sid=" + Sessao(pdf)));
                // A PDF job holds the printer line, a file line with 32 hex digits and .pdf, a
                // blank line, and then the PDF itself.
                Assert.Matches("^printer: PDF" + Sufixo + "\nfile: [0-9a-f]{32}\\.pdf\n\n%PDF", jobPdf);
                Assert.Single(Directory.GetFiles(PastaImpressao(), "PDF" + Sufixo + "_*.wcpj"));

                // labels: the lines of the server command Etiquetas/Clientes kept under the session, printed through the script's address
                var sidEtiqueta = (string)Navegador.Json(b.Get("ComandoServer/SetComandosImpressao?grupoComando=Etiquetas&nomeComando=Clientes&parametros=" + Uri.EscapeDataString("Nome=" + nome), true));
                Assert.Contains("/ComandoServer/ImpressaoEtiqueta'", Texto(b.Get("Relatorio/GetSriptImpressao")));
                var etiqueta = Texto(b.Get("ComandoServer/ImpressaoEtiqueta?printerName=Etiqueta" + Sufixo + "&sid=" + sidEtiqueta));
                // The whole label job is fixed text around the client's name, and the file
                // matching the printer name holds the same text.
                Assert.Equal("printer: Etiqueta" + Sufixo + "\n\n^XA^FO50,50^A0N,40,40^FD" + nome + "^FS^XZ\n", etiqueta);
                Assert.Equal(etiqueta, File.ReadAllText(Directory.GetFiles(PastaImpressao(), "Etiqueta" + Sufixo + "_*.wcpj").Single(), Encoding.GetEncoding(28591)));

                Assert.Contains("EXAMPLE 1", Texto(b.Get("Relatorio/ZebraTest")));
                // Called after the sample page with the session key ImpressaoZebraSessao; its job
                // carries the sample's first text line.
                Assert.Contains("A50,0,0,1,1,1,N,\"EXAMPLE 1\"", Texto(b.Get("Relatorio/ImpressaoRawPrinter?printerName=Zebra" + Sufixo + "&sessionKey=ImpressaoZebraSessao")));
                Assert.Single(Directory.GetFiles(PastaImpressao(), "Zebra" + Sufixo + "_*.wcpj"));
            }
        }

        [Fact]
        public void WebApiDaOLayoutDaSessaoDoDesigner()
        {
            using (var b = Navegador.Entra())
            {
                // EditarLayout answers with a session id. The Web API, called from the same
                // session, then returns that layout, and its /1 route returns the same id.
                var sessao = (string)Navegador.Json(b.PostJson("Relatorio/EditarLayout", new { relatorioDto = new { Id = "ClientesCadastro" }, idLayout = "Padrao", dinamico = false }));
                var layout = Navegador.Json(b.Get("api/WebApiRelatorio"));
                Assert.Equal("Padrao", (string)layout["IdLayout"]);
                // The layout describes the dataset Clientes with its SQL and a link to the child
                // command Pedidos.
                Assert.Equal("Clientes", (string)layout["DataSet"][0]["Nome"]);
                Assert.StartsWith("SELECT IdCliente, Nome", (string)layout["DataSet"][0]["Sql"]);
                Assert.Equal("Pedidos", (string)layout["Ligacoes"][0]["ComandoFilho"]);
                Assert.Equal(sessao, (string)Navegador.Json(b.Get("api/WebApiRelatorio/1")));
            }
            // [AllowAnonymous]: a caller without login gets an answer for its own new session, and no layout
            using (var anonimo = new Navegador())
            {
                var resposta = anonimo.Get("api/WebApiRelatorio/1");
                Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
                // Only the length of the id is checked, since the id is new for this caller.
                Assert.Equal(24, ((string)Navegador.Json(resposta)).Length);
                Assert.Equal(JTokenType.Null, JToken.Parse(Texto(anonimo.Get("api/WebApiRelatorio"))).Type);
            }
        }
    }
}
