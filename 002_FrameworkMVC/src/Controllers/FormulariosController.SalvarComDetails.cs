using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using ICSharpCode.SharpZipLib.GZip;

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {
        #region "Salvar registro formulario com details (Offline)"
        [HttpPost]
        public JsonResult SaveRegistroFormularioComDetails(FormularioTransacaoDto formulario, string dadosDetail)
        {
            var confirm = new ConfirmResult() {Sucesso = true};

            var confirmTrigger = new ConfirmResult();

            bool executarRollbackTransacao = false;
            Executor executor = null;

            try
            {

                // Irá montar um FormularioValue para trabalhar os valores selecionados na tela
                Formulario formularioExecutando = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formulario.Id);

                IxviniaWebException.LancarSeNulo(formularioExecutando, string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioExecutando); // Lança execoão caso o formulário não exista...
                
                FormularioValues formularioValues = new FormularioValues(formularioExecutando);
                if (!formulario.FormularioAutenticado())
                    throw new IxviniaWebException("A Empresa foi alterada, a ação não poderá ser executada");
                formularioValues.SetValoresCampos(formulario);

                // Configura o deserializador do json
                JavaScriptSerializer ser = new JavaScriptSerializer();
                ser.RegisterConverters(new[] { new DynamicJsonConverter() });
            
                // Trata os dados do master detail
                dynamic dados = ser.Deserialize(dadosDetail, typeof(object));

                // recupera o formulário master em formulário DTO
                FormularioDto formularioMaster = formularioValues.SetValoresFormularioDto();

                // Seta o tipo de operaçao do formulário master
                formularioMaster.TipoOperacao = formulario.TipoOperacao;

                // Lista que irá serializar os dados dos detalhes        
                List<FormularioValues> valuesDetail = new List<FormularioValues>();

                executarRollbackTransacao = formularioExecutando.FlagUtilizaTransacao;

                // Cria um novo executor para fazer as operações de persistência na base de dados
                executor = new ExecutorFactory().NewExecutor(ref formularioValues);

                // Verifica se o formulário utiliza transação. Se for verdadeiro abre uma transação para o formulário
                if (executarRollbackTransacao)
                    executor.BeginTransaction();

                // Encontra a próxima sequencia do Log se a tela for logada
                int? sequenciaLog = null;
                SqlCommand command;
                if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                {
                    command = executor.ProviderSql.GetCommand();
                    command.CommandTimeout = 0;
                    sequenciaLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(command);
                }

                // Percorre a lista de dados que estão no Json e chama a triggers before (para alterar os registros se necessário)
                foreach (var formDetail in dados)
                {
                    foreach (KeyValuePair<string, object> registrosFormulario in formDetail.Dictionary)
                    {
                        // Encontra o formulario se estiver em cachê, caso contrário vai buscar pelo nome do form no Json
                        Formulario formularioDetailExecutando = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(registrosFormulario.Key);
                        IxviniaWebException.LancarSeNulo(formularioDetailExecutando, string.Format("O formulário: <b>{0}</b> não foi encontrado", registrosFormulario.Key),
                            formularioDetailExecutando); // Lança execoão caso o formulário não exista...

                        // Irá processar somente se o detail não for um formulario online
                        if (formularioDetailExecutando.TipoFormulario == TipoFormulario.Offline)
                        {
                            // Cria o FormularioValues que irá conter os registros da tela do detalhe
                            foreach (Dictionary<string, object> registro in (ArrayList) registrosFormulario.Value)
                            {
                                // Cria a classe que irá executar o evento Before oferecido pelo cliente
                                var formularioDetailValues = new FormularioValues(formularioDetailExecutando);
                                formularioDetailValues.SetValoresCampos(registro, formularioMaster);
                                executor.SetFormularioValues(ref formularioDetailValues);
                                valuesDetail.Add(formularioDetailValues);
                            }
                        }
                    }
                }


                // Verifica se existe o evento para preencher no model antes do envio
                if (formularioExecutando.Eventos.BeforeSave != null)
                {
                    var eventoBefore = new EventoFormularioArgs() {ExecutorBase = executor, FormularioDto = formularioMaster, ValuesDetail = valuesDetail, ParametrosEventos = formulario.ParametrosEventos};
                    formularioExecutando.Eventos.BeforeSave(eventoBefore);
                }

                // Agora chama os triggers antes de salvar o registro master
                executor.SetFormularioValues(ref formularioValues);
                formularioValues.SetValoresFormulario(formularioMaster);
                confirmTrigger = ExecutaTrigger(formularioValues, formulario.TipoOperacao.ToString(), TriggerFormulario.ETipoAcao.Before);
                // Se for um erro retorna o erro na controller...
                if (confirmTrigger != null && !confirmTrigger.Sucesso)
                {
                    if ( executarRollbackTransacao )
                        executor.RollbackTransaction();

                    return Json(confirmTrigger, JsonRequestBehavior.AllowGet);
                }


                // Salva o FormularioMaster
                var confirmMaster = SalvarFormulario(executor, formularioValues, formulario.TipoOperacao.ToString(), sequenciaLog);
                // Se não foi salvo o master retorna a mensagem de erro e aborta a operação
                if (!confirmMaster.Sucesso)
                {
                    throw new IxviniaWebException(confirmMaster.Mensagem);
                }

                // Salva a mensagem e seta o resultado 
                confirm.Mensagem = confirm.Mensagem + " " + confirmMaster.Mensagem;
                confirm.Sucesso = confirmMaster.Sucesso;

                // Processa os detalhes para antes de executar a chamada do after da transação
                foreach (var formDetail in dados)
                {
                    foreach (KeyValuePair<string, object> registrosFormulario in formDetail.Dictionary)
                    {
                        // Encontra o formulario se estiver em cachê, caso contrário vai buscar pelo nome do form no Json
                        Formulario formularioDetailExecutando = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(registrosFormulario.Key);
                        IxviniaWebException.LancarSeNulo(formularioDetailExecutando, string.Format("O formulário: <b>{0}</b> não foi encontrado", registrosFormulario.Key),
                            formularioDetailExecutando); // Lança execoão caso o formulário não exista...

                        // Irá processar somente se o detail não for um formulario online
                        if (formularioDetailExecutando.TipoFormulario == TipoFormulario.Offline)
                        {
                            // Cria o FormularioValues que irá conter os registros da tela do detalhe
                            FormularioValues formularioDetailValues = new FormularioValues(formularioDetailExecutando);

                            // Recupera o Dto do formulário principal
                            FormularioDto formularioDetailDto = formularioDetailValues.SetValoresFormularioDto();
            
                            // Chama o evento before dos detalhes caso esteja preenchido
                            if (formularioExecutando.Id != formularioDetailExecutando.Id) // IMPORTANTE: Caso o formulário de detalhe for o mesmo do master não irá executar o evento, pois isto fará com que seja executado duas vezes o evento before master e detail
                                if (formularioDetailExecutando.Eventos.BeforeSave != null)
                                {
                                    var eventosDetail = new EventoFormularioArgs() {ExecutorBase = executor, FormularioDto = confirmMaster.FormularioDto, ValuesDetail = valuesDetail, ParametrosEventos = formulario.ParametrosEventos};
                                    formularioDetailExecutando.Eventos.BeforeSave(eventosDetail);
                                }

                            // Preenche a classe values com os valores do formulario Master (Após executar o evento, pois se o model tiver alteração esta informação valerá para os detalhes)
                            formularioDetailValues.SetValoresFormulario(formularioDetailDto);

                            // Cria a classe que irá executar o evento Before oferecido pelo cliente                        
                            foreach (Dictionary<string, object> registro in (ArrayList)registrosFormulario.Value)
                            {
                                string operacao = "";
                                foreach (KeyValuePair<string, object> campo in registro)
                                {
                                    if (campo.Key == "operacaoCRUD")
                                        operacao = Convert.ToString(campo.Value);
                                }
                                formularioDetailValues.SetValoresCampos(registro, confirmMaster.FormularioDto);
                               
                                executor.SetFormularioValues(ref formularioDetailValues);                        

                                // Salva os dados do formulario Detail
                                ConfirmResult confirmDetail = null;

                                if (operacao != "")
                                {

                                    // Chama o triger before customizado do cliente
                                    confirmTrigger = ExecutaTrigger(formularioDetailValues, operacao, TriggerFormulario.ETipoAcao.Before);
                                    // Se for um erro retorna o erro na controller...
                                    if (confirmTrigger != null && !confirmTrigger.Sucesso)
                                    {
                                        if ( executarRollbackTransacao )
                                            executor.RollbackTransaction();
                                        return Json(confirmTrigger, JsonRequestBehavior.AllowGet);
                                    }

                                    // executa a chamado do delete antes de chamar a salvar... Caso não seja a operação de delete a função retorna null
                                    if (operacao == "Delete")
                                    {
                                        if (formularioDetailExecutando.Eventos.OfflineBeforeDeleteRegistro != null)
                                        {
                                            formularioDetailExecutando.Eventos.OfflineBeforeDeleteRegistro(new EventoFormularioOfflineArgs() {ExecutorBase = executor, FormularioValues = formularioDetailValues, TipoOperacao = TipoOperacaoEnum.Delete});
                                        }
                                        confirmDetail = DeleteFormulario(executor, formularioDetailValues, sequenciaLog);
                                        if (formularioDetailExecutando.Eventos.OfflineAfterDeleteRegistro != null)
                                        {
                                            formularioDetailExecutando.Eventos.OfflineAfterDeleteRegistro(new EventoFormularioOfflineArgs() {ExecutorBase = executor, FormularioValues = formularioDetailValues, TipoOperacao = TipoOperacaoEnum.Delete});
                                        }
                                    }
                                    else
                                    {
                                        if (formularioDetailExecutando.Eventos.OfflineBeforeSaveRegistro != null)
                                        {
                                            formularioDetailExecutando.Eventos.OfflineBeforeSaveRegistro(new EventoFormularioOfflineArgs() {ExecutorBase = executor, FormularioValues = formularioDetailValues, TipoOperacao = (TipoOperacaoEnum) Enum.Parse(typeof (TipoOperacaoEnum), operacao)});
                                        }
                                        confirmDetail = SalvarFormulario(executor, formularioDetailValues, operacao, sequenciaLog);
                                        if (formularioDetailExecutando.Eventos.OfflineAfterSaveRegistro != null)
                                        {
                                            formularioDetailExecutando.Eventos.OfflineAfterSaveRegistro(new EventoFormularioOfflineArgs() {ExecutorBase = executor, FormularioValues = formularioDetailValues, TipoOperacao = (TipoOperacaoEnum) Enum.Parse(typeof (TipoOperacaoEnum), operacao)});
                                        }
                                    }

                                    confirmTrigger = ExecutaTrigger(formularioDetailValues, operacao, TriggerFormulario.ETipoAcao.After);
                                    // Se for um erro retorna o erro na controller...
                                    if (confirmTrigger != null && !confirmTrigger.Sucesso)
                                    {
                                        if ( executarRollbackTransacao )
                                            executor.RollbackTransaction();
                                        return Json(confirmTrigger, JsonRequestBehavior.AllowGet);
                                    }
                                }


                                if (confirmDetail != null)
                                {
                                    if (!confirmDetail.Sucesso)
                                    {
                                        throw new Exception(confirmDetail.Mensagem);
                                    }
                                    confirm.Sucesso = confirmDetail.Sucesso;
                                    confirm.Mensagem = confirm.Mensagem + (" " + confirmDetail.Mensagem);
                                }
                            }


                            // Verifica se existe o evento para chamar o AfterSave para formularioDetail	
                            if (formularioExecutando.Id != formularioDetailExecutando.Id) // IMPORTANTE: Caso o formulário de detalhe for o mesmo do master não irá executar o evento, pois isto fará com que seja executado duas vezes o evento before master e detail
                            {
                                if (formularioDetailExecutando.Eventos.AfterSave != null)
                                {
                                    var eventoAfter = new EventoFormularioArgs() {ExecutorBase = executor, FormularioDto = formularioDetailDto, ParametrosEventos = formulario.ParametrosEventos};
                                    formularioDetailExecutando.Eventos.AfterSave(eventoAfter);
                                }
                            }
                        }
                    }
                }

                // Se o resultado for diverdente de erro tenta executar as demais triggers...
                if (confirm.Sucesso)
                {
                    // Por ultimo chama as triggers de depois de salvar o registro
                    confirmTrigger = ExecutaTrigger(formularioValues, formulario.TipoOperacao.ToString(), TriggerFormulario.ETipoAcao.After);
                    // Se for um erro retorna o erro na controller...
                    if (confirmTrigger != null && !confirmTrigger.Sucesso)
                    {
                        if (executarRollbackTransacao)
                            executor.RollbackTransaction();
                        return Json(confirmTrigger, JsonRequestBehavior.AllowGet);
                    }

                    // Verifica se existe o evento para formularioMaster
                    if (formularioExecutando.Eventos.AfterSave != null)
                    {
                        var eventoAfter = new EventoFormularioArgs() {ExecutorBase = executor, FormularioDto = confirmMaster.FormularioDto, ValuesDetail = valuesDetail, ParametrosEventos = formulario.ParametrosEventos};
                        formularioExecutando.Eventos.AfterSave(eventoAfter);
                    }

                    if (executarRollbackTransacao)
                        executor.CommitTransaction();

                    confirm.Mensagem = "Registro gravado com sucesso !";

                    // Preenche com os dados que serão atualizados na tela
                    var formularioTransacao = new FormularioTransacaoDto();
                    formularioTransacao.Id = formularioMaster.Id;
                    formularioTransacao.TipoOperacao = formularioMaster.TipoOperacao;
                    var listaCampos = new List<CampoFormularioTransacaoDto>();

                    // Isso faz ter a informação de todos os IDs e o valor preenchido pelo usuário (IMPORTANTE: Faz isso, pois o ID poder ser atualizado pelo usuário chamando a método formularioValues.SetValues)
                    formularioValues.SincronizaValorFormularioDto(confirmMaster.FormularioDto);

                    // Preenche a lista de campos do FormularioTransacao
                    foreach (CampoFormularioDto campo in confirmMaster.FormularioDto.ListaCampos)
                    {
                        listaCampos.Add(new CampoFormularioTransacaoDto() {Id = campo.Id, CampoTabela = campo.CampoTabela, Valor = campo.Valor, CampoHtml = campo.CampoHtml});
                    }

                    formularioTransacao.ListaCampos = listaCampos;
                    confirm.FormularioTransacaoDto = formularioTransacao;

                }
                else if ( executarRollbackTransacao )
                    executor.RollbackTransaction();
            }
            catch (Exception)
            {
                if (executarRollbackTransacao)
                    executor.RollbackTransaction();
                throw;
            }


            return Json(confirm, JsonRequestBehavior.AllowGet);
        }

        public ConfirmResult DeleteFormulario(Executor executor, FormularioValues formularioValues, int? idLog )
        {
            var confirm = new ConfirmResult();
            executor.OnSalvarLog -= ExecutorOnSalvarLog;
            executor.OnSalvarLog += ExecutorOnSalvarLog;
            try
            {
                confirm.Sucesso = executor.Delete(idLog);
                confirm.Mensagem = confirm.Sucesso ? "Registro excluído com sucesso" : "Erro ao excluir o registro";
                return confirm;
            }
            catch (Exception ex)
            {
                confirm.Sucesso = false;
                confirm.Mensagem = ex.Message;
                return confirm;
            }
        }

        public ConfirmResult ExecutaTrigger(FormularioValues formularioValues, string operacaoCRUD, TriggerFormulario.ETipoAcao tipoAcao)
        {
            var triggerRetorno = new ConfirmResult();
            bool operacaoInsert = operacaoCRUD == "Insert";
            bool operacaoDelete = operacaoCRUD == "Delete";

            var resultado = new ConfirmResult();
            resultado.Sucesso = true;

            // Mensagem de alerta do trigger
            if (tipoAcao == TriggerFormulario.ETipoAcao.Before)
            {
                if (operacaoInsert)
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.Before, formularioValues, out resultado))
                        return resultado;
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out resultado))
                        return resultado;

                }
                else if (operacaoDelete)
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.Before, formularioValues, out resultado))
                        return resultado;
                }
                else
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.Before, formularioValues, out resultado))
                        return resultado;
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out resultado))
                        return resultado;
                }
            }
            else
            {
                if (operacaoInsert)
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.After, formularioValues, out resultado))
                        return resultado;
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out resultado))
                        return resultado;

                }
                else if (operacaoDelete)
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.After, formularioValues, out resultado))
                        return resultado;
                }
                else
                {
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.After, formularioValues, out resultado))
                        return resultado;
                    if (!ExecutarTrigger(triggerRetorno, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out resultado))
                        return resultado;
                }
            }

            return resultado;        
        }

        public ConfirmResult SalvarFormulario(Executor executor, FormularioValues formularioValues, string operacaoCRUD, int?  idLog)
        {

            bool operacaoInsert = operacaoCRUD == "Insert";
            var confirm = new ConfirmResult();

            try
            {
                executor.OnSalvarLog -= ExecutorOnSalvarLog;
                executor.OnSalvarLog += ExecutorOnSalvarLog;
                confirm.Sucesso = operacaoInsert ? executor.Insert(idLog) : executor.Update(idLog);

                if (confirm.Sucesso)
                {
                    confirm.Mensagem = string.Format("Registro gravado com sucesso");

                    // Retorna os dados preenchido por causo do Insert que retorna o ID no caso de id serial...
                    confirm.FormularioDto = formularioValues.SetValoresFormularioDto();
                }
                else
                    confirm.Mensagem = "Erro ao gravar o registro";

                return confirm;
            }
            catch (Exception ex)
            {
                confirm.Sucesso = false;
                confirm.Mensagem = ex.Message;
                return confirm;
            }
        }
        #endregion           
      
        #region "Save Formulario - Submit"
        [HttpPost]
        public JsonResult SaveRegistroFormularioSubmit(FormCollection formCollection)
        {
            var formularioDetail = formCollection["idFormulario"] == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formCollection["idFormulario"]);
            FormularioDto formDto = FormularioDto.GetDto(formularioDetail);

            formDto.TipoOperacao = (TipoOperacaoEnum) Enum.Parse(typeof (TipoOperacaoEnum), formCollection["TipoOperacao"]);
            if (!formDto.FormularioAutenticado())
                throw new IxviniaWebException("A Empresa foi alterada, a ação não poderá ser executada");

            var files = Request.Files;
            // Percorre todos os campos do formCollection
            foreach (var param in formCollection.AllKeys)
            {

                // Ignora os campos que são justamente os splitter (idFormulario/TipoOperacao)
                if (param != "idFormulario" && param != "TipoOperacao")
                {
                    // Verifica se o parâmetro recebido é um campo do formulário
                    CampoFormularioDto campoFormulario = formDto.ListaCampos.FirstOrDefault(f => f.CampoHtml == param);
                    if (campoFormulario != null)
                    {
                        // Se o tipo de dados não for binário coloca o valor string
                        if (campoFormulario.Tipo != CampoFormulario.TipoBanco.Binario)
                        {
                            if (campoFormulario.Tipo == CampoFormulario.TipoBanco.Boolean)
                            {
                                campoFormulario.Valor = formCollection[param] == "false" ? "0" : "1";
                            }
                            else
                                campoFormulario.Valor = formCollection[param];
                        }
                    }
                }
            }

            // Abre a lista de arquivos que está no HttpFileCollectionBase do request e percorre
            if (files != null)
            {
                foreach (var arquivo in files.AllKeys)
                {
                    // Verifica se é um campo de arquivo do CampoFormulario
                    CampoFormularioDto campoFormulario = formDto.ListaCampos.FirstOrDefault(f => f.CampoHtml == arquivo);
                    if (campoFormulario != null)
                    {
                        // Converte o array de bytes para uma string de base64 para ficar igual a tela MVC (que aceita somente caracter)
                        HttpPostedFileBase arquivoUpload = files[arquivo];
                        byte[] arrayArquivo = new byte[arquivoUpload.InputStream.Length];
                        arquivoUpload.InputStream.Read(arrayArquivo, 0, arrayArquivo.Length);
                        campoFormulario.Valor = Convert.ToBase64String(arrayArquivo);
                    }

                    // Verifica se contém o campo Extensão
                    string nomeExtensao = string.Format("{0}_Extensao", arquivo);
                    CampoFormularioDto campoExtensao = formDto.ListaCampos.FirstOrDefault(f => f.CampoHtml == nomeExtensao);
                    if (campoExtensao != null)
                        campoExtensao.Valor = Path.GetExtension(files[arquivo].FileName);

                    // Verifica se contém o campo com o nome
                    string nomeArquivo = string.Format("{0}_Nome", arquivo);
                    CampoFormularioDto campoNomeArquivo = formDto.ListaCampos.FirstOrDefault(f => f.CampoHtml == nomeArquivo);
                    if (campoNomeArquivo != null)
                        campoNomeArquivo.Valor = files[arquivo].FileName;
                }
            }

            // Salva o registro doi FormularioDto
            return SaveRegistroFormulario(formDto);
        }
        #endregion

        // Esta função irá substituir o método ExecutarTrigger, que irá executar mas não retornar caso tenha retorno
        private bool ExecutarTrigger(ConfirmResult confirm, TriggerFormulario.EAcao acao, TriggerFormulario.ETipoAcao tipoAcao, FormularioValues formularioValues,
            out JsonResult retornoJsonTrigger)
        {
            ConfirmResult confirmacaoTrigger = ExecuteTriggersFormulario(formularioValues, acao, tipoAcao);
            confirm.TriggerResultado.AddRange(confirmacaoTrigger.TriggerResultado);
            // Verifica se um dos triggers está retornando um erro e aborta a chamada
            if (!confirmacaoTrigger.Sucesso && (TriggerFormulario.EMensagem) Enum.Parse(typeof (TriggerFormulario.EMensagem), confirmacaoTrigger.TipoMensagem) == TriggerFormulario.EMensagem.Erro)
            {
                // Retorna o erro...
                retornoJsonTrigger = Json(confirmacaoTrigger, JsonRequestBehavior.AllowGet);
                return false;
            }
            else
            {
                if (confirmacaoTrigger.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
                    confirm.TipoMensagem = confirmacaoTrigger.TipoMensagem;
                retornoJsonTrigger = null;
                return true;
            }
        }

        #region "Executar Trigger"

        private bool ExecutarTrigger(ConfirmResult confirm, TriggerFormulario.EAcao acao, TriggerFormulario.ETipoAcao tipoAcao, FormularioValues formularioValues,
            out ConfirmResult retornoJsonTrigger)
        {
            ConfirmResult confirmacaoTrigger = ExecuteTriggersFormulario(formularioValues, acao, tipoAcao);
            confirm.TriggerResultado.AddRange(confirmacaoTrigger.TriggerResultado);
            // Verifica se um dos triggers está retornando um erro e aborta a chamada
            if (!confirmacaoTrigger.Sucesso && (TriggerFormulario.EMensagem) Enum.Parse(typeof (TriggerFormulario.EMensagem), confirmacaoTrigger.TipoMensagem) == TriggerFormulario.EMensagem.Erro)
            {
                // Retorna o erro...
                retornoJsonTrigger = confirmacaoTrigger;
                return false;
            }
            else
            {
                if (confirmacaoTrigger.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
                    confirm.TipoMensagem = confirmacaoTrigger.TipoMensagem;
                retornoJsonTrigger = null;
                return true;
            }
        }
        #endregion
    }
}
