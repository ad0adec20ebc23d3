/*
 * Asynchronous MVC action pair that runs the system update. AtualizarAsync starts the update
 * service, and AtualizarCompleted returns the service's messages as JSON. Read-only session state
 * means these requests don't hold the session lock during the long run.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Code;
using FrameworkMVC.Services;

namespace FrameworkMVC.Controllers
{
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class StatusAtualizacaoController : AsyncBaseController
    {      
        [HttpPost]
        public void AtualizarAsync(FormCollection formCollection)
        {
            // MVC waits while the outstanding count is above zero. The callback stores the
            // messages under "mensagens", which becomes AtualizarCompleted's parameter, and then
            // decrements the count.
            AsyncManager.OutstandingOperations.Increment();            

            // AtualizarBancoCliente, set by AtualizacaoCliente, tells the service to update the
            // client database.
            ServiceAtualizacao serviceAtualizacao = new ServiceAtualizacao(ConfiguracaoVersaoSistema.AtualizarBancoCliente);
            serviceAtualizacao.OnAtualizacaoCompleted += delegate(List<String> msgs)
            {                
                AsyncManager.Parameters["mensagens"] = msgs;
                                
                AsyncManager.OutstandingOperations.Decrement();
            };

            serviceAtualizacao.AtualizarSistemaAsync();
        }
        
        // Invoked after background operation completes
        public ActionResult AtualizarCompleted(List<String>  mensagens)
        {
            ViewBag.Mensagens = mensagens;
            ViewBag.ExecucaoCompleted = true;
            
            return Json(mensagens, JsonRequestBehavior.AllowGet);
        } 
    }
}
