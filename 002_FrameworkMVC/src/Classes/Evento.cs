/*
 * Holds the hook points a form can expose: public delegate fields for before and after new, save,
 * delete and select, offline variants for records, client-side save variants, and a string-keyed
 * set of named server events. Each delegate field is null until a handler is assigned. AddEvento
 * registers a named event, or returns the one already there, and GetEvento only looks names up, so
 * an id must pass through AddEvento before GetEvento can find it.
 */
using System.Collections.Generic;
using FrameworkMVC.Code;

namespace FrameworkMVC.Classes
{
    #region Eventos Internos

    public class Eventos
    {
        public delegate void EventoFormulario(EventoFormularioArgs eventArgs);
        /// <summary>
        /// Unlike the other hooks, BeforeSelect gets only the list of field and value parameters,
        /// not a form args object.
        /// </summary>
        public delegate void EventoFormularioBeforeSelect(List<CampoValor> listaParametros);
        public delegate void EventoFormularioOffline(EventoFormularioOfflineArgs eventArgs);
        public delegate void EventoFormularioClient(EventoFormularioClientArgs eventArgs);

        public EventoFormulario BeforeNew;
        public EventoFormulario AfterNew;
        public EventoFormulario BeforeSave;
        public EventoFormulario AfterSave;
        public EventoFormulario BeforeDelete;
        public EventoFormulario AfterDelete;
        public EventoFormularioBeforeSelect BeforeSelect;
        public EventoFormulario AfterSelect;

        public EventoFormularioOffline OfflineBeforeSaveRegistro;
        public EventoFormularioOffline OfflineAfterSaveRegistro;
        public EventoFormularioOffline OfflineBeforeDeleteRegistro;
        public EventoFormularioOffline OfflineAfterDeleteRegistro;

        public EventoFormularioClient BeforeSaveClient;
        public EventoFormularioClient AfterSaveClient;

        #region Eventos Server

        /// <summary>
        /// Filled empty by the constructor; AddEvento and GetEvento both read it directly, so an
        /// override that returns null makes both throw.
        /// </summary>
        protected virtual Dictionary<string, EventoServer> EventosServer { get; set; }

        /// <summary>
        /// Get-or-create: calling it twice with "Salvar" returns the same EventoServer both times,
        /// so handlers assigned after the first call are kept.
        /// </summary>
        public virtual EventoServer AddEvento(string idEvento)
        {
            if (EventosServer.ContainsKey(idEvento))
            {
                return EventosServer[idEvento];
            }
            EventoServer evento = new EventoServer();
            EventosServer.Add(idEvento, evento);
            return evento;
        }

        public virtual EventoServer GetEvento(string idEvento)
        {
            if (EventosServer.ContainsKey(idEvento))
            {
                return EventosServer[idEvento];
            }
            // Unknown ids fail loudly instead of returning null; the message names the missing id.
            throw new IxviniaWebException(string.Format("O Evento {0} não foi encontrado. Método GetEvento().", idEvento));
        }

        #endregion

        public Eventos() : base()
        {
            EventosServer = new Dictionary<string, EventoServer>();
        }
    }

    #endregion

    public class EventoServer
    {        
        /// <summary>
        /// Each named server event carries a single delegate of this type, which receives an
        /// EventoArgs.
        /// </summary>
        public delegate void FormularioEvento(EventoArgs eventArgs);

        public FormularioEvento EventoFormulario;
    }
}
