/*
 * Finds the repository root and reads two things from the site folder, once, in Site's static
 * constructor: the address from web.settings and the connection string from hibernate.cfg.xml.
 * Site.Executa then runs SQL against that database. Navegador wraps an HttpClient with its own
 * cookie container, so each instance is a separate browser session. Get, Post and PostJson block
 * on .Result, and Json unwraps bodies whose JSON is a string that holds JSON. Login loads the root
 * page and asserts the login form before posting the fields, and Entra builds a client and logs it
 * in.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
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
    // The site that make web / make test starts (address from 002_FrameworkMVC/web.settings) and its framework database.
    public static class Site
    {
        public static readonly string Pasta;
        public static readonly Uri Endereco;
        public static readonly string ConnectionString;

        static Site()
        {
            var raiz = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(raiz.FullName, "Sistema.slnx"))) raiz = raiz.Parent;
            Pasta = Path.Combine(raiz.FullName, "002_FrameworkMVC");
            // Keeps lines that have '=' and don't start with '#', and splits each at the first
            // '='. For example, a=b=c gives key a and value b=c. Values are not trimmed, and a
            // repeated key makes ToDictionary throw.
            var ajustes = File.ReadAllLines(Path.Combine(Pasta, "web.settings")).Where(l => l.Contains("=") && !l.StartsWith("#"))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            // The trailing slash matters: relative paths like Configuracao/GetUsuarioAtual resolve
            // beneath the base address instead of replacing its last segment.
            Endereco = new Uri("http://" + ajustes["listen"] + ":" + ajustes["nginx_port"] + "/");
            // Captures the text between the connection_string property's '>' and the next '<'. If
            // the property is absent, the group value is empty.
            ConnectionString = Regex.Match(File.ReadAllText(Path.Combine(Pasta, "Configs", "hibernate.cfg.xml")),
                "name=\"connection.connection_string\">([^<]*)<").Groups[1].Value;
        }

        public static int Executa(string sql, params object[] valores)
        {
            using (var cn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                cn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }

    // One browser: its own cookies (session and login).
    public class Navegador : IDisposable
    {
        public readonly HttpClient Http;

        public Navegador()
        {
            // One cookie container per instance keeps the session cookie between calls. The
            // two-minute timeout covers slow first page loads.
            Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Site.Endereco, Timeout = TimeSpan.FromMinutes(2) };
        }

        public HttpResponseMessage Get(string caminho, bool ajax = false)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Get, caminho);
            // The X-Requested-With header marks the call as AJAX. The JSON endpoints in the tests
            // are called this way, while page loads are not.
            if (ajax) pedido.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Http.SendAsync(pedido).Result;
        }

        /// <summary>
        /// Sends no AJAX header and returns the body whatever the status code.
        /// </summary>
        public string Texto(string caminho) => Get(caminho).Content.ReadAsStringAsync().Result;

        // POST as the pages' scripts do (form fields, X-Requested-With)
        public HttpResponseMessage Post(string caminho, params string[] campos)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Post, caminho)
            {
                Content = new FormUrlEncodedContent(campos.Select(c => new KeyValuePair<string, string>(c.Substring(0, c.IndexOf('=')), c.Substring(c.IndexOf('=') + 1))))
            };
            pedido.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Http.SendAsync(pedido).Result;
        }

        public static JToken Json(HttpResponseMessage resposta)
        {
            var json = JToken.Parse(resposta.Content.ReadAsStringAsync().Result);
            // A top-level JSON string that starts with '[' or '{' after leading spaces is parsed a
            // second time. So a body like "[{...}]" becomes an array, while values such as true
            // come back unchanged.
            return json.Type == JTokenType.String && ((string)json).TrimStart().StartsWith("[") || json.Type == JTokenType.String && ((string)json).TrimStart().StartsWith("{")
                ? JToken.Parse((string)json) : json;
        }

        // POST of an object as JSON, as the pages' scripts send forms, reports and settings
        public HttpResponseMessage PostJson(string caminho, object dados)
        {
            // Serializes the object with Newtonsoft and sends it as UTF-8 application/json.
            var pedido = new HttpRequestMessage(HttpMethod.Post, caminho) { Content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json") };
            pedido.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Http.SendAsync(pedido).Result;
        }

        // a new browser, logged in
        public static Navegador Entra(string apelido = "admin", string senha = "admin123")
        {
            var b = new Navegador();
            // The login response is dropped, so Entra checks nothing beyond the form assert inside
            // Login.
            b.Login(apelido, senha);
            return b;
        }

        // opens the site (version check) and logs in through the login page's form
        public HttpResponseMessage Login(string apelido, string senha)
        {
            // Loading the root page first triggers the version check. The assert fails early if
            // the login form is not shown.
            Assert.Contains("login_Apelido", Texto(""));
            return Post("Configuracao/SubmitDadosLogin", "login_Apelido=" + apelido, "login_Senha=" + senha);
        }

        public void Dispose() => Http.Dispose();
    }
}
