using System.Collections.Generic;
using System.Web;
using FrameworkMVC.Models;

namespace FrameworkMVC.Models
{
    /// <summary>
    /// Outcome of an operation, returned to the front end.
    /// </summary>
    public class ConfirmResult
    {
        private bool sucesso;
        private string mensagem;
        private string id;
        private FormularioDto formularioDto;

        private FormularioTransacaoDto formularioTransacaoDto;
        private string tipoMensagem;
        private List<TriggerResult> triggerResultado;
        #region Propriedades

    /// <summary>
    /// Always returns true, whatever Sucesso holds; Sucesso carries the real outcome.
    /// </summary>
    public bool success
    {
        get { return true; }
    }

    public bool Sucesso
    {
        get { return sucesso; }
        set { sucesso = value; }
    }

    public string Mensagem
    {
        get { return mensagem; }
        set { mensagem = value; }
    }

    public string Id
    {
        get { return id; }
        set { id = value; }
    }

    public FormularioDto FormularioDto
    {
        get { return formularioDto; }
        set { formularioDto = value; }
    }

    /// <summary>
    /// Utilizado para alimentar o formulário do front end, com base na hora que ele é criado.
    /// </summary>
    public FormularioTransacaoDto FormularioTransacaoDto
    {
        get { return formularioTransacaoDto; }
        set { formularioTransacaoDto = value; }
    }

    public string TipoMensagem
    {
        get { return tipoMensagem; }
        set { tipoMensagem = value; }
    }

    /// <summary>
    /// Esse atributo serve para colocar em ação triggeres/disparadores na camada de front
    /// serve pra realizar ações como atualizar um select de associação toda
    /// vez que altero o registro de um relacionamento, isso me permite manter associações
    /// atualizadas do lado do cliente.
    /// TriggerResultado é o atributo responsável por isso
    /// </summary>
    public List<TriggerResult> TriggerResultado
    {
        get { return triggerResultado; }
        set { triggerResultado = value; }
    }
        #endregion
      /// <summary>
    /// Construtor
    /// </summary>
    public ConfirmResult(string mensagem)
        : this()
    {
        // Runs after the parameterless constructor, so Sucesso is already true here.
        Mensagem = mensagem;
        TriggerResultado = new List<TriggerResult>();
    }

    public ConfirmResult()
    {
        // A new result counts as successful until a caller sets Sucesso to false.
        Sucesso = true;
        // Starts as an empty list rather than null, so callers can add triggers without creating
        // it first.
        TriggerResultado = new List<TriggerResult>();
    }
    }
}
