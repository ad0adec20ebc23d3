/*
 * Holds a report filter: an identifier plus global and per-user parameter lists.
 */
using System.Collections.Generic;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    public class FiltroRelatorio
    {
        public string IdFiltro { get; set; }
        public List<ParametroFiltroRelatorio> ParametrosGlobais { get; set; }
        public List<ParametroFiltroRelatorio> ParametrosUsuarios { get; set; }

        public FiltroRelatorio()
        {
            // Both lists are created empty, so a new filter can be filled without null checks.
            ParametrosGlobais = new List<ParametroFiltroRelatorio>();
            ParametrosUsuarios = new List<ParametroFiltroRelatorio>();
        }
    }
}
