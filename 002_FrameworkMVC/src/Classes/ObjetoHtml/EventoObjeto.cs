/*
 * Describes one form event, attached to the whole form, to one CampoFormulario or to one
 * ObjetoHtml, with TipoEvento recording which. SetCampoFormulario and SetObjetoHtml set the target
 * and the kind together and clear the other target, so calling them instead of the raw properties
 * keeps all three in step. Equality and hashing use only TipoEvento, IdEvento and NomeEvento.
 */
using System.Xml.Serialization;
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class EventoObjeto
    {
        private int _idEvento;
        private string _nomeEvento;
        private bool _itemSalvo;
        private Formulario _formularioPai;
        private TipoEventoEnum _tipoEvento;
        private CampoFormulario _campoFormulario;
        private ObjetoHtml _objetoHtml;
        private string _metodoSistema;
        private string _metodoCliente;

        public virtual int IdEvento
        {
            get { return _idEvento; }
            set { _idEvento = value; }
        }

        public virtual string NomeEvento
        {
            get { return _nomeEvento; }
            set { _nomeEvento = value; }
        }

        public virtual bool ItemSalvo
        {
            get { return _itemSalvo; }
            set { _itemSalvo = value; }
        }

        /// <summary>
        /// Left out of XmlSerializer output, so a deserialized event comes back with no parent
        /// form.
        /// </summary>
        [XmlIgnore()]
        public virtual Formulario FormularioPai
        {
            get { return _formularioPai; }
            set { _formularioPai = value; }
        }
        public virtual TipoEventoEnum TipoEvento
        {
            get { return _tipoEvento; }
            set { _tipoEvento = value; }
        }
        public virtual CampoFormulario CampoFormulario
        {
            get { return _campoFormulario; }
            set { _campoFormulario = value; }
        }
        public virtual void SetCampoFormulario(CampoFormulario campoFormulario)
        {
            CampoFormulario = campoFormulario;
            TipoEvento = TipoEventoEnum.CampoFormulario;
            ObjetoHtml = null;
        }
        public virtual ObjetoHtml ObjetoHtml
        {
            get { return _objetoHtml; }
            set { _objetoHtml = value; }
        }
        public virtual void SetObjetoHtml(ObjetoHtml objetoHtml)
        {
            ObjetoHtml = objetoHtml;
            TipoEvento = TipoEventoEnum.ObjetoHtml;
            CampoFormulario = null;
        }
        /// <summary>
        /// Changes only the kind; any CampoFormulario or ObjetoHtml already set stays in place.
        /// </summary>
        public virtual void SetEventoFormulario()
        {
            TipoEvento = TipoEventoEnum.Formulario;
        }
        public virtual string MetodoSistema
        {
            get { return _metodoSistema; }
            set { _metodoSistema = value; }
        }
        public virtual string MetodoCliente
        {
            get { return _metodoCliente; }
            set { _metodoCliente = value; }
        }

        /// <summary>
        /// Outside code must supply a parent form, but subclasses can still create an event without
        /// one.
        /// </summary>
        protected EventoObjeto()
        {
        }

        public EventoObjeto(Formulario formularioPai)
        {
            FormularioPai = formularioPai;
        }

        /// <summary>
        /// Parent form and target are ignored, so two events with the same kind, name and IdEvento
        /// 0 compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as EventoObjeto;
            if (other == null) return false;
            if ((other.TipoEvento == TipoEvento) && (other.IdEvento == IdEvento) && (other.NomeEvento == NomeEvento))
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + TipoEvento.GetHashCode();
            hash = (hash * 7) + IdEvento.GetHashCode();
            // A null name adds 0, matching Equals, where two null names count as equal. Example:
            // kind Formulario (0), id 5 and a null name give ((13*7+0)*7+5)*7+0 = 4494.
            hash = (hash * 7) + (NomeEvento != null ? NomeEvento.GetHashCode() : 0);
            return hash;
        }


        public enum TipoEventoEnum
        {
            Formulario,
            CampoFormulario,
            ObjetoHtml
        }
    }
}
