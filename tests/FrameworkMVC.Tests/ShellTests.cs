/*
 * Drives the running site through separate Navegador clients to check the shell. A version row
 * that does not match makes the root page show a version message instead of the login form. Login
 * opens a session that fetching the login page ends. A wrong password is refused with a message,
 * and the menu differs by the user's group. Each test builds its own clients so cookies never
 * cross tests, and database changes are undone in a finally block.
 */
using System.Net;
using Xunit;

namespace FrameworkMVC.Tests
{
    // start, version gate, login and logout, menu
    [Collection("Site")]
    public class ShellTests
    {
        [Fact]
        public void VersaoDiferenteLevaAAtualizacao()
        {
            using (var b = new Navegador())
            {
                // The first request must already show the login form, proving the stored version
                // matches before the extra row goes in.
                Assert.Contains("login_Apelido", b.Texto(""));
                // The added row with SubVersao 9 makes the site report version 1.9.0 in place of
                // the login form.
                Site.Executa("INSERT INTO fwVersao (Versao, SubVersao, Patch) VALUES (1, 9, 0)");
                // The finally deletes the row even when the assert fails, so later tests in the
                // collection see the matching version again.
                try { Assert.Contains("Versão do Banco (1.9.0)", b.Texto("")); }
                finally { Site.Executa("DELETE FROM fwVersao WHERE SubVersao = 9"); }
                // The same client gets the login form back once the row is gone, so the check
                // reads the table again on each later request.
                Assert.Contains("login_Apelido", b.Texto(""));
            }
        }

        [Fact]
        public void LoginSessaoELogout()
        {
            using (var b = new Navegador())
            {
                // Login answers a JSON array whose first element carries IdUsuario, expected to be
                // 1 for admin.
                Assert.Equal(1, (int)Navegador.Json(b.Login("admin", "admin123"))[0]["IdUsuario"]);
                Assert.Equal("admin", (string)Navegador.Json(b.Get("Configuracao/GetUsuarioAtual", true))["Apelido"]);
                Assert.Equal("Empresa Modelo Ltda", (string)Navegador.Json(b.Get("Configuracao/GetEmpresaAtual", true))["Nome"]);
                // Loading the login page ends the session, so the next AJAX call fails with status
                // 500 and names the session exception in its JSON.
                Assert.Contains("login_Apelido", b.Texto("Configuracao/RenderLogin"));
                var depois = b.Get("Configuracao/GetUsuarioAtual", true);
                Assert.Equal(HttpStatusCode.InternalServerError, depois.StatusCode);
                Assert.Equal("IxviniaWebSessionException", (string)Navegador.Json(depois)["Exception"]);
            }
        }

        [Fact]
        public void SenhaErradaERecusada()
        {
            using (var b = new Navegador())
            {
                // A wrong password is refused with status 500 and the text in the Mensagem field,
                // not with a redirect.
                var resposta = b.Login("admin", "errada");
                Assert.Equal(HttpStatusCode.InternalServerError, resposta.StatusCode);
                Assert.Equal("Apelido e Senha não conferem !", (string)Navegador.Json(resposta)["Mensagem"]);
            }
        }

        [Fact]
        public void MenuPorGrupoDoUsuario()
        {
            // Each client has its own cookie container, so both sessions stay open side by side.
            using (var admin = new Navegador())
            using (var usuario = new Navegador())
            {
                admin.Login("admin", "admin123");
                usuario.Login("usuario", "usuario123");
                var paginaAdmin = admin.Texto("Formularios/Index");
                Assert.Contains("menu_CadCliente", paginaAdmin);
                Assert.Contains("menu_ADM", paginaAdmin);
                var paginaUsuario = usuario.Texto("Formularios/Index");
                Assert.Contains("menu_CadCliente", paginaUsuario);
                // The ADM menu entry appears only for the admin's group.
                Assert.DoesNotContain("menu_ADM", paginaUsuario);
                // The admin session may clear the caches, and the endpoint answers a JSON true.
                Assert.True((bool)Navegador.Json(admin.Get("Configuracao/ClearAllCache", true)));
            }
        }
    }
}
