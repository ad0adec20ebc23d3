/*
 * Fills default values into a form's field-value dictionary, changing it in place, for fields
 * flagged as company, user or server-date keys. SetCamposGeraisFormulario runs the company, user
 * and date steps in that order. Each step adds a value only where the column name is not yet a
 * key, so values the caller already supplied are kept, and if one column were flagged twice the
 * earlier step would win.
 */
using FrameworkMVC.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using System.Globalization;

namespace FrameworkMVC.Models
{
    public class SetModelFormulario
    {
        public static void SetCamposGeraisFormulario(Formulario formulario, Dictionary<string, string> valoresCampos) {
            SetEmpresaAtualFormulario(formulario, valoresCampos);
            SetUsuarioAtualFormulario(formulario, valoresCampos);
            SetCampoDataServerFormulario(formulario, valoresCampos);
        }

        private static void SetEmpresaAtualFormulario(Formulario formulario, Dictionary<string, string> valoresCampos) {
            if (formulario.CamposFormulario.Any(x => (x.FlagChave == Formulario.ETipoChave.Empresa))) {
                // Resolved once for all flagged fields; with no current company the ?. chain
                // yields null and null is stored. Invariant culture gives plain digits, e.g. 1234
                // becomes "1234".
                string empresa = ConfigurationApplication.EmpresaAtual?.IdEmpresa.ToString(CultureInfo.InvariantCulture);
                foreach (CampoFormulario fc in formulario.CamposFormulario.Where(x => (x.FlagChave == Formulario.ETipoChave.Empresa))) {
                    // Also keeps Dictionary.Add from throwing when two flagged fields map to the
                    // same column.
                    if (!valoresCampos.ContainsKey(fc.CampoTabela)) {
                        valoresCampos.Add(fc.CampoTabela, empresa);
                    }
                }
            }
        }
        
        private static void SetUsuarioAtualFormulario(Formulario formulario, Dictionary<string, string> valoresCampos) {
            if (formulario.CamposFormulario.Any(x => (x.FlagChave == Formulario.ETipoChave.Usuario))) {
                string usuario = ConfigurationApplication.UsuarioAtual?.IdUsuario.ToString(CultureInfo.InvariantCulture);
                foreach (CampoFormulario fc in formulario.CamposFormulario.Where(x => (x.FlagChave == Formulario.ETipoChave.Usuario))) {
                    if (!valoresCampos.ContainsKey(fc.CampoTabela)) {
                        valoresCampos.Add(fc.CampoTabela, usuario);
                    }
                }
            }
        }

        private static void SetCampoDataServerFormulario(Formulario formulario, Dictionary<string, string> valoresCampos) {
            if (formulario.CamposFormulario.Any(x => (x.FlagChave == Formulario.ETipoChave.DataServer))) {
                // Uses the server's local clock; the '/' in the pattern is the current culture's
                // date separator, so it may not render as a slash.
                string dataServidor = DateTime.Now.ToString("dd/MM/yyyy");
                foreach (CampoFormulario fc in formulario.CamposFormulario.Where(x => (x.FlagChave == Formulario.ETipoChave.DataServer))) {
                    if (!valoresCampos.ContainsKey(fc.CampoTabela)) {
                        valoresCampos.Add(fc.CampoTabela, dataServidor);
                    }
                }
            }
        }


    }
}
