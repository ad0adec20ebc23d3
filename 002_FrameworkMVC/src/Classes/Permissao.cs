/*
 * Turns one permission definition into a single HTML form row for a settings page. GetHtml wraps a
 * label, one input control and a help paragraph in a form-group div, and Tipo decides which
 * control is emitted, using Nome, Descricao and Help from PermissaoBase. Some types take their
 * options from state set on the object beforehand (Valores, ListaMultipla, Select), while others
 * query a repository, the database or the file system every time the HTML is built. Ids derived
 * from Nome (Nome, img_Nome, ddNome, ddTreeNome) are the hooks the emitted markup and inline
 * script address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrameworkMVC.Code;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Adds to PermissaoBase the option sources that list-style permissions need; which one is read
    /// depends on Tipo, and the others are ignored.
    /// </summary>
    public class Permissao : PermissaoBase
    {
        private Dictionary<string, object> _valores;
        /// <summary>
        /// Objeto chave/valor populado quando um Tipo do Permissao é definido como EnumTipoPropriedade.Lista
        /// A chave e valor do objeto é populada na ordem que o mesmo foi definido na model.
        /// </summary>
        public Dictionary<string, object> Valores { get => _valores;
            set => _valores = value;
        }

        private List<string> _listaMultipla;
        /// <summary>
        /// Lista de string populada quando um Tipo do Permissao é definido como EnumTipoPropriedade.ListaMultipla
        /// </summary>
        public List<string> ListaMultipla { get => _listaMultipla;
            set => _listaMultipla = value;
        }

        /// <summary>
        /// The query runs with no parameters, and its first column becomes each option value and
        /// its second the visible text, so it needs at least two columns in that order.
        /// </summary>
        private string _select;
        /// <summary>
        /// Guarda o SELECT que será executado e carregado na combobox.
        /// Caso não seja definida, dispara uma exceção indicando toda a permissão envolvida.
        /// Deverá conter a chave e valor indicado.
        /// </summary>
        public string Select { get => _select;
            set => _select = value;
        }

        /// <summary>
        /// Gera o HTML que correspode a esta permissao.
        /// </summary>
        /// <returns></returns>
        public string GetHtml()
        {
            // Every case appends inside this one outer div, which is closed after the switch, so
            // each case must leave its own inner markup balanced.
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("<div class='form-group clearfix'>");
            // Each case repeats the same label, with an empty img_Nome span placed before the
            // description, and varies only the control; the Int, Decimal and Data text inputs
            // differ just by the CSS class numero, money or datepicker.
            switch (Tipo)
            {
                case EnumTipoPropriedade.Boolean:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine("  <div class='checkbox'>");
                    builder.AppendLine("    <label>");
                    // The value is always 'true' and no checked attribute is written, so the box
                    // starts unticked.
                    builder.AppendLine($"      <input type='checkbox' id='{Nome}' value='true'>");
                    builder.AppendLine("    </label>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("  </div>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.String:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<input type='text' class='form-control input-sm' id='{Nome}' placeholder='{Descricao}'>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Int:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<input type='text' class='form-control input-sm numero' id='{Nome}' placeholder='{Descricao}'>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Decimal:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<input type='text' class='form-control input-sm money' id='{Nome}' placeholder='{Descricao}'>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Data:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<input type='text' class='form-control input-sm datepicker' id='{Nome}' placeholder='{Descricao}'>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Relatorio:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    // This hidden input, under the plain Nome id, holds the chosen selection; the
                    // tree and dropdown around it only display it.
                    builder.AppendLine($"<input type='hidden' id='{Nome}'>");

                    builder.AppendLine($"        <div id='dd{Nome}'> ");
                    builder.AppendLine($"          <div style='border: none;' id='ddTree{Nome}'> ");
                    builder.AppendLine("                <ul> ");
                    // A new repository is built on every render and all reports are listed; a
                    // report with no layouts is skipped, so it never appears as a branch.
                    var repoRelatorio = new RepoFactory(false).NewRepoRelatorio(false);
                    var relatorios = repoRelatorio.ObterListaRelatorios();
                    foreach (var relatorio in relatorios)
                    {
                        if(relatorio.LayoutsRelatorio.Count > 0)
                        {
                            builder.AppendLine($"<li>{HttpUtility.HtmlEncode(relatorio.Titulo)}");
                            builder.AppendLine(" <ul> ");
                            foreach (var layout in relatorio.LayoutsRelatorio)
                            {
                                // Each leaf value joins report id and layout id with a semicolon,
                                // e.g. report 4 with layout 12 gives '4;12', the string the script
                                // copies into the hidden input.
                                builder.AppendLine($"     <li item-value='{layout.Relatorio.Id};{layout.Id}'>{HttpUtility.HtmlEncode(layout.Titulo)}</li> ");
                            }
                            builder.AppendLine(" </ul> ");
                            builder.AppendLine("</li> ");
                        }
                    }
                    builder.AppendLine("                </ul> ");
                    builder.AppendLine("            </div> ");
                    builder.AppendLine("         </div> ");

                    // The script makes ddNome a dropdown button and ddTreeNome a tree; on select,
                    // only items with a value (the layout leaves, since report titles carry no
                    // item-value) update the hidden input, replace the button caption with the
                    // label and close the dropdown.
                    builder.AppendLine("        <script> ");
                    builder.AppendLine("            $('#dd" + Nome + "').jqxDropDownButton({ width: 400, height: 25 }); ");
                    builder.AppendLine("            $('#ddTree" + Nome + "').on('select', function (event) { ");
                    builder.AppendLine("                var args = event.args; ");
                    builder.AppendLine("                var item = $(this).jqxTree('getItem', args.element); ");
                    builder.AppendLine("                if (item.value != undefined && item.value != null) { ");
                    builder.AppendLine("                     var dropDownContent = '<div style=\"position: relative; margin-left: 3px; margin-top: 5px;\">' + item.label + '</div>'; ");
                    builder.AppendLine("                     $('#" + Nome + "').val(item.value);");
                    builder.AppendLine("                     $('#dd" + Nome + "').jqxDropDownButton('setContent', dropDownContent); ");
                    builder.AppendLine("                     $('#dd" + Nome + "').jqxDropDownButton('close');  ");
                    builder.AppendLine("                } ");
                    builder.AppendLine("            }); ");
                    builder.AppendLine("            $('#ddTree" + Nome + "').jqxTree({ width: 400, height: 220 }); ");
                    builder.AppendLine("        </script> ");
                    
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Consulta:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<select title='{Descricao}' class='form-control input-sm' name='{Nome}' id='{Nome}'>");
                    // An empty first option leaves the select blank until a choice is made.
                    builder.AppendLine("<option></option>");
                    var repoConsulta = new RepoFactory(false).NewRepoConsulta();
                    // Options are the view names in ~/Views/ConsultaSimples, read from disk on
                    // each render; this needs a live HttpContext.Current, so the case only works
                    // during a web request.
                    var arquivos = System.IO.Directory.GetFiles(HttpContext.Current.Server.MapPath("~/Views/ConsultaSimples"), "*.cshtml");
                    // Strips the extension from each file name, e.g. Clientes.cshtml becomes
                    // Clientes.
                    var lstDominios = arquivos.Select(arquivo => System.IO.Path.GetFileName(arquivo)?.Replace(".cshtml", "")).ToList();
                    // These three shared views are not offered as choices; List.Remove drops only
                    // the first match and does nothing when the name is absent.
                    lstDominios.Remove("Index");
                    lstDominios.Remove("ParametroConsulta");
                    lstDominios.Remove("partialJqxGridConsulta");
                    foreach (var dominio in lstDominios)
                    {
                        builder.AppendLine($"<option value='{dominio}'>{dominio}</option>");
                    }
                    builder.AppendLine("</select>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.Lista:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<select title='{Descricao}' class='form-control input-sm' name='{Nome}' id='{Nome}'>");
                    // Options follow the dictionary's enumeration order, with keys as values and
                    // values as text; Valores must be set for this type, since a null dictionary
                    // makes the foreach throw.
                    foreach (var pair in Valores)
                    {
                        builder.AppendLine($"<option value='{pair.Key}'>{pair.Value}</option>");
                    }
                    builder.AppendLine("</select>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.ListaSelect:
                    // The check comes before any markup for this case, so a missing query throws
                    // and the partly built row is discarded; the message names the permission by
                    // Nome and Descricao.
                    if (String.IsNullOrEmpty(Select))
                        throw new IxviniaWebException($"Foi definido a Permissão {Nome}: {Descricao}. Porém o comando Select não foi informado. Verifique.");
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    builder.AppendLine($"<select title='{Descricao}' class='form-control input-sm' name='{Nome}' id='{Nome}'>");
                    // The query runs on each render with a null parameter argument; both columns
                    // are HTML-encoded, and Convert.ToString turns a DBNull cell into an empty
                    // string.
                    var executor = new ExecutorFactory().NewExecutor(false);
                    var dtLista = executor.Executar(Select, null);
                    foreach (System.Data.DataRow row in dtLista.Rows)
                    {
                        builder.AppendLine($"<option value='{HttpUtility.HtmlEncode(Convert.ToString(row[0]))}'>{HttpUtility.HtmlEncode(Convert.ToString(row[1]))}</option>");
                    }
                    builder.AppendLine("</select>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                case EnumTipoPropriedade.ListaMultipla:
                    builder.AppendLine($"<label for='{Nome}' class='col-sm-3 control-label'><span id='img_{Nome}'></span>{Descricao}</label>");
                    builder.AppendLine("<div class='col-sm-9'> ");
                    // Unlike the single selects, this one has the multiSelect class, the multiple
                    // attribute and a fixed 400px width; each string in ListaMultipla is both
                    // value and text, so the list must be non-null.
                    builder.AppendLine($"<select id='{Nome}' name='{Nome}' class='multiSelect' multiple='multiple' title='{Descricao}' style='width: 400px;'>");
                    foreach (string id in ListaMultipla)
                    {
                        builder.AppendLine($"<option value='{id}'>{id}</option>");
                    }
                    builder.AppendLine("</select>");
                    builder.AppendLine($"    <p class='help-block small'>{Help}</p>");
                    builder.AppendLine("</div>");
                    break;
                // Any Tipo without a case, including a value outside the enum, throws instead of
                // returning an empty form-group.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            builder.AppendLine("</div>");
            string res = builder.ToString();
            return res;
        }
    }
}
