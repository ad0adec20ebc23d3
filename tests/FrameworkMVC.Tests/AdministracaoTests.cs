using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkMVC.Tests
{
    // #13 part B: access rights (W18), form designer (W19), metadata export/import (W12), system update (W21)
    [Collection("Site")]
    public class AdministracaoTests
    {
        static Navegador Login(string apelido, string senha)
        {
            var b = new Navegador();
            b.Login(apelido, senha);
            return b;
        }

        static JToken PostJson(Navegador b, string caminho, object dados)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Post, caminho) { Content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json") };
            pedido.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Navegador.Json(b.Http.SendAsync(pedido).Result);
        }

        static object Itens(int valor, params string[] chaves) => chaves.Select(c => new { Key = c, Value = valor }).ToArray();

        [Fact]
        public void W18_DireitosDoGrupoEscondemAcoesMenusERelatorios()
        {
            using (var admin = Login("admin", "admin123"))
            {
                var relatorio = Regex.Match(admin.Texto("Formulario/Permissoes?grupo=2"), "permissoes_Relatorios\">\\s*<li><label><input type=\"checkbox\" value=\"([^\"]+)\"").Groups[1].Value;
                try
                {
                    Assert.True((bool)PostJson(admin, "Acesso/GravarPermissaoValorBanco", new { programa = "Contato", idPerfilGrupo = 2, permissoes = new object[0],
                        permissoesCrud = new[] { new { IdFormulario = "Contato", ValorBanco = "010" } } })["Sucesso"]);
                    Assert.True((bool)PostJson(admin, "Acesso/GravarPermissaoGrupo", new { idPerfilGrupo = 2, menus = Itens(1, "ADM", "AdmCache"), relatorios = Itens(1, relatorio) })["Sucesso"]);
                    using (var usuario = Login("usuario", "usuario123"))
                    {
                        var contato = usuario.Texto("Formulario/Contato");
                        Assert.DoesNotContain("id='Contato_BtnNovo'", contato.Substring(0, contato.IndexOf("Contato.formulario =")));
                        Assert.Contains("Contato.permissoes = { Insert: false, Update: true, Delete: false }", contato);
                        Assert.Contains("menu_AdmCache", contato);
                    }
                    Assert.Contains("value=\"" + relatorio + "\" checked", admin.Texto("Formulario/Permissoes?grupo=2"));
                }
                finally
                {
                    Site.Executa("DELETE FROM fwPerfilGrupoPropriedadeFormulario WHERE IdPerfilGrupo = 2");
                    PostJson(admin, "Acesso/GravarPermissaoGrupo", new { idPerfilGrupo = 2, menus = Itens(0, "ADM", "AdmCache"), relatorios = Itens(0, relatorio) });
                }
                using (var usuario = Login("usuario", "usuario123"))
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
        public void W19_EditorGravaOLayoutEOFormularioMostra()
        {
            using (var admin = Login("admin", "admin123"))
            {
                Assert.Contains("href=\"/Rib/Categoria\"", admin.Texto("RibManutencao/SelecaoFormulario"));
                Assert.Contains("rib.Iniciar({\"Id\":\"Cliente\"", admin.Texto("Rib/Cliente"));
                Assert.Contains("change", Navegador.Json(admin.Get("RibManutencao/GetEventos?tagHtml=input", true)).Select(x => (string)x));
                Assert.Equal("utils.ShowMessage(mensagem, titulo);", (string)Navegador.Json(admin.Get("RibManutencao/GetFuncao?funcaoId=MostrarMensagem", true))["ChamadaSistema"]);
                var evento = Navegador.Json(admin.Get("RibManutencao/GetFuncoes?idFormulario=Cliente&objetoId=BtnAcimaLimite&tipoObjeto=ObjetoHtml", true)).Single();
                Assert.Equal("click", (string)Navegador.Json(admin.Get("RibManutencao/GetEvento?eventoId=" + evento["IdEvento"], true))["NomeEvento"]);
                try
                {
                    Assert.True((bool)PostJson(admin, "RibManutencao/SaveLayoutFormulario", new { formularioId = "Categoria", campos = CamposCategoria("Descrição da categoria"), validacoes = new object[0] })["Sucesso"]);
                    Assert.Contains("\"Label\":\"Descrição da categoria\"", admin.Texto("FormularioBD/Categoria"));
                }
                finally
                {
                    PostJson(admin, "RibManutencao/SaveLayoutFormulario", new { formularioId = "Categoria", campos = CamposCategoria("Descrição"), validacoes = new object[0] });
                }
            }
        }
    }
}
