/*
 * Looks up a postal code through an external HTTP API and returns the address as JSON to GET
 * callers. The API's base address is read from the app setting "EnderecoWebApiCep", with a
 * fallback when the setting is absent.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Relatorios;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    public class WebApiController : BaseController
    {
        public JsonResult GetCep(string cep)
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(System.Configuration.ConfigurationManager.AppSettings["EnderecoWebApiCep"] ?? "http://server.example:88/producao/webapi/")
            };
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // The code is appended to the path as given, and .Result waits for the response
            // synchronously.
            HttpResponseMessage response = client.GetAsync("api/cep/" + cep).Result;
            if (response.IsSuccessStatusCode)
            {
                // The JSON body is mapped onto Endereco; fields missing from it keep the empty
                // strings set by the constructor.
                Endereco endereco = JsonConvert.DeserializeObject<Endereco>(response.Content.ReadAsStringAsync().Result);
                return Json(endereco, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Any non-success status ends in this exception instead of an empty JSON result.
                throw new Code.IxviniaWebException("Erro ao acessar WebApi de CEP");
            }

        }

        public class Endereco
        {
            public string CodLocalizacao { get; set; }
            public string Logradouro { get; set; }
            public string Cep { get; set; }
            public string Uf { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }

            public Endereco()
            {
                this.CodLocalizacao = string.Empty;
                this.Logradouro = string.Empty;
                this.Cep = string.Empty;
                this.Uf = string.Empty;
                this.Bairro = string.Empty;
                this.Cidade = string.Empty;
            }
        }

    }
}
