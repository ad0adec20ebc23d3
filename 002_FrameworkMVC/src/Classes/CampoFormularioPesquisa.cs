/*
 * Describes a lookup field on a form: which search form and select to use, the kind of search and
 * which column gives the description. Each Set method assigns a property and returns the same
 * instance, so calls can be chained. Search parameters and search values are kept as strings of
 * "key=value;" pairs: the Add methods append to them and the GetDictionary methods split them back
 * into dictionaries. SetParametros rebuilds the value string from the parameter string. For XML
 * serialization, the ConsultaSimples object is skipped and only its id is kept.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Models;

#endregion

namespace FrameworkMVC.Classes
{
    [System.Xml.Serialization.XmlRoot]
    public class CampoFormularioPesquisa:CampoFormulario
    {
        #region Campos desserializados da Session

        /// <summary>
        /// Raw "key=value;" strings; both stay null until the first Add call or assignment.
        /// </summary>
        private string _ParametrosPesquisa;
        private string _ValoresPesquisa; 
        #endregion

        #region  Propriedades

        #region Propriedades acessadas pelo Gerenciador de Formulários
        private ConsultaSimples _FormularioPesquisa;
        private string _IdFormularioPesquisa;
        private string _SelectPesquisa;
        private Formulario.ETipoPesquisa _TipoPesquisa;
        private string _CampoDescricaoPesquisa;

        #endregion

        #region Propriedades de use comum
        /// <summary>
        /// The parameterless constructor sets the lookup defaults, and XmlSerializer needs it to
        /// create instances.
        /// </summary>
        public CampoFormularioPesquisa()
        {
            TipoOrigem = Formulario.TipoCampo.Pesquisa;
            TipoPesquisa = Formulario.ETipoPesquisa.BancoExterno;
            CampoHtml = TipoCampoHtml.PesquisaField;
        }

        /// <summary>
        /// Chains to this() so the defaults are set before the field registers itself on the form;
        /// a null formulario throws NullReferenceException.
        /// </summary>
        public CampoFormularioPesquisa(Formulario formulario)
            :this()
        {
            formulario.AddCampoPesquisa(this);
        }

        /// <summary>
        /// Not written to XML; IdFormularioPesquisa is the serialized way to identify the search
        /// form.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual ConsultaSimples FormularioPesquisa
        {
            get { return _FormularioPesquisa; }
            set { _FormularioPesquisa = value; }
        }

        /// <summary>
        /// Chaining setter: assigns through the property and returns this.
        /// </summary>
        public CampoFormularioPesquisa SetFormularioPesquisa(ConsultaSimples value)
        {
            FormularioPesquisa = value;
            return this;
        }

        [System.Xml.Serialization.XmlElement]
        public virtual string IdFormularioPesquisa
        {
            get { return _IdFormularioPesquisa; }
            set { _IdFormularioPesquisa = value; }
        }

        public CampoFormularioPesquisa SetIdFormularioPesquisa(string value)
        {
            IdFormularioPesquisa = value;
            return this;
        }


        [System.Xml.Serialization.XmlElement]
        public virtual string SelectPesquisa
        {
            get { return _SelectPesquisa; }
            set { _SelectPesquisa = value; }
        }

        public CampoFormularioPesquisa SetSelectPesquisa(string value)
        {
            SelectPesquisa = value;
            return this;
        }

        [System.Xml.Serialization.XmlElement]
        public virtual Formulario.ETipoPesquisa TipoPesquisa
        {
            get { return _TipoPesquisa; }
            set { _TipoPesquisa = value; }
        }

        public CampoFormularioPesquisa SetTipoPesquisa(Formulario.ETipoPesquisa value)
        {
            TipoPesquisa = value;
            return this;
        }

        [System.Xml.Serialization.XmlElement]
        public virtual string CampoDescricaoPesquisa
        {
            get { return _CampoDescricaoPesquisa; }
            set { _CampoDescricaoPesquisa = value; }
        }

        public CampoFormularioPesquisa SetCampoDescricaoPesquisa(string value)
        {
            CampoDescricaoPesquisa = value;
            return this;
        }

        [System.Xml.Serialization.XmlElement]
        public string ParametrosPesquisa
        {
            get { return _ParametrosPesquisa; }
            set { _ParametrosPesquisa = value; }
        }

        public CampoFormularioPesquisa SetParametrosPesquisa(string value)
        {
            ParametrosPesquisa = value;
            return this;
        }

        /// <summary>
        /// Has no setter, so its content only changes through AddValorPesquisa(chave, valor) and
        /// SetParametros.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public virtual string ValoresPesquisa
        {
            get { return _ValoresPesquisa; }
        } 
        #endregion

        #endregion


        #region Métodos usados no servidor

        /// <summary>
        /// Splits on ';', dropping empty pieces, then splits each piece on '='; e.g. "a=1;b=2;"
        /// gives {a:"1", b:"2"}. A piece without '=' throws IndexOutOfRangeException, a repeated
        /// key throws ArgumentException from ToDictionary, and any text after a second '=' in a
        /// piece is dropped.
        /// </summary>
        public virtual Dictionary<string, string> GetDictionaryParametrosPesquisa()
        {
            if (String.IsNullOrEmpty(_ParametrosPesquisa))
            {
                return new Dictionary<string, string>();
            }

            var splits=_ParametrosPesquisa.Split(new char[] { ';'}, StringSplitOptions.RemoveEmptyEntries);

            var dict = splits.Select(part => part.Split('=')).ToDictionary(split => split[0], split => split[1]);

            return dict;
        }

        /// <summary>
        /// Same parsing as GetDictionaryParametrosPesquisa, applied to the value string.
        /// </summary>
        public virtual Dictionary<string, string> GetDictionaryValoresPesquisa()
        {
            if (String.IsNullOrEmpty(_ValoresPesquisa))
            {
                return new Dictionary<string, string>();
            }

            var splits = _ValoresPesquisa.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            var dict = splits.Select(part => part.Split('=')).ToDictionary(split => split[0], split => split[1]);

            return dict;
        }


        /// <summary>
        ///  Adiciona um parametro para pesquisa
        /// </summary>
        /// <param name="chave"></param>
        /// <param name="valor"></param>
        public virtual void AddParametroPesquisa(string chave, string valor)
        {
            // Appends "chave=valor;"; on a null string += acts as if it were empty, so the first
            // call gives just "chave=valor;". A ';' or '=' inside chave or valor changes how the
            // string splits later.
            var parametro = string.Format("{0}={1};", chave, valor);

            _ParametrosPesquisa += parametro;

        }


        /// <summary>
        ///  Adiciona um valor para pesquisa
        /// </summary>
        /// <param name="chave"></param>
        /// <param name="valor"></param>
        public virtual void AddValorPesquisa(string chave, string valor)
        {
            // Appends to the value string in the same "chave=valor;" format.
            var parametro = string.Format("{0}={1};", chave, valor);

            _ValoresPesquisa += parametro;

        }

        /// <summary>
        ///  Adiciona um valor para pesquisa
        /// </summary>
        /// <param name="valor"></param>
        public virtual string AddValorPesquisa(string valor)
        {
            // This overload changes no state; it only returns the value followed by ';', e.g. "7"
            // gives "7;".
            var parametro = string.Format("{0};", valor);

            return parametro;

        }

        /// <summary>
        ///  Recupera os dados dos parametros informadors no formulario
        /// </summary>
        /// <param name="campoFormularioDto"></param>
        public virtual void SetParametros(CampoFormularioDto campoFormularioDto)
        {
            // The value string is reset and then refilled from every parameter pair, e.g.
            // parameters "a=1;b=2;" leave values "a=1;b=2;".
            var dictionary = GetDictionaryParametrosPesquisa();
            
            _ValoresPesquisa="";

            foreach (var item in dictionary)
            {         
                AddValorPesquisa(item.Key,item.Value);
            }

        }
        #endregion
    }
}
