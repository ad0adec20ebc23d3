/*
 * Represents a layout that belongs to one RelatorioDinamico; two layouts are equal when both the
 * inherited Id and the owning report agree.
 */
using DevExpress.Utils;
using DevExpress.XtraPivotGrid;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.Classes.Relatorio
{
    public class LayoutRelatorioDinamico : LayoutRelatorioBase
    {
        #region Propriedades

        public virtual RelatorioDinamico Relatorio { get; set; }

        #endregion

        #region Sobrescritos

        public override bool Equals(object obj)
        {

            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as LayoutRelatorioDinamico;
            if (other == null) return false;
            // Relatorio is compared with ==, which is reference identity unless RelatorioDinamico
            // overloads it.
            if (Relatorio == other.Relatorio && Id == other.Id) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (Id hash × 397) ^ report-Id hash;
            // a null Id or a null Relatorio contributes 0.
            return (Id != null ? Id.GetHashCode() : 0) * 397 ^ (Relatorio != null ? Relatorio.Id.GetHashCode() : 0);
        }
        #endregion

    }
}
