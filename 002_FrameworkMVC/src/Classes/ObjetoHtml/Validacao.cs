namespace FrameworkMVC.Classes.ObjetoHtml
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// A form validation rule, holding a JS method and the list of fields and events it is bound
    /// to.
    /// </summary>
    public class Validacao
   {
        public Validacao()
        {
            ListaValidacaoObjeto = new List<ValidacaoObjeto>();
            ListaValidacaoObjetoExportacao = new List<ValidacaoObjeto>();
        }

        public Validacao(Formulario formulario) : this()
        {
            Formulario = formulario;
        }

        /// <summary>
        /// Zero is treated as "not yet saved" by AddValidacaoObjeto when matching child items.
        /// </summary>
        public virtual int IdSequenciaValidacao { get; set; }

        public virtual string IdValidacao { get; set; }

        /// <summary>Objeto de Forumlario o qual esta validação pertence.</summary>
        [XmlIgnore]  
        public virtual Formulario Formulario { get; set; }

        /// <summary>Método JS que seŕa executado na validação do formulário.</summary>
        public virtual string MetodoValidacao { get; set; }

        /// <summary>Campo para o usuário cadastrar uma mensagem de ajuda(help) caso a validação não passa.
      /// Essa mensagem será retornada ao usuário caso a validação não conseguir ser executada.</summary>
        public virtual string Help { get; set; }

        /// <summary>Flag que indica se a validação será aplicada ou não.</summary>
        public virtual bool FlagAtivaSistema { get; set; }

        /// <summary>Flag que indica se a validação será aplicada ou não no  cliente.</summary>
        public virtual bool FlagAtivaCliente { get; set; }

        /// <summary>Flag que indica se o item já foi cadastrado no sistema.</summary>
        public virtual bool ItemSalvo { get; set; }

        /// <summary>Lista de Objetos que estão sobre influência desta validação.</summary>
        [XmlIgnore]
        public virtual IList<ValidacaoObjeto> ListaValidacaoObjeto { get; set; }

        /// <summary>Lista de Objetos que estão sobre influência desta validação.</summary>
        [XmlIgnore]
        public virtual IEnumerable<ValidacaoObjeto> ValidacoesObjeto
        {
            // Read-only view over ListaValidacaoObjeto; it reflects later changes to the list.
            get { return ListaValidacaoObjeto.AsEnumerable(); }
        }

        /// <summary>Lista de Objetos que estão sobre influência desta validação.</summary>
        public virtual List<ValidacaoObjeto> ListaValidacaoObjetoExportacao { get; set; }

        /// <summary>
        /// Método que adiciona uma Validação a lista de Validações.
        /// </summary>
        /// <param name="validacaoObjeto"></param>
        /// <returns></returns>
        public virtual ValidacaoObjeto AddValidacaoObjeto(ValidacaoObjeto validacaoObjeto)
        {
            // Adds a new binding or merges into an existing one with the same nonzero IdSequencia;
            // items with IdSequencia 0 never match and are always appended, so unsaved duplicates
            // can accumulate.
            var item = this.ListaValidacaoObjeto.FirstOrDefault(x => x.IdSequencia == validacaoObjeto.IdSequencia && validacaoObjeto.IdSequencia != 0);

            if (item == null)
            {
                // Sets the back-reference so the child points to this rule, and marks it saved.
                validacaoObjeto.Validacao = this;
                validacaoObjeto.ItemSalvo = true;
                this.ListaValidacaoObjeto.Add(validacaoObjeto);
            }
            else
            {
                item.FlagAtiva = validacaoObjeto.FlagAtiva;
                item.NomeEvento = validacaoObjeto.NomeEvento;
                item.IdObjeto = validacaoObjeto.IdObjeto;
                item.ItemSalvo = true;

                // Returns the existing instance, not the argument, so callers must use the return
                // value.
                return item;
            }

            return validacaoObjeto;
        }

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

            // Exact type match: an NHibernate proxy or subclass of Validacao is never equal to a
            // plain instance.
            if (obj.GetType() != typeof(Validacao))
            {
                return false;
            }

            return this.Equals((Validacao)obj);
        }

        public virtual bool Equals(Validacao other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares all persisted fields; the child lists are not part of equality.
            return other.IdSequenciaValidacao == this.IdSequenciaValidacao
                && Equals(other.IdValidacao, this.IdValidacao)
                && Equals(other.Formulario, this.Formulario)
                && Equals(other.MetodoValidacao, this.MetodoValidacao)
                && Equals(other.Help, this.Help)
                && other.FlagAtivaSistema.Equals(this.FlagAtivaSistema)
                && other.FlagAtivaCliente.Equals(this.FlagAtivaCliente)
                && other.ItemSalvo.Equals(this.ItemSalvo);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields Equals compares, combined with the multiplier 397;
                // unchecked lets the products wrap on overflow.
                int hashCode = this.IdSequenciaValidacao;
                hashCode = (hashCode * 397) ^ (this.IdValidacao != null ? this.IdValidacao.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Formulario != null ? this.Formulario.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.MetodoValidacao != null ? this.MetodoValidacao.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Help != null ? this.Help.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.FlagAtivaSistema.GetHashCode();
                hashCode = (hashCode * 397) ^ this.FlagAtivaCliente.GetHashCode();
                hashCode = (hashCode * 397) ^ this.ItemSalvo.GetHashCode();
                return hashCode;
            }
        }
    }
}
