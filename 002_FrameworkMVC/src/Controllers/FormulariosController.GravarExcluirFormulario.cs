/*
 * Handles saving and deleting a record of a dynamic form. Both actions accept only POST and get
 * the form's AdoTable through GetFormEnvironment from the posted GetFormDetail. Each reports the
 * outcome as a ConfirmResult in JSON with a Portuguese message.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Dynamic;
using DevExpress.XtraPivotGrid;
using DevExpress.Web.Mvc;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using FrameworkMVC.Extensions;
using FrameworkMVC;
using FrameworkMVC.Models;
using DynamicJsonConverter;

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {

        public GetFormDetail Parametros { get; set; }

        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult GravarFormulario(GetFormDetail param)
        {
            IEnumerable<dynamic> itensEnum = this.GetFormItens();

            AdoTable Formulario = this.GetFormEnvironment(param);

            ConfirmResult confirm = new ConfirmResult();

            // Gravar receives the items from GetFormItens, and its boolean result picks the
            // message.
            confirm.Sucesso = Formulario.Gravar(this.GetFormItens());

            if (confirm.Sucesso)
            {
                confirm.Mensagem = "Registro gravado com sucesso.";
            }
            else
            {
                confirm.Mensagem = "Registro não foi gravado.";
            }

            return Json(confirm);
        }



        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult ExcluirFormulario(GetFormDetail param)
        {

            AdoTable Formulario = this.GetFormEnvironment(param);

            // The key comes from Request.Params["Id"], which searches the query string, form,
            // cookies and server variables. long.Parse throws when the key is absent or not a
            // number, so the action then fails instead of answering.
            if (Formulario.Excluir("Id", long.Parse(HttpContext.Request.Params["Id"])))
            {
                return Json(new ConfirmResult() { Sucesso = true, Mensagem = "Registro foi excluído." }, JsonRequestBehavior.AllowGet);

            }

            else
            {
                return Json(new ConfirmResult() { Sucesso = false, Mensagem = "Registro não foi excluído." }, JsonRequestBehavior.AllowGet);

            }

        }

    }

}
