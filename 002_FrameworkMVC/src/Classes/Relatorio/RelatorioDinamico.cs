/*
 * Holds a dynamic report's layouts in a protected list that callers reach through AddLayout,
 * RemoveLayout and the copy returned by LayoutsRelatorio.
 */
using FrameworkMVC.Repositorio;
using System.Collections.Generic;
using System.Linq;

namespace FrameworkMVC.Classes.Relatorio
{
    /// <summary>
    /// Relatório dinâmico (tabelas fwRelatorioDinamico*), com layouts LayoutRelatorioDinamico.
    /// </summary>
    public class RelatorioDinamico : RelatorioBase
    {
        protected virtual IList<LayoutRelatorioDinamico> ListaLayoutsRelatorio { get; set; }

        public virtual LayoutRelatorioDinamico AddLayout(LayoutRelatorioDinamico layoutRelatorio)
        {
            if (layoutRelatorio == null)
                layoutRelatorio = new LayoutRelatorioDinamico();

            // Set before the duplicate check, so the layout passed in is linked to this report
            // even when the contained one is returned instead.
            layoutRelatorio.Relatorio = this;

            // Matched by Id alone, so two layouts whose Id is null count as the same layout.
            var layoutContido = ListaLayoutsRelatorio.FirstOrDefault(x => x.Id == layoutRelatorio.Id);

            if (layoutContido != null)
            {
                return layoutContido;
            }

            ListaLayoutsRelatorio.Add(layoutRelatorio);
            return layoutRelatorio;
        }

        public virtual void RemoveLayout(LayoutRelatorioDinamico layoutRelatorio, RepoRelatorio repoRelatorio)
        {
            // Drops the layout from memory first, then hands it to repoRelatorio.RemoveLayout.
            ListaLayoutsRelatorio.Remove(layoutRelatorio);
            repoRelatorio.RemoveLayout(layoutRelatorio);
        }

        public virtual List<LayoutRelatorioDinamico> LayoutsRelatorio
        {
            // A copy, so adding to it or removing from it leaves the report's layouts unchanged.
            get { return ListaLayoutsRelatorio != null ? ListaLayoutsRelatorio.ToList() : new List<LayoutRelatorioDinamico>(); }
        }

        public RelatorioDinamico()
            : base()
        {
            ListaLayoutsRelatorio = new List<LayoutRelatorioDinamico>();
        }
    }
}
