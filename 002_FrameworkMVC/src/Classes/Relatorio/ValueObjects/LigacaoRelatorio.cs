/*
 * Describes a link between a parent and a child command in a report, plus the field pairs that
 * join them.
 */
using System.Collections.Generic;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    public class LigacaoRelatorio
    {
        public virtual string ComandoPai { get; set; }
        public virtual string ComandoFilho { get; set; }
        public virtual List<ItemLigacaoRelatorio> ItemsLigacao { get; set; }

        public LigacaoRelatorio()
        {
            // Starts empty so pairs can be added without a null check.
            ItemsLigacao = new List<ItemLigacaoRelatorio>();
        }
    }

    /// <summary>
    /// One pairing of a parent field with its matching child field.
    /// </summary>
    public class ItemLigacaoRelatorio
    {
        public virtual string CampoPai { get; set; }
        public virtual string CampoFilho { get; set; }
    }
}
