/*
 * Links a parent form and HTML object to one child, which is either another HTML object or a form
 * field. The setters record the child and its kind together. Equality and hashing depend only on
 * the parent HTML object, so references sharing a parent compare equal whatever their children.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
   public class ObjetoReferenciado
   {
      public enum TipoReferenciaEnum
      {
         ObjetoHtml,
         CampoFormulario
      }

      #region propriedades

      private TipoReferenciaEnum tipoReferencia;

      public virtual int IdReferencia { get; set; }

      public virtual Formulario FormularioPai { get; set; }

      public virtual ObjetoHtml ObjetoHtmlPai { get; set; }

      public virtual TipoReferenciaEnum TipoReferencia
      {
         get
         {
            return this.tipoReferencia;
         }
         set
         {
            this.tipoReferencia = value;
         }
      }

      public virtual ObjetoHtml ObjetoFilho { get; set; }

      public virtual CampoFormulario CampoFilho { get; set; }

      #endregion propriedades

      /// <summary>
      /// Does not clear CampoFilho. TipoReferencia tells which child is current.
      /// </summary>
      public virtual void SetObjeto(ObjetoHtml objeto)
      {
         this.ObjetoFilho = objeto;
         this.tipoReferencia = TipoReferenciaEnum.ObjetoHtml;
      }

      public virtual void SetCampoFormulario(CampoFormulario campo)
      {
         this.CampoFilho = campo;
         this.tipoReferencia = TipoReferenciaEnum.CampoFormulario;
      }

      protected ObjetoReferenciado()
      { }

      public ObjetoReferenciado(Formulario formularioPai, ObjetoHtml objetoPai)
      {
         this.FormularioPai = formularioPai;
         this.ObjetoHtmlPai = objetoPai;
      }

      /// <summary>
      /// Different children, or different FormularioPai values, do not affect the result. Two
      /// references with null ObjetoHtmlPai are equal.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;

         if (ReferenceEquals(this, obj)) return true;

         var objeto = obj as ObjetoReferenciado;

         if (objeto == null)
            return false;

         if (objeto.ObjetoHtmlPai == this.ObjetoHtmlPai)
            return true;

         return false;
      }

      public override int GetHashCode()
      {
         return this.ObjetoHtmlPai == null ? 0 : this.ObjetoHtmlPai.GetHashCode();
      }
   }
}
