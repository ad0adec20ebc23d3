using System;
using System.Web;
using System.Xml.Serialization;
using static FrameworkMVC.Classes.CampoFormulario;

namespace FrameworkMVC.Classes.Consulta
{
    /// <summary>
    /// Classe que representa os campos chave, os campos pertencentes a chave primaria das tabelas informadas na consulta
    /// </summary>
    public class CampoConsulta : ICloneable
    {
        /// <summary>
        /// Every member is virtual, and each property has a Set method that assigns through the
        /// property and returns this, so calls can be chained. An override of a property therefore
        /// also applies when the fluent setter is used.
        /// </summary>
        private string idCampo;
        /// <summary>
        /// Propriedade que identificará o campo, utilizado para localizar o campo no formulario web
        /// </summary>
        public virtual string IdCampo
        {
            get { return idCampo; }
            set
            {
                idCampo = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade IdCampo
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade IdCampo</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetIdCampo(string value)
        {
            IdCampo = value;
            return this;
        }

        /// <summary>
        /// Back-reference to the owning query, excluded from XML serialization. After an XML round
        /// trip it stays null until assigned again, and Equals then matches only fields whose
        /// Consulta is also null.
        /// </summary>
        private ConsultaSimples consulta;
        /// <summary>
        /// Propriedade que representa a consulta na qual a instancia do campo consulta está presente
        /// </summary>
        [XmlIgnore]
        public virtual ConsultaSimples Consulta
        {
            get { return consulta; }
            set
            {
                consulta = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Consulta
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Consulta</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetConsulta(ConsultaSimples value)
        {
            Consulta = value;
            return this;
        }

        private string campoTabela;
        /// <summary>
        /// Propriedade que representa o campo de tabela afetará no banco de dados
        /// </summary>
        public virtual string CampoTabela
        {
            get { return campoTabela; }
            set
            {
                campoTabela = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade CampoTabela
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade CampoTabela</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetCampoTabela(string value)
        {
            CampoTabela = value;
            return this;
        }

        /// <summary>
        /// This is a separate value from CampoTabela. Nothing in this class copies one into the
        /// other, so each must be set on its own.
        /// </summary>
        private string campoTabelaOriginal;
        /// <summary>
        /// Propriedade que representa o campo de tabela originalmente com o valor informado (que ira terminar em Campo Tabela sem as alterações de dados)
        /// </summary>
        public virtual string CampoTabelaOriginal
        {
            get { return campoTabelaOriginal; }
            set
            {
                campoTabelaOriginal = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade CampoTabelaOriginal
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade CampoTabelaOriginal</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetCampoTabelaOriginal(string value)
        {
            CampoTabelaOriginal = value;
            return this;
        }

        private string label;
        /// <summary>
        /// Propriedade que representa o Texto/Valor que será gerado na aba de opções
        /// </summary>
        public virtual string Label
        {
            get { return label; }
            set
            {
                label = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Label
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Label</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetLabel(string value)
        {
            Label = value;
            return this;
        }

        private int tamanho;
        /// <summary>
        /// Propriedade que representa o tamanho do campo (no formulario web será [tamanho] - [tamanho/2])
        /// </summary>
        public virtual int Tamanho
        {
            get { return tamanho; }
            set
            {
                tamanho = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Tamanho
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Tamanho</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetTamanho(int value)
        {
            Tamanho = value;
            return this;
        }

        private int posicaoColuna;
        /// <summary>
        /// Propriedade que representa a posição do campo em ordem crescente que será usado na pesquisa com DataGrid
        /// </summary>
        public virtual int PosicaoColuna
        {
            get { return posicaoColuna; }
            set
            {
                posicaoColuna = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade PosicaoColuna
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade PosicaoColuna</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetPosicaoColuna(int value)
        {
            PosicaoColuna = value;
            return this;
        }

        private bool visivel;
        /// <summary>
        /// Propriedade que representa se o campo deverá estar visivel (padrão: true)
        /// </summary>
        public virtual bool Visivel
        {
            get { return visivel; }
            set
            {
                visivel = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Visivel
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Visivel</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetVisivel(bool value)
        {
            Visivel = value;
            return this;
        }

        private string mascara;
        /// <summary>
        /// Propriedade que representa a máscara utilizada para confirmar se o valor tá correto
        /// </summary>
        public virtual string Mascara
        {
            get { return mascara; }
            set
            {
                mascara = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Mascara
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Mascara</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetMascara(string value)
        {
            Mascara = value;
            return this;
        }

        private string valor;
        /// <summary>
        /// Propriedade que pode representar o Valor, caso esse campo consulta represente um campo de uma subconsulta em que essa propriedade será utilizada como "Filtro"
        /// Em outros tipos de campo esse campo pode ser utilizado para armazenar um valor fixo, um valor que vem de uma API ou para armazenar o resultado da consulta e mostrar no formulario
        /// Exemplo -> pacote de servico - no formulario não realizo a consulta no formulario mesmo, mas utilizo o valor para mostrar o Pacote de Servico em que o cliente tá assinado
        /// </summary>
        public virtual string Valor
        {
            get { return valor; }
            set
            {
                valor = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Valor
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Valor</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetValor(string value)
        {
            Valor = value;
            return this;
        }

        /// <summary>
        /// TipoBanco comes from CampoFormulario through the using static directive. The constructor
        /// sets it to TipoBanco.String, so a field built with new reports String until SetTipo is
        /// called.
        /// </summary>
        private TipoBanco tipo;
        /// <summary>
        /// Propriedade que representa o tipo do campo em banco (String, DateTime, Char, Bool, Int, Float, Decimal)
        /// </summary>
        public virtual TipoBanco Tipo
        {
            get { return tipo; }
            set
            {
                tipo = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Tipo
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Tipo</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetTipo(TipoBanco value)
        {
            Tipo = value;
            return this;
        }

        private string alias;
        /// <summary>
        /// Propriedade que representa o nome pelo qual a consulta será identificada dentro da tabela referente ao campo consulta (da FROM)
        /// </summary>
        public virtual string Alias
        {
            get { return alias; }
            set
            {
                alias = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade Alias
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade Alias</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetAlias(string value)
        {
            Alias = value;
            return this;
        }

        private string campoDescricaoPesquisa;
        /// <summary>
        /// Propriedade que representa a descrição do campo consulta que será utilizada na pesquisa unificada
        /// </summary>
        public virtual string CampoDescricaoPesquisa
        {
            get { return campoDescricaoPesquisa; }
            set
            {
                campoDescricaoPesquisa = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade CampoDescricaoPesquisa
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade CampoDescricaoPesquisa</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetCampoDescricaoPesquisa(string value)
        {
            CampoDescricaoPesquisa = value;
            return this;
        }

        /// <summary>
        /// Defaults to true in the constructor. Only an explicit false takes the field out of the
        /// generated search filter.
        /// </summary>
        private bool flagFiltro;
        /// <summary>
        /// Propriedade que representa se o campo consulta participará do filtro da pesquisa do formulario gerado (padrão: true) -> ao não utilizar esse campo ele será ignorado da pesquisa (assim podendo ficar preenchido manualmente no código)
        /// </summary>
        public virtual bool FlagFiltro
        {
            get { return flagFiltro; }
            set
            {
                flagFiltro = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade FlagFiltro
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade FlagFiltro</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetFlagFiltro(bool value)
        {
            FlagFiltro = value;
            return this;
        }

        /// <summary>
        /// Defaults to false in the constructor. SetFlagSelecionadoPesquisaUnificada() with no
        /// argument always sets it to true, and the bool overload is needed to clear it.
        /// </summary>
        private bool flagSelecionadoPesquisaUnificada;
        /// <summary>
        /// Propriedade que representa se o campo consulta está sendo selecionado na pesquisa unificada (utilizar o método SetFlagSelecionadoPesquisaUnificada() ou SetFlagSelecionadoPesquisaUnificada(bool))
        /// </summary>
        public virtual bool FlagSelecionadoPesquisaUnificada
        {
            get { return flagSelecionadoPesquisaUnificada; }
            set
            {
                flagSelecionadoPesquisaUnificada = value;
            }
        }
        /// <summary>
        /// Método fluent para utilização da propriedade FlagSelecionadoPesquisaUnificada
        /// </summary>
        /// <param name="value">Propriedade que representa o valor a ser atribuido a propriedade FlagSelecionadoPesquisaUnificada</param>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetFlagSelecionadoPesquisaUnificada(bool value)
        {
            FlagSelecionadoPesquisaUnificada = value;
            return this;
        }
        /// <summary>
        /// Método fluent para utilização da propriedade FlagSelecionadoPesquisaUnificada -> atribuindo o valor true a propriedade
        /// </summary>
        /// <returns>Retorna a intancia da classe CampoConsulta</returns>
        public virtual CampoConsulta SetFlagSelecionadoPesquisaUnificada()
        {
            // This parameterless overload only ever sets true. It never toggles the flag.
            FlagSelecionadoPesquisaUnificada = true;
            return this;
        }

        /// <summary>
        /// Implementação do Equals (Verifica se a instancia é do mesmo tipo e se as propriedades IdCampo e Consulta estão com o mesmo valor)
        /// OBS: O REFERENCE EQUALS ERA PARA IR ANTES DO FOR NULL, PARA EVITAR O LOOP INFINITO
        /// </summary>
        /// <param name="obj">Objeto a ser comparado com o atual</param>
        /// <returns>True caso os dois objetos forem "iguais", false caso não</returns>
        public override bool Equals(object obj)
        {
            // A null argument returns false before anything else is read. The same instance
            // returns true without comparing any properties.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            // Any object that is not a CampoConsulta, or a type derived from it, returns false
            // here.
            CampoConsulta converted = obj as CampoConsulta;
            if (converted == null)
                return false;

            // Identity is the pair (Consulta, IdCampo) and no other property counts. IdCampo is
            // compared by string value, case-sensitive. Consulta is compared with ==, so unless
            // ConsultaSimples overloads that operator it must be the same instance. Two fields
            // with a null IdCampo under the same Consulta count as equal.
            if (converted.Consulta == this.Consulta && converted.IdCampo == this.IdCampo)
                return true;

            return false;
        }
        /// <summary>
        /// Implementação do GetHashCode -> utilizando a propriedade IdCampo, coerente com o Equals (usado para identificar uma determinada instancia quando montado o dicionário)
        /// </summary>
        /// <returns>Retorna o resultado do GetHashCode da propriedade IdCampo (0 quando nula)</returns>
        public override int GetHashCode()
        {
            return IdCampo != null ? IdCampo.GetHashCode() : 0;
        }
        /// <summary>
        /// Insere na propriedade Tipo o valor padrão "TipoBanco.String"
        /// </summary>
        public CampoConsulta()
        {
            // These are the defaults for every field built with new. The calls go through the
            // virtual setters, so a derived override runs here before the derived constructor
            // body.
            this.Tipo = TipoBanco.String;
            this.Visivel = true;
            this.FlagFiltro = true;
            // Flags set here: Visivel true, FlagFiltro true, FlagSelecionadoPesquisaUnificada
            // false.
            this.FlagSelecionadoPesquisaUnificada = false;
        }
        /// <summary>
        /// Implementação do Clone -> Padrão
        /// </summary>
        /// <returns>Instancia da classe atual</returns>
        public virtual object Clone()
        {
            // This is a shallow copy. The clone shares the same Consulta instance and keeps the
            // same IdCampo, so Equals reports the clone as equal to the original. Strings are
            // immutable, so later setter calls on either object do not affect the other.
            return this.MemberwiseClone();
        }
    }
}
