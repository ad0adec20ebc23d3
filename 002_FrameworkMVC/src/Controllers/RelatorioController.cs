/*
 * Handles report screens and report persistence for two report kinds, plain and dynamic, with a
 * boolean flag on each request choosing which one. Read actions load a report by id, turn it into
 * a DTO and place both the DTO and its JSON in the ViewBag for the shared generic view. Save
 * actions reload the stored report, apply the posted changes, save it, and rebuild the DTO.
 * GeraIdRelatorio builds a new report id that no stored report uses yet, and EfetuaLogin fills the
 * application-wide current connection, user and company.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Repositorio;
using Newtonsoft.Json;

#endregion

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        private ConfiguracaoRelatorio configuracaoRelatorio;

        public ConfiguracaoRelatorio ConfiguracaoRelatorio
        {
            get { return this.configuracaoRelatorio; }
            set { this.configuracaoRelatorio = value; }
        }

        /// <summary>
        /// Builds a report id from free text and asks the repository until no stored report has
        /// that id. The 45-character cut happens before the spaces are removed, so the result can
        /// be shorter than 45. Example: "Sales Report" becomes "SalesReport"; if that id exists,
        /// "SalesReport1" is tried, then "SalesReport2". The loop only ends when GetRelatorio
        /// returns null.
        /// </summary>
        public static string GeraIdRelatorio(string txt, RepoRelatorio repoRelatorio)
        {
            var str = RemoveAcentos(txt);

            //Remove todos os caracteres que nao sao letras, numeros, espacos ou hifens
            str = System.Text.RegularExpressions.Regex.Replace(str, @"[^a-zA-Z1-9\s-]", "");

            //retira os espacos duplos
            str = System.Text.RegularExpressions.Regex.Replace(str, @"\s+", " ").Trim();

            //Seleciona Apenas 45 caractes
            str = str.Substring(0, str.Length <= 45 ? str.Length : 45).Trim();

            //retira os espacos
            str = System.Text.RegularExpressions.Regex.Replace(str, @"\s", "");

            var rl = repoRelatorio.GetRelatorio(str);
            var i = 1;
            // The untouched base is kept so each try replaces the earlier suffix instead of
            // stacking it, e.g. "SalesReport2" rather than "SalesReport12".
            var baseStr = str;
            while (rl != null)
            {
                var sufixo = Convert.ToString(i);
                // The base is shortened to make room for the suffix so the id never exceeds 45
                // characters: with a 45-character base, i=1 keeps 44 characters plus "1" and i=10
                // keeps 43 plus "10".
                str = baseStr.Substring(0, Math.Min(baseStr.Length, 45 - sufixo.Length)) + sufixo;
                rl = repoRelatorio.GetRelatorio(str);
                i++;
            }
            return str;
        }

        /// <summary>
        /// Encodes the text with the named code page, then decodes those bytes as ASCII, so the
        /// result holds only ASCII characters.
        /// </summary>
        public static string RemoveAcentos(string txt)
        {
            byte[] bytes = System.Text.Encoding.GetEncoding("Cyrillic").GetBytes(txt);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Sets shared static state in ConfigurationApplication: the connection with id 0, and the
        /// user and company loaded by id. Then it clears the menu cache so menus are rebuilt for
        /// the new user, and issues a persistent forms-authentication cookie under the user's name.
        /// </summary>
        void EfetuaLogin(int idUsuario, int idEmpresa)
        {
            var repoFactory = new RepoFactory();
            var con = repoFactory.NewRepoConexao().ObterPorId(0);
            // Stops the login with an error when connection 0 cannot be loaded, before any user or
            // company data is read.
            IxviniaWebException.LancarSeNulo(con, "Falha no login: Não foi possível obter a conexão Id: 0", null, "RelatorioController.EfetuaLogin");
            var user = repoFactory.NewRepoGenerico().GetUsuario(idUsuario);
            var emp = repoFactory.NewRepoGenerico().GetEmpresa(idEmpresa);

            var c = repoFactory.NewRepoConexao().ObterPorId(0);
            ConfigurationApplication.ConexaoBancoAtual = c;
            ConfigurationApplication.UsuarioAtual = user;
            ConfigurationApplication.EmpresaAtual = emp;

            Services.ServiceCache.LimparCacheMenus();
            System.Web.Security.FormsAuthentication.SetAuthCookie(user.Nome, true);
        }

        /// <summary>
        /// Returns a new factory on every read, so callers that need one repository for several
        /// calls store it in a local first.
        /// </summary>
        private RepoFactory GetRepoFactory
        {
            get { return new RepoFactory(false); }
        }

        /// <summary>
        /// Index and Dinamico render the same view and differ only in the flag the view receives.
        /// </summary>
        public ActionResult Index()
        {
            ViewBag.Dinamico = false;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Index" });
        }

        public ActionResult Dinamico()
        {
            ViewBag.Dinamico = true;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Index" });
        }

        public ActionResult Definicao(string id)
        {
            // The cast assumes the repository returns a plain report for this id.
            var rl = (Relatorio)GetRepoFactory.NewRepoRelatorio().GetRelatorio(id);
            // The id is HTML-encoded because the message itself carries markup and the id comes
            // from the request.
            IxviniaWebException.LancarSeNulo(rl, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(id)), rl);
            var dto = RelatorioDto.GetDto(rl);
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(dto);
            ViewBag.Relatorio = dto;
            ViewBag.Dinamico = false;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Definicao" });
        }
        public ActionResult DefinicaoDinamico(string id)
        {
            // Uses the dynamic repository and casts to the dynamic report type.
            var rl = (RelatorioDinamico)GetRepoFactory.NewRepoRelatorio(true).GetRelatorio(id);
            IxviniaWebException.LancarSeNulo(rl, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(id)), rl);
            var dto = RelatorioDto.GetDto(rl);
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(dto);
            ViewBag.Relatorio = dto;
            ViewBag.Dinamico = true;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Definicao" });
        }

        [HttpPost]
        public ActionResult SaveLayoutDinamico(RelatorioDto relatorioDto, string idLayout, string tituloLayout, bool dinamico)
        {
            //Instanciar relatorio
            var repoRel = GetRepoFactory.NewRepoRelatorio(dinamico);
            var rl = repoRel.GetRelatorio(relatorioDto.Id);
            IxviniaWebException.LancarSeNulo(rl, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(relatorioDto.Id)), rl);

            // The branches compare exact runtime types, so anything that is not exactly Relatorio
            // is handled as a RelatorioDinamico.
            LayoutRelatorioBase layout;
            if (rl.GetType() == typeof(Relatorio))
                layout = (rl as Relatorio).LayoutsRelatorio.FirstOrDefault(l => l.Id == idLayout);
            else
                layout = (rl as RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(l => l.Id == idLayout);
            // Layout ids must be unique within a report; a duplicate aborts the save before
            // anything is written.
            if (layout != null)
            {
                throw new IxviniaWebException("Atenção ! Já existe um layout de nome " + idLayout + ". Especifique outro nome para que o Layout possa ser gravado.");
            }
            if (rl.GetType() == typeof(Relatorio))
                layout = new LayoutRelatorio();
            else
                layout = new LayoutRelatorioDinamico();
            // A new layout is always saved as a chart layout with PDF output, and its XML is
            // generated from the report, the id and the title.
            layout.Id = idLayout;
            layout.TipoRelatorio = LayoutRelatorioBase.ETipoRelatorio.Grafico;
            layout.TipoSaidaRelatorio = "Pdf";
            layout.Titulo = tituloLayout;
            layout.Help = "";
            layout.Xml = GerarXmlRelatorioDinamico(rl, idLayout, tituloLayout);
            if (rl.GetType() == typeof(Relatorio))
                (rl as Relatorio).AddLayout((LayoutRelatorio)layout);
            else
                (rl as RelatorioDinamico).AddLayout((LayoutRelatorioDinamico)layout);
            //Salvar relatorio
            repoRel.SaveRelatorio(rl);
            // After saving, the logged-in user is granted access to the new layout.
            repoRel.InsereDireitoUsuarioLogadoLayout(rl.Id, idLayout);
            // The DTO is rebuilt from the in-memory report here, not reloaded from storage.
            relatorioDto = RelatorioDto.GetDto(rl);
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
            ViewBag.Relatorio = relatorioDto;
            ViewBag.Dinamico = dinamico;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Definicao" });
        }

        [HttpPost]
        public ActionResult SaveDefinicaoRelatorio(RelatorioDto relatorioDto, bool gravarXsd, bool dinamico)
        {
            //Instanciar relatorio
            var repoRel = GetRepoFactory.NewRepoRelatorio(dinamico);
            var rl = repoRel.GetRelatorio(relatorioDto.Id);
            IxviniaWebException.LancarSeNulo(rl, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(relatorioDto.Id)), rl);
            // The posted parameters, commands, rules and links are applied to the stored report
            // before anything is saved.
            rl.AddParametros(relatorioDto.ListaParametrosRelatorio);
            rl.AddComandos(relatorioDto.ListaComandosRelatorio);
            rl.AddRegras(relatorioDto.ListaRegrasRelatorio);
            rl.AddLigacao(relatorioDto.ListaLigacoesRelatorio);
            if (gravarXsd)
            {
                // All command results go into one DataSet, one table per command id. Constraints
                // are off so filling the tables cannot fail on constraint checks.
                var lista = new DataSet();
                lista.EnforceConstraints = false;
                foreach (var comandoRelatorio in rl.ListaComandosRelatorio)
                {
                    // Each command runs in XSD-only mode against the current connection; only the
                    // resulting table structure matters, because just the schema is kept.
                    var processador = new ProcessadorRelatorioSql(rl.ListaRegrasRelatorio, rl.ListaParametrosRelatorio, comandoRelatorio.Comando) {ApenasXsd = true};
                    var comando = processador.Analisar();
                    var executorConsulta = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                    executorConsulta.ExecutarDataSet(comando, comandoRelatorio.Id, null, lista);
                } 
                foreach (var ligacaoRelatorio in rl.ListaLigacoesRelatorio)
                {
                    var pais = new List<DataColumn>();
                    var filhos = new List<DataColumn>();
                    // Fields of each link are looked up by name in the tables named after its
                    // parent and child commands, so those names must match command ids and result
                    // columns.
                    foreach (var item in ligacaoRelatorio.ItemsLigacao)
                    {
                        pais.Add(lista.Tables[ligacaoRelatorio.ComandoPai].Columns[item.CampoPai]);
                        filhos.Add(lista.Tables[ligacaoRelatorio.ComandoFilho].Columns[item.CampoFilho]);
                    }
                    // The relation is named "Parent#Child" from the two command ids, and its last
                    // argument tells it not to create constraints.
                    var relacao = new DataRelation(string.Format("{0}#{1}", ligacaoRelatorio.ComandoPai, ligacaoRelatorio.ComandoFilho), pais.ToArray(), filhos.ToArray(), false);
                    lista.Relations.Add(relacao);
                }
                var memoryStream = new MemoryStream();
                lista.WriteXmlSchema(memoryStream);
                // The stream must be rewound after writing, or the reader would start at the end
                // and return an empty schema.
                memoryStream.Position = 0;
                var streamreader = new StreamReader(memoryStream);
                rl.XsdComandos = streamreader.ReadToEnd();
            }
            repoRel.SaveRelatorio(rl);
            // The report is read back after saving so the DTO shows the stored state.
            rl = repoRel.GetRelatorio(relatorioDto.Id);
            relatorioDto = RelatorioDto.GetDto(rl);
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
            ViewBag.Relatorio = relatorioDto;
            ViewBag.Dinamico = dinamico;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Definicao" });
        }
    }
}
