/*
 * Represents a report layout tied to its owning report. Two layouts are equal when they share the
 * same report and Id; the hash combines the layout Id with the report's Id.
 */
namespace FrameworkMVC.Classes.Relatorio
{
    public class LayoutRelatorio : LayoutRelatorioBase
    {
        public virtual Relatorio Relatorio { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            else if (ReferenceEquals(this, obj)) return true;
            else
            {
                var item = obj as LayoutRelatorio;
                if (item == null) return false;
                else if (this.Relatorio == item.Relatorio && Id == item.Id) return true;
                else return false;
            }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // With Id hash a and report Id hash b the result is a*397 XOR b; unchecked lets
                // the multiplication wrap on overflow instead of throwing.
                return ((Id != null ? Id.GetHashCode() : 0) * 397) ^ (this.Relatorio != null ? this.Relatorio.Id.GetHashCode() : 0);
            }
        }
    }
}
