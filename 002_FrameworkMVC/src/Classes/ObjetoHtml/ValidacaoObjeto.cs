/*
 * Holds one link between a Validacao and a form object, identified by IdObjeto, for a named event,
 * with an active flag and a saved marker. Validacao.AddValidacaoObjeto either appends an instance,
 * setting its Validacao back-reference and ItemSalvo, or copies its event, object id and flag onto
 * an existing entry with the same nonzero IdSequencia. Equality and hashing are value-based over
 * every property, including the owning Validacao.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    using System.Xml.Serialization;

    public class ValidacaoObjeto
    {
        /// <summary>
        /// Zero counts as unassigned: AddValidacaoObjeto never merges an entry whose IdSequencia is
        /// 0, so each such entry is appended as a new item.
        /// </summary>
        public virtual int IdSequencia { get; set; }

        /// <summary>Objeto que esta associado a validação</summary>
        [XmlIgnore]
        public virtual Validacao Validacao { get; set; }

        public virtual string NomeEvento { get; set; }

        /// <summary>Codigo do Objeto TipoObjetoHtmlCampo para a configuração</summary>
        public virtual string IdObjeto { get; set; }

        public virtual bool FlagAtiva { get; set; }

        public virtual bool ItemSalvo { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match, so an instance of a type derived from ValidacaoObjeto is never
            // equal to one here.
            if (obj.GetType() != typeof(ValidacaoObjeto))
            {
                return false;
            }

            return this.Equals((ValidacaoObjeto)obj);
        }

        public virtual bool Equals(ValidacaoObjeto other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.IdSequencia == this.IdSequencia
                && Equals(other.Validacao, this.Validacao)
                && Equals(other.NomeEvento, this.NomeEvento)
                && Equals(other.IdObjeto, this.IdObjeto)
                && other.FlagAtiva.Equals(this.FlagAtiva)
                && other.ItemSalvo.Equals(this.ItemSalvo);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash mixes every property, so it changes whenever any of them is set; null
                // references and false contribute 0, true contributes 1.
                int hashCode = this.IdSequencia;
                hashCode = (hashCode * 397) ^ (this.Validacao != null ? this.Validacao.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.NomeEvento != null ? this.NomeEvento.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.IdObjeto != null ? this.IdObjeto.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.FlagAtiva.GetHashCode();
                hashCode = (hashCode * 397) ^ this.ItemSalvo.GetHashCode();
                return hashCode;
            }
        }
   }
}
