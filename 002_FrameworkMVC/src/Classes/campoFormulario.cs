/*
 * Describes one form field: the table column it is bound to, its label, layout, grid display,
 * masks, data type and HTML control kind. It can be serialized to XML, but the owning Formulario
 * is marked XmlIgnore and must be set again after loading. Each SetX method assigns one property
 * and returns the same instance, so a field can be configured in one chained expression. ToHtml
 * picks a renderer class from CampoHtml and hands it this field. Events are not stored on the
 * field: they live in the owning Formulario and are matched to the field by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.HtmlHelpers;
using FrameworkMVC.Models;
using FrameworkMVC.Models.Rib;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Description of Campo.
    /// </summary>
    [XmlRoot]
    [XmlInclude(typeof(CampoFormularioPesquisa))]
    public class CampoFormulario : ICloneable
    {
        #region Public Enumeradors

        /// <summary>
        /// Where the label sits relative to the input. The parameterless constructor defaults this
        /// to Acima.
        /// </summary>
        public enum EPosicao
        {
            LadoEsquerdo = 0,
            Acima = 1
        }

        /// <summary>
        /// Each member has an explicit number, and no member has the value 6, so casting 6 to this
        /// enum gives a value with no name.
        /// </summary>
        public enum TipoBanco
        {
            Inteiro = 0,
            /// <summary>
            /// Retorna uma string
            /// </summary>
            String = 1,

            Decimal = 2,

            DateTime = 3,

            Boolean = 4,

            Time = 5,

            /// <summary>
            /// Tipo byte array
            /// </summary>
            Binario = 7,

            Date = 8
        }

        /// <summary>
        /// Each value maps to one renderer class in ToHtml. A value added here without a matching
        /// case there makes ToHtml throw ArgumentOutOfRangeException.
        /// </summary>
        public enum TipoCampoHtml
        {
            TextBoxField = 0,
            CheckBoxField = 1,
            ComboboxField = 2,
            MultiComboboxField = 3,
            PesquisaField = 4,
            PesquisaListaField = 5,
            MemoField = 6,
            PasswordField = 7,
            PesquisaSimplesField = 8,
            EditorCodigoField = 9,
            AutoComplete = 10,
            Link = 11,
            FileField = 12
        }

        #endregion Public Enumeradors

        /// <summary>
        /// Id is the field's identity: Equals, GetHashCode and the EventosObjeto filter all compare
        /// it.
        /// </summary>
        [XmlElement]
        public virtual string Id { get; set; }

        public CampoFormulario SetId(string value)
        {
            Id = value;
            return this;
        }

        /// <summary>
        /// This is not written to XML, so a deserialized field has a null Formulario until it is
        /// set again. EventosObjeto then returns an empty list, and AdicionarEvento needs it to be
        /// set.
        /// </summary>
        [XmlIgnore]
        public virtual Formulario Formulario { get; set; }

        /// <summary>
        /// This only stores the reference and does not call AddCampo, unlike the constructor that
        /// takes a Formulario.
        /// </summary>
        public CampoFormulario SetFormulario(Formulario value)
        {
            Formulario = value;
            return this;
        }

        /// <summary>
        /// FK do banco de dados
        /// </summary>
        [XmlElement]
        public virtual string IdFormulario { get; set; }

        [XmlElement]
        public virtual string CampoTabela { get; set; }

        public CampoFormulario SetCampoTabela(string value)
        {
            CampoTabela = value;
            return this;
        }

        /// <summary>
        /// This is XmlIgnore, unlike CampoTabela, so it is empty after a round trip through XML.
        /// </summary>
        [XmlIgnore]
        public virtual string CampoTabelaOriginal { get; set; }

        public CampoFormulario SetCampoTabelaOriginal(string value)
        {
            CampoTabelaOriginal = value;
            return this;
        }

        [XmlElement]
        public virtual string Label { get; set; }

        public CampoFormulario SetLabel(string value)
        {
            Label = value;
            return this;
        }

        [XmlElement]
        public virtual EPosicao PosicaoLabel { get; set; }

        public CampoFormulario SetPosicaoLabel(EPosicao value)
        {
            PosicaoLabel = value;
            return this;
        }

        [XmlElement]
        public virtual int Tamanho { get; set; }

        public CampoFormulario SetTamanho(int value)
        {
            Tamanho = value;
            return this;
        }

        /// <summary>
        /// Propiedade para controlar a ordenação dos campos. Para o layout em linha
        /// a posição sempre é zero (0)
        /// </summary>
        [XmlElement]
        public virtual int PosicaoLinha { get; set; }

        public CampoFormulario SetPosicaoLinha(int value)
        {
            PosicaoLinha = value;
            return this;
        }

        [XmlElement]
        public virtual int PosicaoColuna { get; set; }

        public CampoFormulario SetPosicaoColuna(int value)
        {
            PosicaoColuna = value;
            return this;
        }

        [XmlElement]
        public virtual int TamanhoColuna { get; set; }

        public CampoFormulario SetTamanhoColuna(int value)
        {
            TamanhoColuna = value;
            return this;
        }

        [XmlElement]
        public virtual string ValorInicial { get; set; }

        public CampoFormulario SetValorInicial(string value)
        {
            ValorInicial = value;
            return this;
        }

        [XmlElement]
        public virtual bool ApenasLeitura { get; set; }

        public CampoFormulario SetApenasLeitura(bool value)
        {
            ApenasLeitura = value;
            return this;
        }

        /// <summary>
        /// Se for true, exibe o campo no grid do resultado da pesquisa
        /// </summary>
        [XmlElement]
        public virtual bool ExibeGrid { get; set; }

        /// <summary>
        /// This sets the grid flag, position and width in one call. For example, SetExibeGrid(true,
        /// 2, 150) shows the field as the grid column at position 2 with width 150.
        /// </summary>
        public CampoFormulario SetExibeGrid(bool bExibeGrid, int iPosicao, int iTamanho)
        {
            ExibeGrid = bExibeGrid;
            GridPosicao = iPosicao;
            GridTamanho = iTamanho;
            return this;
        }

        public CampoFormulario SetExibeGrid(bool value)
        {
            ExibeGrid = value;
            return this;
        }

        [XmlElement]
        public virtual bool Visivel { get; set; }

        public CampoFormulario SetVisivel(bool value)
        {
            Visivel = value;
            return this;
        }

        [XmlElement]
        public virtual bool Requerido { get; set; }

        public CampoFormulario SetRequerido(bool value)
        {
            Requerido = value;
            return this;
        }

        /// <summary>
        /// Defaults are a visible, optional, editable string field shown as a text box, with the
        /// label above and rendered in CadastroConteudo. Filter, parameter and unified-search flags
        /// are off, and no specific mask is set. Properties not assigned here, such as FlagChave,
        /// CasasDecimais and the grid settings, keep their language defaults.
        /// </summary>
        public CampoFormulario()
        {
            TipoOrigem = Formulario.TipoCampo.Campo;
            PosicaoLabel = EPosicao.Acima;
            Tamanho = 0;
            ApenasLeitura = false;
            ExibeGrid = false;
            Visivel = true;
            Requerido = false;

            FlagFiltro = false;
            FlagParametro = false;

            LocalRender = Formulario.ELocalRender.CadastroConteudo;
            Tipo = TipoBanco.String;
            CampoHtml = TipoCampoHtml.TextBoxField;
            TipoOrigem = Formulario.TipoCampo.Campo;

            MascaraEspecifica = null;
            FlagSelecionadoPesquisaUnificada = false;
        }

        /// <summary>
        /// All defaults are set by the parameterless constructor first, so AddCampo receives a
        /// fully initialized field.
        /// </summary>
        public CampoFormulario(Formulario formulario)
            : this()
        {
            formulario.AddCampo(this);
        }

        /// <summary>
        /// Nova propiedade para tratar as mascaras especificas do campo. Quando existir um valor aqui, as demais propiedades são ignoradas
        /// </summary>
        [XmlElement]
        public virtual string Mascara { get; set; }

        public CampoFormulario SetMascara(string value)
        {
            Mascara = value;
            return this;
        }

        [XmlElement]
        public virtual string MascaraGrid { get; set; }

        public CampoFormulario SetMascaraGrid(string value)
        {
            MascaraGrid = value;
            return this;
        }

        [XmlElement]
        public virtual string Alias { get; set; }

        public CampoFormulario SetAlias(string value)
        {
            Alias = value;
            return this;
        }

        [XmlElement]
        public virtual int CasasDecimais { get; set; }

        public CampoFormulario SetCasasDecimais(int value)
        {
            CasasDecimais = value;
            return this;
        }

        /// <summary>
        /// Posição de exibição do campo no grid de resultado da pesquisa
        /// </summary>
        [XmlElement]
        public virtual int GridPosicao { get; set; }

        public CampoFormulario SetGridPosicao(int value)
        {
            GridPosicao = value;
            return this;
        }

        [XmlElement]
        public virtual int GridTamanho { get; set; }

        public CampoFormulario SetGridTamanho(int value)
        {
            GridTamanho = value;
            return this;
        }

        [XmlElement]
        public virtual bool FlagFiltro { get; set; }

        public CampoFormulario SetFlagFiltro(bool value)
        {
            FlagFiltro = value;
            return this;
        }

        [XmlElement]
        public virtual bool FlagSelecionadoPesquisaUnificada { get; set; }

        public CampoFormulario SetFlagSelecionadoPesquisaUnificada(bool value)
        {
            FlagSelecionadoPesquisaUnificada = value;
            return this;
        }

        [XmlElement]
        public virtual bool FlagMultiValue { get; set; }

        /// <summary>
        /// This can only turn the flag on; to clear it, assign FlagMultiValue directly.
        /// </summary>
        public CampoFormulario SetMultiValue()
        {
            FlagMultiValue = true;
            return this;
        }

        /// <summary>
        /// This overload always sets the flag to true. The overload that takes a bool is needed to
        /// clear it.
        /// </summary>
        public CampoFormulario SetFlagSelecionadoPesquisaUnificada()
        {
            FlagSelecionadoPesquisaUnificada = true;
            return this;
        }

        [XmlElement]
        public virtual bool FlagParametro { get; set; }

        public CampoFormulario SetFlagParametro(bool value)
        {
            FlagParametro = value;
            return this;
        }

        [XmlElement]
        public virtual string Link { get; set; }

        public CampoFormulario SetLink(string value)
        {
            Link = value;
            return this;
        }

        [XmlElement]
        public virtual string ImagemLink { get; set; }

        public CampoFormulario SetImagemLink(string value)
        {
            ImagemLink = value;
            return this;
        }

        [XmlElement]
        public virtual Formulario.ELocalRender LocalRender { get; set; }

        public CampoFormulario SetLocalRender(Formulario.ELocalRender value)
        {
            LocalRender = value;
            return this;
        }

        /// <summary>
        /// This has no XmlElement attribute, but XmlSerializer still writes public read/write
        /// properties by default.
        /// </summary>
        public virtual string Estilo { get; set; }

        public CampoFormulario SetEstilo(string value)
        {
            Estilo = value;
            return this;
        }

        /// <summary>
        /// This is nullable so that "no specific mask" (null, set by the constructor) can be told
        /// apart from every enum member.
        /// </summary>
        public virtual EMascaraEspecifica? MascaraEspecifica { get; set; }

        public CampoFormulario SetMascaraEspecifica(EMascaraEspecifica value)
        {
            MascaraEspecifica = value;
            return this;
        }

        /// <summary>
        /// The list is rebuilt on every read and is not cached. Adding to it does not change the
        /// form's events.
        /// </summary>
        public virtual IEnumerable<EventoObjeto> EventosObjeto
        {
            get
            {
                // The list starts empty, so callers get an empty sequence rather than null when
                // there is no form or the form has no events.
                List<EventoObjeto> listaEventos = new List<EventoObjeto>();
                if (Formulario != null && Formulario.EventosObjeto != null)
                {
                    // Only events of type CampoFormulario whose linked field has this field's Id
                    // are kept. Two fields on one form with the same Id would therefore share
                    // events.
                    listaEventos = Formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.CampoFormulario && x.CampoFormulario.Id == this.Id).ToList();
                }
                return listaEventos;
            }
        }

        public virtual bool ItemSalvo { get; set; }

        [XmlElement]
        public virtual TipoBanco Tipo { get; set; }

        public CampoFormulario SetTipo(TipoBanco value)
        {
            Tipo = value;
            return this;
        }

        [XmlElement]
        public virtual TipoCampoHtml CampoHtml { get; set; }

        public CampoFormulario SetCampoHtml(TipoCampoHtml value)
        {
            CampoHtml = value;
            return this;
        }

        [XmlElement]
        public virtual Formulario.TipoCampo TipoOrigem { get; set; }

        public CampoFormulario SetTipoOrigem(Formulario.TipoCampo value)
        {
            TipoOrigem = value;
            return this;
        }

        [XmlElement]
        public virtual Formulario.ETipoChave FlagChave { get; set; }

        public CampoFormulario SetFlagChave(Formulario.ETipoChave value)
        {
            FlagChave = value;
            return this;
        }

        /// <summary>
        /// Renderiza o campo de acordo com seu tipo
        /// </summary>
        /// <param name="valor">Valor no qual o campo irá renderizar</param>
        /// <returns>Campo HTML com a propiedade Text preenchida.</returns>
        public virtual string ToHtml(string valor)
        {
            // This value is replaced by every case, because the default case throws instead of
            // returning.
            string returnValue = string.Empty;

            // Each renderer gets the value to show through its constructor and reads the remaining
            // settings (label, size, mask and so on) from this field, which is passed to its
            // ToHtml.
            switch (CampoHtml)
            {
                case (TipoCampoHtml.TextBoxField):

                    returnValue = new TextBoxField(valor).ToHtml(this);
                    break;

                case (TipoCampoHtml.CheckBoxField):

                    returnValue = new CheckBoxField(valor).ToHtml(this);
                    break;

                case (TipoCampoHtml.ComboboxField):

                    returnValue = new ComboboxField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.MultiComboboxField:

                    returnValue = new MultiComboboxField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.PesquisaField:

                    returnValue = new PesquisaField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.PesquisaListaField:

                    returnValue = new PesquisaListaField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.MemoField:

                    returnValue = new MemoField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.PasswordField:

                    returnValue = new PasswordField(valor).ToHtml(this);

                    break;

                case TipoCampoHtml.PesquisaSimplesField:
                    returnValue = new PesquisaSimplesField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.EditorCodigoField:
                    returnValue = new EditorCodigoField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.AutoComplete:
                    returnValue = new AutoCompleteField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.Link:
                    returnValue = new LinkField(valor).ToHtml(this);
                    break;

                case TipoCampoHtml.FileField:
                    returnValue = new FileField(valor).ToHtml(this);
                    break;

                default:
                    // This is reached for numbers with no TipoCampoHtml member, for example a
                    // value of 13 cast to the enum.
                    throw new ArgumentOutOfRangeException();
            }

            return returnValue;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            CampoFormulario campoFormulario = obj as CampoFormulario;

            if (campoFormulario == null)
                return false;

            // Two different instances are equal when both their Formulario and their Id match
            // using ==. So two fields with no form and the same Id count as equal, and so do two
            // fields on the same form that both have a null Id.
            if (Formulario == campoFormulario.Formulario && Id == campoFormulario.Id)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            // The hash uses only Id, which keeps it consistent with Equals because equal fields
            // always share an Id. A null Id gives 0. Changing Id while the field sits in a
            // hash-based collection leaves it stored under its old hash.
            return Id != null ? Id.GetHashCode() : 0;
        }

        /// <summary>
        /// Implementação da interface ICloneable
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy is shallow: it shares the same Formulario reference, so it compares equal
            // to the original. The clone is not registered with the form.
            return this.MemberwiseClone();
        }

        public virtual EventoObjeto AdicionarEvento(string nomeEvento, ParametrosEventosSave evento)
        {
            // The event record comes from the owning form, looked up by this field and the event
            // name, so Formulario must be set before this call.
            var eventoObjeto = this.Formulario.GetEventoDeCampo(this, nomeEvento);
            // The link back to this field is what lets EventosObjeto find the record later through
            // its Id.
            eventoObjeto.SetCampoFormulario(this);
            eventoObjeto.ItemSalvo = true;
            eventoObjeto.NomeEvento = nomeEvento;
            // Undoes HTML encoding of the client script. A null script becomes an empty string.
            // Example: "a &lt; b &amp;&amp; c" becomes "a < b && c".
            eventoObjeto.MetodoCliente = evento.FuncaoJavascriptCliente != null ? evento.FuncaoJavascriptCliente.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">") : String.Empty;
            // The system script is decoded the same way as the client script above, and a null
            // value becomes an empty string.
            eventoObjeto.MetodoSistema = evento.FuncaoJavascriptSistema != null ? evento.FuncaoJavascriptSistema.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">") : String.Empty;
            return eventoObjeto;
        }

        /// <summary>
        /// Unlike the overload above, this one passes the name only to the lookup. It copies both
        /// scripts unchanged: there is no HTML decoding, and null is not replaced.
        /// </summary>
        public virtual EventoObjeto AdicionarEvento(EventoObjeto evento)
        {
            // The returned record belongs to the form, so changes made to it here are made on the
            // form's own record, not on the argument.
            var eventoObjeto = this.Formulario.GetEventoDeCampo(this, evento.NomeEvento);
            eventoObjeto.SetCampoFormulario(this);
            eventoObjeto.ItemSalvo = true;
            eventoObjeto.MetodoCliente = evento.MetodoCliente;
            eventoObjeto.MetodoSistema = evento.MetodoSistema;
            return eventoObjeto;
        }
    }
}
