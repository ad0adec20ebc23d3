/*
 * Describes one filter parameter of a query: its id, data type, rendering kind, entered values and
 * allowed comparison conditions. GetCondicoes turns the semicolon-separated Condicoes text into
 * code-to-label pairs for display. ToHtml chooses an HtmlHelpers field class from TipoComplexo,
 * and from TipoParametro for common inputs, then hands this parameter to that class to render.
 * Equality and hashing use IdParametro only, the same key ConsultaSimples.AddParametroConsulta
 * uses to reject duplicates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using FrameworkMVC.HtmlHelpers;

namespace FrameworkMVC.Classes.Consulta
{
   public class ParametroConsulta
   {
      /// <summary>
      /// Starts the selected-values list empty rather than null.
      /// </summary>
      public ParametroConsulta()
      {
         ValoresSelecionados = new List<string>();
      }

      private string _idParametro;
      private string _nomeParametro;
      private string _label;
      private TipoParametroEnum _tipoParametro;
      private TipoComplexoParametroEnum _tipoComplexo;
      private bool _ehBetween;
      private string _valor1;
      private string _valor2;
      private CampoFormulario.TipoCampoHtml _campoHtml;
      private string _estilo;
      private ConsultaSimples _consulta;
      private string _condicoes;
      private string _valorCondicao;
      private int _tamanhoColuna;
      private string _opcoesTipoComplexo;
      private List<string> _valoresSelecionados;
      private ConsultaSimples _consultaPesquisa;
      private string _comandoSelect;

      public virtual string IdParametro
      {
         get { return this._idParametro; }
         set { this._idParametro = value; }
      }

      public virtual string NomeParametro
      {
         get { return this._nomeParametro; }
         set { this._nomeParametro = value; }
      }

      public virtual string Label
      {
         get { return this._label; }
         set { this._label = value; }
      }

      public virtual TipoParametroEnum TipoParametro
      {
         get { return this._tipoParametro; }
         set { this._tipoParametro = value; }
      }

      public virtual TipoComplexoParametroEnum TipoComplexo
      {
         get { return this._tipoComplexo; }
         set { this._tipoComplexo = value; }
      }

      public virtual bool EhBetween
      {
         get { return this._ehBetween; }
         set { this._ehBetween = value; }
      }

      public virtual string Valor1
      {
         get { return this._valor1; }
         set { this._valor1 = value; }
      }

      public virtual string Valor2
      {
         get { return this._valor2; }
         set { this._valor2 = value; }
      }

      public virtual CampoFormulario.TipoCampoHtml CampoHtml
      {
         get { return this._campoHtml; }
         set { this._campoHtml = value; }
      }

      public virtual string Estilo
      {
         get { return this._estilo; }
         set { this._estilo = value; }
      }

      /// <summary>
      /// Back-reference set by ConsultaSimples when the parameter is added or imported. It is not
      /// written to XML.
      /// </summary>
      [XmlIgnore]
      public virtual ConsultaSimples Consulta
      {
         get { return this._consulta; }
         set { this._consulta = value; }
      }

      /// <summary>
      /// Member names match the tokens GetCondicoes recognizes in Condicoes.
      /// </summary>
      public enum ETipoCondicao
      {
         Igual,
         Maior,
         MaiorIgual,
         Menor,
         MenorIgual,
         LikeAnywhere,
         LikeStart,
         LikeEnd
      }

      /// <summary>
      /// Null or blank Condicoes gives an empty dictionary. Tokens are split on ";" with empty ones
      /// dropped and nothing trimmed. For example, "Igual;LikeStart" gives {"Igual": "Igual",
      /// "LikeStart": "Inicia com"}.
      /// </summary>
      public virtual Dictionary<string, string> GetCondicoes()
      {
         Dictionary<string, string> retorno = new Dictionary<string, string>();

         if (!string.IsNullOrWhiteSpace(Condicoes))
         {
            string[] arr = Condicoes.Split(new[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);

            // Not reset per token, so an unrecognized token gets the previous token's label, or ""
            // when it comes first.
            string condLabel = "";

            foreach (string cond in arr)
            {
               switch (cond)
               {
                  case "Igual":
                     condLabel = "Igual";
                     break;

                  case "Maior":
                     condLabel = "Maior";
                     break;

                  case "MaiorIgual":
                     condLabel = "Maior Igual";
                     break;

                  case "Menor":
                     condLabel = "Menor";
                     break;

                  case "MenorIgual":
                     condLabel = "Menor Igual";
                     break;

                  case "LikeEnd":
                     condLabel = "Termina com";
                     break;

                  case "LikeStart":
                     condLabel = "Inicia com";
                     break;

                  case "LikeAnywhere":
                     condLabel = "Contém";
                     break;
               }
               // Dictionary.Add throws if the same token appears twice.
               retorno.Add(cond, condLabel);
            }
         }

         return retorno;
      }

      public virtual string Condicoes
      {
         get { return _condicoes; }
         set { _condicoes = value; }
      }

      public virtual string ValorCondicao
      {
         get { return _valorCondicao; }
         set { _valorCondicao = value; }
      }

      public virtual int TamanhoColuna
      {
         get { return _tamanhoColuna; }
         set { _tamanhoColuna = value; }
      }

      public virtual string OpcoesTipoComplexo
      {
         get { return _opcoesTipoComplexo; }
         set { _opcoesTipoComplexo = value; }
      }

      public virtual List<string> ValoresSelecionados
      {
         get { return _valoresSelecionados; }
         set { _valoresSelecionados = value; }
      }

      public virtual ConsultaSimples ConsultaPesquisa
      {
         get { return _consultaPesquisa; }
         set { _consultaPesquisa = value; }
      }

      public virtual string ComandoSelect
      {
         get { return _comandoSelect; }
         set { _comandoSelect = value; }
      }

      /// <summary>
      /// Every kind except Comum renders through a dedicated field class. Comum renders as a text
      /// box for the four scalar types.
      /// </summary>
      public virtual string ToHtml()
      {
         string htmlRetorno = string.Empty;

         switch (TipoComplexo)
         {
            case TipoComplexoParametroEnum.Comum:
               switch (TipoParametro)
               {
                  case TipoParametroEnum.String:
                  case TipoParametroEnum.Integer:
                  case TipoParametroEnum.DateTime:
                  case TipoParametroEnum.Decimal:
                     htmlRetorno = new TextBoxField(string.Empty).ToHtml(this);
                     break;

                  default:
                     // A Comum parameter of any other TipoParametro value cannot be rendered.
                     throw new System.ArgumentOutOfRangeException();
               }
               break;

            case TipoComplexoParametroEnum.ComboBox:
               htmlRetorno = new ComboboxField(string.Empty).ToHtml(this);
               break;

            case TipoComplexoParametroEnum.ListaFixa:
               htmlRetorno = new MultiComboboxField(string.Empty).ToHtml(this);
               break;

            case TipoComplexoParametroEnum.Pesquisa:
               htmlRetorno = new PesquisaField(string.Empty).ToHtml(this);
               break;

            case TipoComplexoParametroEnum.ListaDinamica:
               htmlRetorno = new PesquisaListaField(string.Empty).ToHtml(this);
               break;

            default:
               throw new System.ArgumentOutOfRangeException();
         }
         return htmlRetorno;
      }

      /// <summary>
      /// Only IdParametro is compared, so two parameters with null ids are equal. obj is cast
      /// directly, so it must be a ParametroConsulta.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj == null)
            return false;

         return ((ParametroConsulta)obj).IdParametro == IdParametro;
      }

      /// <summary>
      /// Null ids hash to 0, consistent with Equals treating them as equal.
      /// </summary>
      public override int GetHashCode()
      {
         return IdParametro != null ? IdParametro.GetHashCode() : 0;
      }
   }
}
