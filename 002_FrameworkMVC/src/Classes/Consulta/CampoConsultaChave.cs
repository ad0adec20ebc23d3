using System;
using System.Web;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.Consulta {
    /// <summary>
    /// Classe que representa o dado chave dos campos que são chave dos das tabelas informadas na consulta
    /// </summary>
    public class CampoConsultaChave {
        /// <summary>
        /// Enum de quando há mais de 1 campo chave, para saber a utilização para fazer insert/select/update/delete/...
        /// </summary>
        public enum TipoChave {
            /// <summary>
            /// Quando o campo chave é um auto-incremento no banco, nesse caso no banco estaria representado por Identity (0, 1) e entraria no Insert por padrão
            /// Uma tabela pode ter campos auto-incremento e campos que entrariam no insert normalmente
            /// </summary>
            AutoIncremento,
            Sequencia,
            /// <summary>
            /// Campo Chave no padrão mais simples possível, entraria no F_SET do F_INSERT R_UPDATE e no F_WHERE de F_DELETE, R_UPDATE e F_SELECT (SELECT * FROM ... WHERE * refere-se a chave)
            /// </summary>
            Simples
        };

        /// <summary>
        /// Persisted key of the linked field. The public constructor copies it from IdCampo once,
        /// so it does not follow later changes to the field's IdCampo.
        /// </summary>
        private string idCampoConsulta;
        /// <summary>
        /// Propriedade que é salva no banco de dados e representa o campo consulta associado ao campo chave
        /// </summary>
        public virtual string IdCampoConsulta
        {
            get { return idCampoConsulta; }
            set
            {
                idCampoConsulta = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade IdCampoConsulta
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade IdCampoConsulta</param>
        /// <returns>Retorna a intancia da classe CampoConsultaChave</returns>
        public virtual CampoConsultaChave SetIdCampoConsulta(string value)
        {
            IdCampoConsulta = value;
            return this;
        }

        /// <summary>
        /// Excluded from XML serialization. After deserialization only IdCampoConsulta remains, and
        /// this reference is null until it is assigned again.
        /// </summary>
        private CampoConsulta campoConsulta;
        /// <summary>
        /// Propriedade que não salva no banco de dados e reprsenta o campo consulta associado ao campo chave
        /// </summary>
        [XmlIgnore]
        public virtual CampoConsulta CampoConsulta
        {
            get { return campoConsulta; }
            set
            {
                campoConsulta = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade CampoConsulta
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade CampoConsulta</param>
        /// <returns>Retorna a intancia da classe CampoConsultaChave</returns>
        public virtual CampoConsultaChave SetCampoConsulta(CampoConsulta value)
        {
            CampoConsulta = value;
            return this;
        }

        /// <summary>
        /// The parameterless constructor leaves this at the enum default, AutoIncremento, the first
        /// member (0). Only the public constructor sets Simples.
        /// </summary>
        private TipoChave tipoChaveBanco;
        /// <summary>
        /// Propriedade em que a instancia da classe informará o tipo da chave em banco
        /// </summary>
        public virtual TipoChave TipoChaveBanco
        {
            get { return tipoChaveBanco; }
            set
            {
                tipoChaveBanco = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade TipoChaveBanco
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade TipoChaveBanco</param>
        /// <returns>Retorna a intancia da classe CampoConsultaChave</returns>
        public virtual CampoConsultaChave SetTipoChaveBanco(TipoChave value)
        {
            TipoChaveBanco = value;
            return this;
        }
        /// <summary>
        /// Construtor vazio da classe CampoConsultaChave
        /// </summary>
        protected CampoConsultaChave()
        {
        }
        /// <summary>
        /// Construtor da classe CampoConsultaChave
        /// </summary>
        /// <param name="campoConsulta">Campo Consulta associado a essa instancia do campo consulta chave</param>
        public CampoConsultaChave(CampoConsulta campoConsulta)
        {
            // A null campoConsulta throws NullReferenceException at the IdCampo read below. By
            // then CampoConsulta and TipoChaveBanco have already been assigned.
            this.CampoConsulta = campoConsulta;
            // Simples is the default for keys built from a field. Call SetTipoChaveBanco to mark
            // an AutoIncremento or Sequencia key.
            this.TipoChaveBanco = TipoChave.Simples;
            // This is a one-time copy of the field's current IdCampo. A null IdCampo is copied as
            // null.
            this.IdCampoConsulta = campoConsulta.IdCampo;
        }
        /// <summary>
        /// Implementação do Equals (Verifica se a instancia é do mesmo tipo e se a propriedade CampoConsulta está com o mesmo valor)
        /// OBS: O REFERENCE EQUALS ERA PARA IR ANTES DO FOR NULL, PARA EVITAR O LOOP INFINITO
        /// </summary>
        /// <param name="obj">Objeto a ser comparado com o atual</param>
        /// <returns>True caso os dois objetos forem "iguais", false caso não</returns>
        public override bool Equals(object obj)
        {
            // A null argument returns false, and the same instance returns true before any
            // property is read.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            CampoConsultaChave converted = obj as CampoConsultaChave;
            if (converted == null)
                return false;
            // == on CampoConsulta is reference comparison, because CampoConsulta defines no
            // operator. Keys wrapping two distinct but Equal fields, such as a field and its
            // Clone, are not equal. Two keys whose CampoConsulta is null are equal.
            if (converted.CampoConsulta == this.CampoConsulta)
                return true;

            return false;
        }
        /// <summary>
        /// Implementação do GetHashCode
        /// </summary>
        /// <returns>Retorna o hash por referência do CampoConsulta associado, coerente com o Equals (Ex: 9299254)</returns>
        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this.CampoConsulta);
        }
    }
}
