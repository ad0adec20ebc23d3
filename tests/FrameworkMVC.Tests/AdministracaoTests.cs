/*
 * Drives the running site over HTTP as the admin, as the plain user and as a client with no login,
 * and checks the effects in pages, JSON replies and database rows. Each test that changes shared
 * state (group 2's rights, the Categoria layout, a fwConexaoBanco row, the version rows) puts it
 * back in a finally block, because the "Site" collection makes xUnit run these classes one at a
 * time against one site and one database. Export and import run against a scratch database that
 * BancoNovo builds from the site's own script and that Master drops afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkMVC.Tests
{
    // access rights, form designer, metadata export/import, system update
    [Collection("Site")]
    public class AdministracaoTests
    {
        /// <summary>
        /// Posts a JSON body and parses the reply, so the caller can index it at once, as with
        /// ["Sucesso"].
        /// </summary>
        static JToken PostJson(Navegador b, string caminho, object dados) => Navegador.Json(b.PostJson(caminho, dados));

        /// <summary>
        /// Builds the Key/Value list the group-rights endpoint takes, with one pair per key and the
        /// same value in each: Itens(1, "ADM", "AdmCache") gives
        /// [{Key:"ADM",Value:1},{Key:"AdmCache",Value:1}], and the cleanup sends the same keys with
        /// 0.
        /// </summary>
        static object Itens(int valor, params string[] chaves) => chaves.Select(c => new { Key = c, Value = valor }).ToArray();

        [Fact]
        public void DireitosDoGrupoEscondemAcoesMenusERelatorios()
        {
            using (var admin = Navegador.Entra("admin", "admin123"))
            {
                var pagina = admin.Texto("Formulario/Permissoes?grupo=2");
                // form rights are offered only for the forms whose page reads them (Formulario/{id}), not the DB forms
                Assert.Equal(new[] { "Contato", "Permissoes" }, Regex.Matches(pagina, "data-programa=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
                // Takes the value of the first checkbox in group 2's report list from the page, so
                // the test needs no fixed report id; that value is then granted, checked and
                // revoked.
                var relatorio = Regex.Match(pagina, "permissoes_Relatorios\">\\s*<li><label><input type=\"checkbox\" value=\"([^\"]+)\"").Groups[1].Value;
                try
                {
                    // The CRUD rights of form Contato for group 2 go as one string of flags; the
                    // plain user's page below shows "010" read as Insert false, Update true,
                    // Delete false.
                    Assert.True((bool)PostJson(admin, "Acesso/GravarPermissaoValorBanco", new { programa = "Contato", idPerfilGrupo = 2, permissoes = new object[0],
                        permissoesCrud = new[] { new { IdFormulario = "Contato", ValorBanco = "010" } } })["Sucesso"]);
                    Assert.True((bool)PostJson(admin, "Acesso/GravarPermissaoGrupo", new { idPerfilGrupo = 2, menus = Itens(1, "ADM", "AdmCache"), relatorios = Itens(1, relatorio) })["Sucesso"]);
                    using (var usuario = Navegador.Entra("usuario", "usuario123"))
                    {
                        var contato = usuario.Texto("Formulario/Contato");
                        // Only the markup before the form's script object is searched, so the
                        // check is about the rendered new-record button, which Insert false must
                        // remove.
                        Assert.DoesNotContain("id='Contato_BtnNovo'", contato.Substring(0, contato.IndexOf("Contato.formulario =")));
                        Assert.Contains("Contato.permissoes = { Insert: false, Update: true, Delete: false }", contato);
                        Assert.Contains("menu_AdmCache", contato);
                    }
                    // Back on the admin's page, the report granted to group 2 now shows as
                    // checked.
                    Assert.Contains("value=\"" + relatorio + "\" checked", admin.Texto("Formulario/Permissoes?grupo=2"));
                }
                finally
                {
                    // Group 2's rows in fwPerfilGrupoPropriedadeFormulario are deleted with SQL,
                    // and the menus and report are revoked through the endpoint with value 0.
                    // Being in finally, this runs even when an assertion above fails.
                    Site.Executa("DELETE FROM fwPerfilGrupoPropriedadeFormulario WHERE IdPerfilGrupo = 2");
                    PostJson(admin, "Acesso/GravarPermissaoGrupo", new { idPerfilGrupo = 2, menus = Itens(0, "ADM", "AdmCache"), relatorios = Itens(0, relatorio) });
                }
                // A new plain-user session after the cleanup shows the new-record button again and
                // no ADM menu, which proves the rights were restored.
                using (var usuario = Navegador.Entra("usuario", "usuario123"))
                {
                    var contato = usuario.Texto("Formulario/Contato");
                    Assert.Contains("id='Contato_BtnNovo'", contato.Substring(0, contato.IndexOf("Contato.formulario =")));
                    Assert.DoesNotContain("menu_ADM", contato);
                }
            }
        }

        // the fields of Categoria as the designer sends them, with the label of Descricao
        static object CamposCategoria(string rotulo) => new object[]
        {
            new { Id = "IdCategoria", Tipo = "campo", Label = "Código", LocalRender = "CadastroConteudo", Linha = 1, Coluna = 1, Pct = 20, ApenasLeitura = true, ExibeGrid = true },
            new { Id = "Descricao", Tipo = "campo", Label = rotulo, LocalRender = "CadastroConteudo", Linha = 1, Coluna = 2, Pct = 80, Requerido = true, ExibeGrid = true }
        };

        [Fact]
        public void EditorGravaOLayoutEOFormularioMostra()
        {
            using (var admin = Navegador.Entra("admin", "admin123"))
            {
                Assert.Contains("href=\"/Rib/Categoria\"", admin.Texto("RibManutencao/SelecaoFormulario"));
                Assert.Contains("rib.Iniciar({\"Id\":\"Cliente\"", admin.Texto("Rib/Cliente"));
                Assert.Contains("change", Navegador.Json(admin.Get("RibManutencao/GetEventos?tagHtml=input", true)).Select(x => (string)x));
                Assert.Equal("utils.ShowMessage(mensagem, titulo);", (string)Navegador.Json(admin.Get("RibManutencao/GetFuncao?funcaoId=MostrarMensagem", true))["ChamadaSistema"]);
                // Single fails unless exactly one event is bound to that button; its IdEvento is
                // then used to read the event back, and its name must be click.
                var evento = Navegador.Json(admin.Get("RibManutencao/GetFuncoes?idFormulario=Cliente&objetoId=BtnAcimaLimite&tipoObjeto=ObjetoHtml", true)).Single();
                Assert.Equal("click", (string)Navegador.Json(admin.Get("RibManutencao/GetEvento?eventoId=" + evento["IdEvento"], true))["NomeEvento"]);
                try
                {
                    // Saves the Categoria layout with a changed label for Descricao, and the form
                    // page must carry the new label in its serialized fields.
                    Assert.True((bool)PostJson(admin, "RibManutencao/SaveLayoutFormulario", new { formularioId = "Categoria", campos = CamposCategoria("Descrição da categoria"), validacoes = new object[0] })["Sucesso"]);
                    Assert.Contains("\"Label\":\"Descrição da categoria\"", admin.Texto("FormularioBD/Categoria"));
                }
                finally
                {
                    // Saves the layout again with the label "Descrição", so later tests see the
                    // form as it was.
                    PostJson(admin, "RibManutencao/SaveLayoutFormulario", new { formularioId = "Categoria", campos = CamposCategoria("Descrição"), validacoes = new object[0] });
                }
            }
        }
        /// <summary>
        /// Runs one statement on the master catalog of the site's server. CREATE DATABASE and DROP
        /// DATABASE go through it, because a database can't be dropped from a connection that is
        /// using it.
        /// </summary>
        static void Master(string sql)
        {
            var cs = new SqlConnectionStringBuilder(Site.ConnectionString) { InitialCatalog = "master" };
            using (var master = new SqlConnection(cs.ConnectionString))
            {
                master.Open();
                new SqlCommand(sql, master).ExecuteNonQuery();
            }
        }

        // a fresh framework database beside the site's (a new name each run: the site keeps connections to the last one):
        // the schema and seed of Banco/FrameworkMVC.sql without the objects the export carries (form Cliente, the searches,
        // menu Cadastros, the server commands)
        static string BancoNovo()
        {
            var cs = new SqlConnectionStringBuilder(Site.ConnectionString);
            // The name is the site's catalog, then "_Importacao_", then the first 8 hex digits of
            // a GUID, for example <catalog>_Importacao_3f2a9c1b.
            var banco = cs.InitialCatalog + "_Importacao_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Master("CREATE DATABASE [" + banco + "]");
            cs.InitialCatalog = banco;
            // GO only separates batches in SQL client tools, and SqlCommand can't run it. The
            // script is therefore split on lines that hold nothing but GO, in any letter case;
            // Multiline lets ^ and $ match at each line.
            var lotes = Regex.Split(File.ReadAllText(Path.Combine(Site.Pasta, "Banco", "FrameworkMVC.sql")), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).ToList();
            // This extra last batch deletes what the import must bring back. Rows that refer to
            // the Cliente form or to its commands are deleted before the form and command rows
            // themselves.
            lotes.Add(@"DELETE FROM fwTriggerFormulario WHERE IdFormulario = 'Cliente'
                DELETE FROM fwEventoObjeto WHERE IdFormulario = 'Cliente'
                DELETE FROM fwObjetoHtml WHERE IdFormulario = 'Cliente'
                DELETE FROM fwCampoChave WHERE IdFormulario = 'Cliente'
                DELETE FROM fwComandoParametro WHERE IdComandoFormulario IN (SELECT IdComandoFormulario FROM fwComandoFormulario WHERE IdFormulario = 'Cliente') OR IdComandoServer IS NOT NULL
                DELETE FROM fwComandoFormulario WHERE IdFormulario = 'Cliente'
                DELETE FROM fwCampoFormulario WHERE IdFormulario = 'Cliente'
                DELETE FROM fwFormulario WHERE IdFormulario = 'Cliente'
                DELETE FROM fwParametroConsulta DELETE FROM fwCampoConsultaChave DELETE FROM fwCampoConsulta DELETE FROM fwConsultaSimples DELETE FROM fwComandoServer
                DELETE FROM fwMenu WHERE IdMenuPai = 'CAD' DELETE FROM fwMenu WHERE IdMenu = 'CAD'");
            using (var cn = new SqlConnection(cs.ConnectionString))
            {
                cn.Open();
                // Blank pieces, such as the text after the last GO, are skipped, because
                // ExecuteNonQuery throws on an empty command.
                foreach (var lote in lotes.Where(x => x.Trim() != ""))
                    new SqlCommand(lote, cn).ExecuteNonQuery();
            }
            return cs.ConnectionString;
        }

        /// <summary>
        /// Opens its own connection for each call and returns the first column of the first row.
        /// For a statement that returns no rows, such as the UPDATE below, the result is not used.
        /// </summary>
        static object Escalar(string connectionString, string sql)
        {
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }

        [Fact]
        public void ExportaEImportaNumBancoNovo()
        {
            string xml;
            using (var admin = Navegador.Entra("admin", "admin123"))
            {
                // Four objects of four different types are exported. The reply is an id, and the
                // XML is then downloaded under that id.
                var id = (string)PostJson(admin, "Export/Exportar", new { listaObjetosSelecionados = new[] { new { Id = "Cliente", Tipo = "Formulario" },
                    new { Id = "ConsultaClientes", Tipo = "Consulta" }, new { Id = "CAD", Tipo = "Menu" }, new { Id = "Cliente-LimiteCliente", Tipo = "ComandoServer" } } });
                xml = admin.Texto("Export/Download/" + id);
            }
            Assert.Contains("<ObjetoBase d2p1:type=\"Formulario\"", xml);
            var banco = new SqlConnectionStringBuilder(BancoNovo());
            // Registers the scratch database as connection 1 of the site, with its server, catalog
            // and login passed as parameters, so a session can log into it.
            Site.Executa("INSERT INTO fwConexaoBanco (IdConexao, Nome, Servidor, BancoDados, Usuario, Senha) VALUES (1, 'Importacao', @p0, @p1, @p2, @p3)",
                banco.DataSource, banco.InitialCatalog, banco.UserID, banco.Password);
            try
            {
                using (var b = new Navegador())
                {
                    b.Texto("");
                    // The session logs in on connection 1, so the imports below write into the
                    // scratch database and not into the site's.
                    b.Texto("Configuracao/RealizarLogin?idUsuario=1&idEmpresa=1&idConexao=1");
                    List<string> Importa()
                    {
                        var arquivo = new MultipartFormDataContent();
                        arquivo.Add(new StringContent(xml, Encoding.UTF8, "text/xml"), "arquivo", "exportacao.xml");
                        return Navegador.Json(b.Http.PostAsync("Export/Importar", arquivo).Result).Select(x => (string)x).ToList();
                    }
                    var mensagens = Importa();
                    Assert.All(mensagens, x => Assert.Contains("com sucesso", x));
                    Assert.Equal(4, mensagens.Count);
                    Assert.Contains("Cliente", Navegador.Json(b.Get("Export/GetFormularios", true)).Select(x => (string)x["Id"]));
                    // imported again over a menu changed since
                    Escalar(banco.ConnectionString, "UPDATE fwMenu SET Nome = 'Outro' WHERE IdMenu = 'CAD'");
                    // The menu's name was changed in the scratch database before this import. The
                    // import must still succeed and, as checked after it, put the site's name
                    // back.
                    Assert.Contains("Menu: CAD importado com sucesso", Importa());
                }
                Assert.Equal(Escalar(Site.ConnectionString, "SELECT Nome FROM fwMenu WHERE IdMenu = 'CAD'"), Escalar(banco.ConnectionString, "SELECT Nome FROM fwMenu WHERE IdMenu = 'CAD'"));
                Assert.Equal("IdCliente", Escalar(banco.ConnectionString, "SELECT c.IdCampo FROM fwCampoChave k JOIN fwCampoFormulario c ON c.IdCampoFormulario = k.IdCampoFormulario WHERE k.IdFormulario = 'Cliente'"));
                Assert.Equal(2, Convert.ToInt32(Escalar(banco.ConnectionString, "SELECT COUNT(*) FROM fwTriggerFormulario WHERE IdFormulario = 'Cliente'")));
                Assert.Equal(Escalar(Site.ConnectionString, "SELECT COUNT(*) FROM fwMenu WHERE IdMenuPai = 'CAD'"), Escalar(banco.ConnectionString, "SELECT COUNT(*) FROM fwMenu WHERE IdMenuPai = 'CAD'"));
                Assert.Equal("SELECT IdCliente, Nome FROM tbCliente /*%WHERE%*/", Escalar(banco.ConnectionString, "SELECT ComandoSelect FROM fwConsultaSimples WHERE IdConsulta = 'ConsultaClientes'"));
                Assert.Equal("IdCliente", Escalar(banco.ConnectionString, "SELECT p.NomeParametro FROM fwComandoServer s JOIN fwComandoParametro p ON p.IdComandoServer = s.IdComandoServer WHERE s.NomeComando = 'LimiteCliente'"));
            }
            finally
            {
                // Removes the connection row and the scratch database in finally. IF EXISTS keeps
                // the drop from failing when the database is already gone.
                Site.Executa("DELETE FROM fwConexaoBanco WHERE IdConexao = 1");
                Master("DROP DATABASE IF EXISTS [" + banco.InitialCatalog + "]");
            }
        }

        [Fact]
        public void UsuarioComumNaoExporta()
        {
            using (var usuario = Navegador.Entra("usuario", "usuario123"))
            {
                var resposta = usuario.Get("Export/Exportacao");
                // RequestMessage is the last request that was answered, so its path shows where
                // the plain user ended up after any redirect: the forms index, with no export
                // button.
                Assert.EndsWith("/Formularios/Index", resposta.RequestMessage.RequestUri.AbsolutePath);
                Assert.DoesNotContain("exportacao_Exportar", resposta.Content.ReadAsStringAsync().Result);
            }
        }
        /// <summary>
        /// Posts the update login as a form, with the command group and name fields. On success the
        /// reply is the address to go to next, checked below as /Atualizacao/Atualizacao.
        /// </summary>
        static JToken LoginAtualizacao(Navegador b, string apelido, string senha) =>
            Navegador.Json(b.Post("Atualizacao/ValidaLoginAtualizacao", "GrupoComando=Atualizacao", "NomeComando=Login", "login_Apelido=" + apelido, "login_Senha=" + senha));

        static string Atualizar(Navegador b) => string.Join("\n", Navegador.Json(b.Post("StatusAtualizacao/Atualizar")).Select(x => (string)x));

        // the scripts of stubs/UpdateServer: framework 1.4.2 -> 1.4.3 (the application's), client database 1.4 -> 1.5
        [Fact]
        public void AtualizacaoAplicaOsScriptsDoServidor()
        {
            // Dropping the applied-scripts table and setting fwVersao's patch to 2 makes the
            // server's next framework script pending, so the home page offers the update.
            Site.Executa("DROP TABLE IF EXISTS fwAtualizacaoAplicada");
            Site.Executa("UPDATE fwVersao SET Patch = 2");
            using (var b = new Navegador())
            {
                try
                {
                    Assert.Contains("id=\"fwAtualizar\"", b.Texto(""));
                    Assert.Contains("login_Apelido", b.Texto("Atualizacao/LoginAtualizacaoSistema"));
                    Assert.Equal("/Atualizacao/Atualizacao", (string)LoginAtualizacao(b, "admin", "admin123"));
                    Assert.Contains("<b>v1.4.003.sql</b> - Executado com sucesso", Atualizar(b));
                    Assert.Equal(100, (int)Navegador.Json(b.Get("Atualizacao/GetStatusAtualizacao", true)));
                    // The UPDATE changes nothing and is used only as a count: it must touch
                    // exactly one row, the record of the applied script.
                    Assert.Equal(1, Site.Executa("UPDATE fwAtualizacaoAplicada SET Script = Script WHERE Script = 'v1.4.003'"));
                    Assert.Contains("login_Apelido", b.Texto(""));
                    Assert.Contains("atualizacao_Banco\">cliente", b.Texto("Atualizacao/AtualizacaoCliente?idConexao=0"));
                    Assert.Contains("<b>v1.5.sql</b> - Executado com sucesso", Atualizar(b));
                    // The client script raised tbVersao's SubVersao from 4 to 5. This UPDATE
                    // checks that exactly one such row exists and sets it back to 4.
                    Assert.Equal(1, Site.Executa("UPDATE tbVersao SET SubVersao = 4 WHERE Versao = 1 AND SubVersao = 5"));
                }
                finally
                {
                    // Restores the patch and subversion and drops both applied-scripts tables even
                    // when a check fails, so the site and the client database return to their
                    // state before the test.
                    Site.Executa("UPDATE fwVersao SET Patch = 3");
                    Site.Executa("UPDATE tbVersao SET SubVersao = 4");
                    Site.Executa("DROP TABLE IF EXISTS fwAtualizacaoAplicada");
                    Site.Executa("DROP TABLE IF EXISTS tbAtualizacaoAplicada");
                    b.Texto("Atualizacao/LoginAtualizacaoSistema");
                    b.Texto("");
                }
            }
        }

        [Fact]
        public void UsuarioComumNaoAtualiza()
        {
            using (var b = new Navegador())
            {
                var recusa = b.Post("Atualizacao/ValidaLoginAtualizacao", "GrupoComando=Atualizacao", "NomeComando=Login", "login_Apelido=usuario", "login_Senha=usuario123");
                // A plain user's update login is refused with HTTP 500 and a JSON Mensagem, and
                // the update page still asks for a login.
                Assert.Equal(System.Net.HttpStatusCode.InternalServerError, recusa.StatusCode);
                Assert.Equal("Usuário não está autorizado a realizar atualização", (string)Navegador.Json(recusa)["Mensagem"]);
                Assert.Contains("login_Apelido", b.Texto("Atualizacao/Atualizacao"));
            }
        }
    }
}
