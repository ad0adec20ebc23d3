/*
 * Carries the flags, key values and parameter values used when rendering a form. The two helper
 * methods check whether any key or parameter actually has a value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FrameworkMVC.Models
{
    public class ParametrosRender
    {
        public bool ModoEdicao { get; set; }
        public bool Detail { get; set; }
        public bool EdicaoPopUp { get; set; }
        public bool NaoUsarParametros { get; set; }
        public bool SelecaoMultipla { get; set; }
        public Dictionary<string, string> ListaChave { get; set; }
        public Dictionary<string, string> ListaParametros { get; set; }
        public bool ReadOnly { get; set; }
        public bool RemoverTitulo { get; set; }
        public bool FecharAoGravarCancelar { get; set; }
        public bool AtualizarGridChamada { get; set; }
        public string Titulo { get; set; }
        public string IdFormularioPai { get; set; }

        /// <summary>
        /// Returns true only when ListaChave is non-null and at least one value is non-empty; a
        /// null dictionary yields false through "?." and "== true". For example, {"Id": ""} gives
        /// false and {"Id": "5"} gives true.
        /// </summary>
        public bool EditarRegistro() => this.ListaChave?.Any(x => string.IsNullOrEmpty(x.Value) == false) == true;

        /// <summary>
        /// Uses the same check as EditarRegistro, applied to ListaParametros.
        /// </summary>
        public bool Parametros() => this.ListaParametros?.Any(x => string.IsNullOrEmpty(x.Value) == false) == true;
    }
}
