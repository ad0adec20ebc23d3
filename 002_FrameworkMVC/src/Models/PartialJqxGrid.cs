/*
 * Describes a grid partial: form id, detail flag, search mode and an optional search display
 * option.
 */
using static FrameworkMVC.Classes.Formulario;

namespace FrameworkMVC.Models
{
    public class PartialJqxGrid
    {
        public string IdFormulario { get; set; }
        public bool Detail { get; set; }
        public string FormaPesquisa { get; set; }
        public EExibePesquisa? ExibePesquisa { get; set; }
    }
}
