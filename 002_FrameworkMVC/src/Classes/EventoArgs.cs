/*
 * Argument containers, one per delegate kind in Eventos. EventoArgs goes with named server events,
 * EventoFormularioArgs with the form hooks, the offline args carry one record plus its operation
 * type, and the client args carry form and detail values. All members are public fields that stay
 * null until set.
 */
using System.Collections.Generic;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Classes
{
    public class EventoArgs
    {
        public ExecutorBase ExecutorBase;
        public FormularioDto FormularioDto;
        public ConfirmEvento Confirm;
        public Dictionary<string, object> Parametros;
    }

    public class EventoFormularioArgs
    {
        public ExecutorBase ExecutorBase;
        public FormularioDto FormularioDto;
        public List<FormularioValues> ValuesDetail;
        public List<ParametroEvento> ParametrosEventos;
    }

    public class EventoFormularioOfflineArgs
    {
        public ExecutorBase ExecutorBase;
        public FormularioValues FormularioValues;
        public TipoOperacaoEnum TipoOperacao;
    }

    public class EventoFormularioClientArgs
    {
        public FormularioDto FormularioDto;
        public List<FormularioValues> ValuesDetail;
    }
}
