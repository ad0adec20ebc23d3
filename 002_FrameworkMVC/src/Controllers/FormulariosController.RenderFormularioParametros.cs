/*
 * Prepares and returns the view for a dynamic form identified by id, using a cached form
 * definition and optional render parameters. The parameters can come from model binding or be
 * replaced by ones left in TempData by a consultation screen. Field values are layered onto the
 * render DTO: general form values first, then URL parameters, which override them. A parent form,
 * if given, must declare this form as a dependent. Flags, per-object states and the DTO, both as
 * an object and as JSON, go to ViewBag. The view is chosen by form type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using DevExpress.Web.Mvc;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Services;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using Newtonsoft.Json;
using NHibernate.Util;

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {
        public ActionResult RenderFormularioParametros(string id, ParametrosRender parametrosRender)
        {
            bool consultaOrigem = false;

            // Parameters left in TempData by a consultation replace the bound ones, and the flag
            // records that the request came from a consultation so the view can tell.
            if (TempData["ParametroControllerConsulta"] != null)
            {
                parametrosRender = (ParametrosRender)TempData["ParametroControllerConsulta"];
                consultaOrigem = true;
                ViewBag.CampoDescricao = TempData["CampoDescricao"];
                ViewBag.ListaCamposChave = TempData["ListaCamposChave"];
                ViewBag.IdParam = TempData["IdParam"];
                ViewBag.formularioConsultaOrigem = TempData["formularioConsultaOrigem"];
            }


            // Clearing the entry stops a later render of this action from reapplying the same
            // consultation parameters.
            TempData["ParametroControllerConsulta"] = null;
            var formulario = ServiceCache.GetFormulario(id, true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", id), formulario);
            ServiceFormulario serviceFormulario = new ServiceFormulario();
            var valoresCampos = new Dictionary<string, string>();
            // SetCamposGeraisFormulario fills valoresCampos, which are then copied onto the DTO
            // fields by matching Id. Keys with no matching field are ignored.
            SetModelFormulario.SetCamposGeraisFormulario(formulario,valoresCampos);
            var formularioDto = serviceFormulario.ObterFormularioParaRenderizar(formulario);


            foreach (var valorCampo in valoresCampos)
            {
                var campo = formularioDto.ListaCampos.FirstOrDefault(f => f.Id == valorCampo.Key);
                if (campo != null)
                    campo.Valor = valorCampo.Value;

            }


            // With no parameters at all, NovoRegistro is false, not true.
            ViewBag.NovoRegistro = parametrosRender != null && !parametrosRender.EditarRegistro();

            // URL parameters run after the general values, so they win. If the list has the same
            // key twice, the last entry wins.
            if (parametrosRender != null && parametrosRender.Parametros())
            {
                foreach (var campo in formularioDto.ListaCampos)
                {
                    var campo1 = campo;
                    foreach (var parametroUrl in parametrosRender.ListaParametros)
                    {
                        if (parametroUrl.Key == campo1.Id)
                            campo1.Valor = parametroUrl.Value;
                    }
                }
            }

            if (parametrosRender != null)
            {
                if (parametrosRender.IdFormularioPai != null)
                {
                    var formularioPai = ServiceCache.GetFormulario(parametrosRender.IdFormularioPai, true);
                    IxviniaWebException.LancarSeNulo(formularioPai, string.Format("O formulário Pai: <b>{0}</b> não foi encontrado", parametrosRender.IdFormularioPai), formularioPai);
                    // An empty dependency list also throws here, since All is true for an empty
                    // sequence.
                    if (formularioPai.ListaDependencias.All(q => q.FormularioDependente.Id != id))
                        throw new ApplicationException(string.Format("Atenção. Não existe dependência cadastrada entre os formulários Filho: {0} e Pai: {1}", id, formularioPai.Id));
                    ViewBag.IdFormularioPai = parametrosRender.IdFormularioPai;
                }

                // The key list is passed to VerificaParametrosCampos with the DTO only when
                // parameters exist.
                VerificaParametrosCampos(parametrosRender.ListaChave, formularioDto);
            }

            // Each flag defaults to false, and each title to an empty string, when no parameters
            // were supplied.
            ViewBag.ModoEdicao = parametrosRender != null && parametrosRender.ModoEdicao;
            ViewBag.Detail = parametrosRender != null && parametrosRender.Detail;
            ViewBag.EdicaoPopUp = parametrosRender != null && parametrosRender.EdicaoPopUp;
            ViewBag.Formulario = formularioDto;
            // The same DTO is also serialized with Json.NET so the view can embed it as JSON.
            ViewBag.FormularioJson = JsonConvert.SerializeObject(formularioDto);
            ViewBag.ListaChave = parametrosRender != null ? parametrosRender.ListaChave : null;
            ViewBag.ListaParametros = parametrosRender != null ? parametrosRender.ListaParametros : null;
            ViewBag.ReadOnly = parametrosRender != null && parametrosRender.ReadOnly;
            ViewBag.RemoverTitulo = parametrosRender != null && parametrosRender.RemoverTitulo;
            ViewBag.Titulo = parametrosRender != null ? parametrosRender.Titulo : String.Empty;
            ViewBag.FecharAoGravarCancelar = parametrosRender != null && parametrosRender.FecharAoGravarCancelar;
            ViewBag.FormularioConsulta = consultaOrigem; 
            ViewBag.Title = parametrosRender != null ? parametrosRender.Titulo : String.Empty;
            ViewBag.AtualizarGridChamada = parametrosRender != null && parametrosRender.AtualizarGridChamada;

            RepoConfiguracao repoConfiguracao = new RepoConfiguracao();
            System.Data.DataTable dados = repoConfiguracao.GetEstadoObjetosFormulario(id);
            List<EstadoObjeto> lstEstado = new List<EstadoObjeto>();
            // Each row becomes an EstadoObjeto tied to this form id. Convert.ToString turns a
            // DBNull column into an empty string rather than null.
            foreach (DataRow dr in dados.Rows)
            {
                EstadoObjeto estado = new EstadoObjeto()
                {
                    IdFormulario = id,
                    IdObjeto = Convert.ToString(dr["IdObjeto"]),
                    Estado = Convert.ToString(dr["Estado"])
                };
                lstEstado.Add(estado);
            }
            ViewBag.EstadosObjetos = lstEstado;

            // Any form type other than Cadastro, Pesquisa or Inline throws after all the ViewBag
            // work has already run.
            switch (formulario.TipoFormulario)
            {
                case TipoFormulario.Cadastro:
                    return View("FormularioDinamico");
                case TipoFormulario.Pesquisa:
                    return View("FormularioSimples");
                case TipoFormulario.Inline:
                    return View("FormularioDinamicoInline");
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }
    }
}
