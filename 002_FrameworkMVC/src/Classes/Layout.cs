/*
 * Builds the markup for a form page. It loads the shared form scripts, creates a client-side
 * TFormulario object named after the form Id if none exists yet, and assigns it the form
 * serialized as JSON. It then binds each object event once the document is ready and, for the
 * Padrao layout type, appends the form components in row and then column order. Formulario must be
 * set before RenderizaLayout is called, because the constructor sets only the layout type.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Models;
using FrameworkMVC.Code;


namespace FrameworkMVC.Classes
{
    public class Layout
    {
        private ETipoLayout _tipoLayout;

        public ETipoLayout TipoLayout
        {
            get { return _tipoLayout; }
            set { _tipoLayout = value; }
        }

        private Formulario _formulario;

        public Formulario Formulario
        {
            get { return _formulario; }
            set { _formulario = value; }
        }


        public Layout()
        {
            TipoLayout = ETipoLayout.Padrao;
        }

        public string RenderizaLayout()
        {
            // The session number is added to the script URLs as a query string, so the URLs differ
            // per session. It is 0 when there is no current user.
            int sessaoUsuario = ConfigurationApplication.UsuarioAtual == null ? 0 : ConfigurationApplication.UsuarioAtual.SessaoUsuario; 

            StringBuilder html = new StringBuilder();
            html.AppendLine("<script type='text/javascript' src='/Scripts/shared/utilsFormulario.js?" + Convert.ToString(sessaoUsuario) + "'></script>");
            html.AppendLine("<script type='text/javascript' src='/Scripts/shared/formulario.js?" + Convert.ToString(sessaoUsuario) + "'></script>");
            html.AppendLine("<script type='text/javascript' language='javascript'>");
            // Doubled braces are literal braces in string.Format. The null check keeps an existing
            // client object when the block is rendered again.
            html.AppendLine(string.Format("if ({0} == null) {{ var {0} = new TFormulario('{0}'); }}", this.Formulario.Id));

            FormularioDto formularioDto = FormularioDto.GetDto(this.Formulario);
            string formularioDtoJson = JsonConvert.SerializeObject(formularioDto);
            html.AppendLine(string.Format("{0}.formulario = {1};", this.Formulario.Id, formularioDtoJson));

            html.AppendLine("$(document).ready(function() {");

            //Varre todo formulario gerando os eventos de cada objeto html
            foreach (EventoObjeto eventoObjeto in this.Formulario.EventosObjeto.Where(x => x.NomeEvento != "ready" && x.NomeEvento != "load" && x.NomeEvento != "preRender" && x.NomeEvento != "beforeSelect" && x.NomeEvento != "afterSelect"))
            {
                // Events named ready, load, preRender, beforeSelect and afterSelect are filtered
                // out here. Each remaining event is bound with jQuery to the element whose id is
                // formId_objectId, and the handler runs the system method code before the client
                // method code. For example, form f1, object nome and event change give
                // $('#f1_nome').on('change', ...).
                html.AppendLine(
                    string.Format("$('#{0}_{1}').on('{2}', function (event) {{ {3} {4} }});",
                    this.Formulario.Id,
                    eventoObjeto.ObjetoHtml.IdObjeto,
                    eventoObjeto.NomeEvento,
                    eventoObjeto.MetodoSistema,
                    eventoObjeto.MetodoCliente
                    )
                );
            }

            html.AppendLine("});");
            html.AppendLine("</script>");

            string strHtml = "";
            // Component markup is emitted only for the Padrao layout, and only for components
            // whose render location is CadastroConteudo or naodefinido. Any other layout type
            // returns just the script block.
            if (TipoLayout == ETipoLayout.Padrao)
            {
                //Varre todas os componentes
                foreach (ComponenteHtml componenteHtml in formularioDto.ListaComponentesHtml.Where(x => x.LocalRender == Formulario.ELocalRender.CadastroConteudo || x.LocalRender == Formulario.ELocalRender.naodefinido).OrderBy(x => x.PosicaoLinha).ThenBy(x => x.PosicaoColuna))
                {
                    if (componenteHtml.TipoComponente == TipoComponente.Campo)
                    {
                        // A visible field uses its prebuilt ObjetoHtml. A hidden field becomes a
                        // hidden input whose name and id are formId_fieldName, with the mask as
                        // its CSS class. It gets a decimal attribute only when CasasDecimais is
                        // above 0.
                        strHtml = componenteHtml.CampoFormularioDto.Visivel ? componenteHtml.CampoFormularioDto.ObjetoHtml : "<input type='hidden' name='" + componenteHtml.CampoFormularioDto.IdFormulario + "_" + componenteHtml.CampoFormularioDto.CampoTabela + "' id='" + componenteHtml.CampoFormularioDto.IdFormulario + "_" + componenteHtml.CampoFormularioDto.CampoTabela + "' class='" + componenteHtml.CampoFormularioDto.Mascara + "' " + ( componenteHtml.CampoFormularioDto.CasasDecimais > 0 ? "decimal='" + componenteHtml.CampoFormularioDto.CasasDecimais + "'" : string.Empty ) + " />";
                    }
                    else
                    {
                        // Non-field components output their Html unless marked Invisivel, in which
                        // case they add an empty line.
                        strHtml = componenteHtml.ObjetoHtmlDto.Invisivel ? string.Empty : componenteHtml.ObjetoHtmlDto.Html;
                    }

                    // A component in column 1 or lower starts a new visual row, so a clearing div
                    // is placed in front of it.
                    if (componenteHtml.PosicaoColuna <= 1)
                    {
                        strHtml = "<div style='clear: both;'></div>" + strHtml;
                    }

                    html.AppendLine(strHtml);
                }
            }

            return html.ToString();
        }
    }
}
