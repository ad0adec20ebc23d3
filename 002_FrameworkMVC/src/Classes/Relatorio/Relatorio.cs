/*
 * Manages a report's layout collection. AddLayout links a layout to this report and stores it
 * unless a layout with the same Id is already held. RemoveLayout drops a layout from the list and
 * passes it to the repository. LayoutsRelatorio hands out a copy of the list.
 */
using FrameworkMVC.Repositorio;
using System.Collections.Generic;
using System.Linq;

namespace FrameworkMVC.Classes.Relatorio
{
    public class Relatorio : RelatorioBase
    {
        /// <summary>
        /// The constructor fills this with an empty list, and the public methods change it only
        /// through AddLayout and RemoveLayout.
        /// </summary>
        protected virtual IList<LayoutRelatorio> ListaLayoutsRelatorio { get; set; }

        public virtual LayoutRelatorio AddLayout(LayoutRelatorio layoutRelatorio)
        {
            // Because a null argument is swapped for a new layout, AddLayout never returns null.
            if (layoutRelatorio == null)
                layoutRelatorio = new LayoutRelatorio();

            // The back-reference is set before the duplicate check, so a layout that is rejected
            // as a duplicate still points at this report.
            layoutRelatorio.Relatorio = this;

            // Duplicates are matched by Id alone: adding a second layout with the same Id returns
            // the instance already in the list and leaves the list unchanged.
            var layoutContido = ListaLayoutsRelatorio.FirstOrDefault(x => x.Id == layoutRelatorio.Id);

            if (layoutContido != null)
            {
                return layoutContido;
            }

            ListaLayoutsRelatorio.Add(layoutRelatorio);
            return layoutRelatorio;
        }

        public virtual void RemoveLayout(LayoutRelatorio layoutRelatorio, RepoRelatorio repoRelatorio)
        {
            // The layout leaves the in-memory list first and is then handed to the repository.
            ListaLayoutsRelatorio.Remove(layoutRelatorio);
            repoRelatorio.RemoveLayout(layoutRelatorio);
        }

        public virtual List<LayoutRelatorio> LayoutsRelatorio
        {
            // Returns a new list each time, so changing it does not touch the report's own
            // layouts.
            get { return ListaLayoutsRelatorio != null ? ListaLayoutsRelatorio.ToList() : new List<LayoutRelatorio>(); }
        }

        public Relatorio()
            :base()
        {
            ListaLayoutsRelatorio = new List<LayoutRelatorio>();
        }
    }
}
