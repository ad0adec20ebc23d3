/*
 * Turns a form's layout into flat lists of components, renders each one as an editor list item,
 * and emits jQuery event-binding script for it. GetComponentesHtmlCshtml first numbers the form's
 * layout rows and columns and fills in default widths. It then wraps every ObjetoHtml and
 * CampoFormulario in a ComponenteHtml, and GetComponentesHtml does the same wrapping without the
 * numbering. Both drop any item that appears as a child in the form's ArvoreObjetos, so nested
 * items appear only under their container. RenderizaRibComponente and RenderizaEventoComponente
 * read ArvoreObjetos to recurse into a container's children, so that tree must be filled before
 * either runs.
 */
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// One entry of the rendered form: its grid position, visibility and render location, plus
    /// exactly one payload DTO chosen by TipoComponente. The builders in this class set
    /// ObjetoHtmlDto for ComponenteHtml entries and CampoFormularioDto for Campo entries, and leave
    /// the other DTO null.
    /// </summary>
    public class ComponenteHtml
    {
        #region Atributos
        private int posicaoLinha;
        private int posicaoColuna;
        private bool visivel;
        private Formulario.ELocalRender localRender;
        /// <summary>
        /// Selects which DTO is meaningful. Every method here checks this value before touching a
        /// DTO, so a Campo entry's null ObjetoHtmlDto is never read.
        /// </summary>
        private TipoComponente tipoComponente;
        private ObjetoHtmlDto objetoHtmlDto;
        private CampoFormularioDto campoFormularioDto;
        #endregion

        #region Propriedades
        public int PosicaoLinha
        {
            get { return posicaoLinha; }
            set { posicaoLinha = value; }
        }
        public int PosicaoColuna
        {
            get { return posicaoColuna; }
            set { posicaoColuna = value; }
        }
        public bool Visivel
        {
            get { return visivel; }
            set { visivel = value; }
        }
        public Formulario.ELocalRender LocalRender
        {
            get { return localRender; }
            set { localRender = value; }
        }
        public TipoComponente TipoComponente
        {
            get { return tipoComponente; }
            set { tipoComponente = value; }
        }
        public ObjetoHtmlDto ObjetoHtmlDto
        {
            get { return objetoHtmlDto; }
            set { objetoHtmlDto = value; }
        }
        public CampoFormularioDto CampoFormularioDto
        {
            get { return campoFormularioDto; }
            set { campoFormularioDto = value; }
        }

        #endregion
        #region Metodos
        /// <summary>
        /// Walks the form's layout to number each item's row and column and give width-less items
        /// an equal share of the row. It then builds components from the form's objects and fields
        /// and drops those nested under a container. The layout pass changes the form's objects in
        /// place, so later calls see the assigned positions and widths.
        /// </summary>
        public static List<ComponenteHtml> GetComponentesHtmlCshtml(Formulario formulario)
        {
            var listaComponentes = new List<ComponenteHtml>();

            var listaObjetosReferenciados = new List<ObjetoReferenciado>();

            // Rows are numbered from 1 and the counter advances for every layout row, including
            // empty ones, so an empty row leaves a gap in the numbering.
            int linha = 1;

            foreach (var listaObjetos in formulario.Posicionamento.Linhas)
            {
                // Columns restart at 1 for each row. The renderer treats a column of 1 or less as
                // the start of a new visual row.
                int coluna = 1;
                // Integer division: 100 / 3 gives 33, so three columns fill 99%; an empty row
                // (Count 0) gets no share and its loop does nothing. Convert.ToInt32
                // changes nothing here because the quotient is already an int.
                int tamanhoPadraoColuna = listaObjetos.Count > 0 ? Convert.ToInt32(100 / listaObjetos.Count) : 0;

                foreach (var campo in listaObjetos)
                {
                    // An item that is neither a CampoFormulario nor an ObjetoHtml gets no position
                    // and does not advance the column counter.
                    if (campo is CampoFormulario)
                    {
                        (campo as CampoFormulario).PosicaoLinha = linha;
                        (campo as CampoFormulario).PosicaoColuna = coluna;

                        // Only a zero width is replaced. An explicit width is kept even if the
                        // row's widths then add up to more than 100.
                        if ((campo as CampoFormulario).TamanhoColuna == 0)
                            (campo as CampoFormulario).TamanhoColuna = tamanhoPadraoColuna;

                        coluna++;
                    }
                    else if (campo is ObjetoHtml.ObjetoHtml)
                    {
                        // A container is passed to the form's AdicionarObjetosReferenciados
                        // together with its own layout, but only when that layout exists and has
                        // at least one row. This happens before the container's own position is
                        // set.
                        if (campo is IObjetoContainer)
                        {
                            //Capturo os objetos referenciados  
                            if ((campo as IObjetoContainer).Posicionamento != null && (campo as IObjetoContainer).Posicionamento.Linhas.Count > 0)
                                formulario.AdicionarObjetosReferenciados((campo as ObjetoHtml.ObjetoHtml), (campo as IObjetoContainer).Posicionamento);
                        }

                        (campo as ObjetoHtml.ObjetoHtml).PosicaoLinha = linha;
                        (campo as ObjetoHtml.ObjetoHtml).PosicaoColuna = coluna;

                        //Define o tamanho de uma coluna de forma default (dividindo igualmente as colunas)
                        if ((campo as ObjetoHtml.ObjetoHtml).TamanhoColuna == 0)
                            (campo as ObjetoHtml.ObjetoHtml).TamanhoColuna = tamanhoPadraoColuna;

                        // The column advances only for recognised items, so fields and objects
                        // share one column sequence within the row. For example, a field, then a
                        // container, then a field get columns 1, 2 and 3.
                        coluna++;
                    }
                }

                linha++;
            }

            // Each object becomes a ComponenteHtml entry. Every ArvoreObjetos entry whose parent
            // is this object is also collected, and the removal step below uses that list.
            foreach (var objetoHtml in formulario.ObjetosHtml)
            {
                ComponenteHtml componenteHtml = new ComponenteHtml();
                componenteHtml.PosicaoLinha = objetoHtml.PosicaoLinha;
                componenteHtml.PosicaoColuna = objetoHtml.PosicaoColuna;
                componenteHtml.TipoComponente = TipoComponente.ComponenteHtml;
                componenteHtml.ObjetoHtmlDto = ObjetoHtmlDto.GetDto(objetoHtml);
                componenteHtml.LocalRender = objetoHtml.LocalRender;

                componenteHtml.Visivel = objetoHtml.Visivel;


                // With two objects A and B, this gathers every tree entry whose parent is A and
                // then every one whose parent is B. An entry reached under several parents can be
                // added more than once, which is harmless because removal is by id.
                listaObjetosReferenciados.AddRange(formulario.ArvoreObjetos.Where(x => x.ObjetoHtmlPai.IdObjeto == objetoHtml.IdObjeto));

                listaComponentes.Add(componenteHtml);
            }

            // Fields are wrapped the same way as objects but collect no references, because only
            // objects act as parents in the tree.
            foreach (var campo in formulario.CamposFormulario)
            {
                ComponenteHtml componenteHtml = new ComponenteHtml();
                componenteHtml.PosicaoLinha = campo.PosicaoLinha;
                componenteHtml.PosicaoColuna = campo.PosicaoColuna;
                componenteHtml.TipoComponente = TipoComponente.Campo;
                componenteHtml.CampoFormularioDto = CampoFormularioDto.GetDto(campo);
                componenteHtml.LocalRender = campo.LocalRender;

                componenteHtml.Visivel = campo.Visivel;

                listaComponentes.Add(componenteHtml);
            }

            #region C#

            //Removo os CampoFormulario da lista de objetos
            var listaCamposref = formulario.CamposFormulario.Where(x => listaObjetosReferenciados.Any(y => y.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && y.CampoFilho.Id == x.Id));
            // Both queries are lazy and run when the loops below enumerate them. For example, if
            // the tree holds an entry with parent A and child field 7, field 7 matches and its
            // top-level component is dropped, leaving it to be drawn inside A.
            var listaObjetosref = formulario.ObjetosHtml.Where(x => listaObjetosReferenciados.Any(y => y.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && y.ObjetoFilho.IdObjeto == x.IdObjeto));

            foreach(var objetoHtml in listaObjetosref)
            {
                // The TipoComponente test comes first and && short-circuits, so the null
                // ObjetoHtmlDto of a Campo entry is never dereferenced. RemoveAll removes every
                // matching entry, so duplicates also go.
                listaComponentes.RemoveAll(x => x.TipoComponente == TipoComponente.ComponenteHtml && x.ObjetoHtmlDto.Id == objetoHtml.IdObjeto);
            }

            foreach (var campo in listaCamposref)
            {
                // Fields are matched by CampoFormularioDto.Id. The type test again guards against
                // the null DTO on object entries.
                listaComponentes.RemoveAll(x => x.TipoComponente == TipoComponente.Campo && x.CampoFormularioDto.Id == campo.Id);
            }

            //final do codigo
            #endregion

            return listaComponentes;
        }

        /// <summary>
        /// Same wrapping and child removal as GetComponentesHtmlCshtml, but with no layout pass.
        /// Positions and widths are taken as they already stand on the objects, and ArvoreObjetos
        /// must already hold the parent-child entries.
        /// </summary>
        public static List<ComponenteHtml> GetComponentesHtml(Formulario formulario)
        {
            var listaComponentes = new List<ComponenteHtml>();

            var listaObjetosReferenciados = new List<ObjetoReferenciado>();

            foreach (var objetoHtml in formulario.ObjetosHtml)
            {
                ComponenteHtml componenteHtml = new ComponenteHtml();
                componenteHtml.PosicaoLinha = objetoHtml.PosicaoLinha;
                componenteHtml.PosicaoColuna = objetoHtml.PosicaoColuna;
                componenteHtml.TipoComponente = TipoComponente.ComponenteHtml;
                componenteHtml.ObjetoHtmlDto = ObjetoHtmlDto.GetDto(objetoHtml);
                componenteHtml.LocalRender = objetoHtml.LocalRender;

                componenteHtml.Visivel = objetoHtml.Visivel;


                // These references come from the form's existing ArvoreObjetos only. No container
                // layout is added to it here.
                listaObjetosReferenciados.AddRange(formulario.ArvoreObjetos.Where(x => x.ObjetoHtmlPai.IdObjeto == objetoHtml.IdObjeto));

                listaComponentes.Add(componenteHtml);
            }

            foreach (var campo in formulario.CamposFormulario)
            {
                ComponenteHtml componenteHtml = new ComponenteHtml();
                componenteHtml.PosicaoLinha = campo.PosicaoLinha;
                componenteHtml.PosicaoColuna = campo.PosicaoColuna;
                componenteHtml.TipoComponente = TipoComponente.Campo;
                componenteHtml.CampoFormularioDto = CampoFormularioDto.GetDto(campo);
                componenteHtml.LocalRender = campo.LocalRender;

                componenteHtml.Visivel = campo.Visivel;

                listaComponentes.Add(componenteHtml);
            }

            #region C#

            //Removo os CampoFormulario da lista de objetos
            var listaCamposref = formulario.CamposFormulario.Where(x => listaObjetosReferenciados.Any(y => y.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && y.CampoFilho.Id == x.Id));
            var listaObjetosref = formulario.ObjetosHtml.Where(x => listaObjetosReferenciados.Any(y => y.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && y.ObjetoFilho.IdObjeto == x.IdObjeto));

            foreach (var objetoHtml in listaObjetosref)
            {
                listaComponentes.RemoveAll(x => x.TipoComponente == TipoComponente.ComponenteHtml && x.ObjetoHtmlDto.Id == objetoHtml.IdObjeto);
            }

            foreach (var campo in listaCamposref)
            {
                listaComponentes.RemoveAll(x => x.TipoComponente == TipoComponente.Campo && x.CampoFormularioDto.Id == campo.Id);
            }

            //final do codigo
            #endregion

            return listaComponentes;
        }

        /// <summary>
        /// Builds the editor markup for one component as an li element. For a container, the markup
        /// includes its children, rendered by calling this method on each child, so nesting of any
        /// depth comes out as nested lists. The result string is meant to be appended by the
        /// caller.
        /// </summary>
        public static string RenderizaRibComponente(Formulario formulario, ComponenteHtml componenteHtml)
        {
            StringBuilder sbretorno = new StringBuilder();

            if (componenteHtml.TipoComponente == TipoComponente.Campo)
            {
                // Each flag adds a class preceded by a space, so several combine cleanly. For
                // example, a hidden required field gives " invisivel requerido".
                string classes = "";
                if (!componenteHtml.CampoFormularioDto.Visivel)
                {
                    classes += " invisivel";
                }

                if (componenteHtml.CampoFormularioDto.Requerido)
                {
                    classes += " requerido";
                }

                if (componenteHtml.CampoFormularioDto.ApenasLeitura)
                {
                    classes += " apenasLeitura";
                }

                if (componenteHtml.CampoFormularioDto.ExibeGrid)
                {
                    classes += " exibeGrid";
                }

                // Five points are taken off the stored width, presumably for spacing. For example,
                // a width of 33 gives "28%", and a width of 0 or less falls back to "10%".
                string larguraColuna = componenteHtml.CampoFormularioDto.TamanhoColuna > 0 ? System.Convert.ToString(componenteHtml.CampoFormularioDto.TamanhoColuna - 5) + "%" : "10%";

                // The click handler stops immediate propagation, which also stops bubbling.
                // Without it, a click on a nested item would also select the container li around
                // it. The rel value marks the element as a field.
                sbretorno.AppendLine("<li class=\"ui-state-default " + classes + "\" id=\"" + componenteHtml.CampoFormularioDto.Id + "\" onclick=\"SelecionaComponente(this);event.stopImmediatePropagation();\" style=\"width: " + larguraColuna + "\" rel=\"campo\">");

                // For a field, the hidden 'classe' input carries the mask. An object fills the
                // same slot with its CSS class, so client script can read one selector for both
                // kinds.
                sbretorno.AppendLine("<input type='hidden' class='classe' value='" + HttpUtility.HtmlEncode(componenteHtml.CampoFormularioDto.Mascara) + "' />");
                sbretorno.AppendLine("<input type='hidden' class='idCampo' value='" + componenteHtml.CampoFormularioDto.Id + "' />");
                sbretorno.AppendLine("<input type='hidden' class='tagHtml' value='input' />");

                // Each event becomes an li whose class is the event name, holding its id and the
                // encoded system and client method text in pre blocks.
                sbretorno.AppendLine("<ul class='eventos'>");
                foreach (EventoObjetoDto evento in componenteHtml.CampoFormularioDto.ListaEventos)
                {
                    sbretorno.AppendLine("<li class='" + HttpUtility.HtmlEncode(evento.NomeEvento) + "'>");
                    sbretorno.AppendLine("<input type='hidden' class='IdEvento' value='" + HttpUtility.HtmlEncode(evento.IdEvento) + "'/>");
                    sbretorno.AppendLine("<pre class='Sistema'>" + HttpUtility.HtmlEncode(evento.MetodoSistema) + "</pre>");
                    sbretorno.AppendLine("<pre class='Cliente'>" + HttpUtility.HtmlEncode(evento.MetodoCliente) + "</pre>");
                    sbretorno.AppendLine("</li>");
                }
                sbretorno.AppendLine("</ul>");

                sbretorno.AppendLine("<span class='label'>" + HttpUtility.HtmlEncode(componenteHtml.CampoFormularioDto.Label) + "</span>");

                sbretorno.AppendLine("<span class='tamanhoLinhaObjeto'></span>");

                sbretorno.AppendLine("</li>");
            }
            else
            {
                // A container's children are read from ArvoreObjetos, fields first and then
                // objects, each set sorted by its own row and column. The combined list is sorted
                // again before output, so this order is not final.
                List<ComponenteHtml> listaComponentesObjeto = new List<ComponenteHtml>();
                #region C#
                // Picks the tree entries of field type whose parent id equals this component's
                // ObjetoHtmlDto.Id.
                var listaCampos = from x in formulario.ArvoreObjetos
                                  where x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && x.ObjetoHtmlPai.IdObjeto == componenteHtml.ObjetoHtmlDto.Id
                                  orderby x.CampoFilho.PosicaoLinha, x.CampoFilho.PosicaoColuna
                                  select x;

                foreach (var campo in listaCampos)
                {
                    ComponenteHtml componenteHtmlContainer = new ComponenteHtml();
                    componenteHtmlContainer.PosicaoLinha = campo.CampoFilho.PosicaoLinha;
                    componenteHtmlContainer.PosicaoColuna = campo.CampoFilho.PosicaoColuna;
                    componenteHtmlContainer.LocalRender = campo.CampoFilho.LocalRender;
                    componenteHtmlContainer.TipoComponente = TipoComponente.Campo;
                    componenteHtmlContainer.CampoFormularioDto = CampoFormularioDto.GetDto(campo.CampoFilho);

                    listaComponentesObjeto.Add(componenteHtmlContainer);
                }

                // Picks the child objects the same way. Each one becomes a ComponenteHtml entry,
                // so a nested container is rendered with its own children.
                var listaObjetosHtml = from x in formulario.ArvoreObjetos
                                       where x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && x.ObjetoHtmlPai.IdObjeto == componenteHtml.ObjetoHtmlDto.Id
                                       orderby x.ObjetoFilho.PosicaoLinha, x.ObjetoFilho.PosicaoColuna
                                       select x;

                foreach (var objeto in listaObjetosHtml)
                {
                    ComponenteHtml componenteHtmlContainer = new ComponenteHtml();
                    componenteHtmlContainer.PosicaoLinha = objeto.ObjetoFilho.PosicaoLinha;
                    componenteHtmlContainer.PosicaoColuna = objeto.ObjetoFilho.PosicaoColuna;
                    componenteHtmlContainer.LocalRender = objeto.ObjetoFilho.LocalRender;
                    componenteHtmlContainer.TipoComponente = TipoComponente.ComponenteHtml;
                    componenteHtmlContainer.ObjetoHtmlDto = ObjetoHtmlDto.GetDto(objeto.ObjetoFilho);

                    listaComponentesObjeto.Add(componenteHtmlContainer);
                }

                #endregion

                // Objects use only the Invisivel flag. Required, read-only and grid classes apply
                // to fields alone.
                string classes = "";
                if (componenteHtml.ObjetoHtmlDto.Invisivel)
                {
                    classes += " invisivel";
                }

                // Width follows the same minus-five rule as fields. Height uses TamanhoLinha in
                // pixels when positive, so 200 gives "200px", and otherwise "auto".
                string larguraColuna = componenteHtml.ObjetoHtmlDto.TamanhoColuna > 0 ? System.Convert.ToString(componenteHtml.ObjetoHtmlDto.TamanhoColuna - 5) + "%" : "10%";
                string alturaLinha = componenteHtml.ObjetoHtmlDto.TamanhoLinha > 0 ? System.Convert.ToString(componenteHtml.ObjetoHtmlDto.TamanhoLinha) + "px" : "auto";
                // The element id here is IdHtml, not the numeric Id. The Id goes into the hidden
                // idCampo input instead.
                sbretorno.AppendLine("<li class=\"ui-state-default " + classes + "\" id=\"" + componenteHtml.ObjetoHtmlDto.IdHtml + "\" onclick=\"SelecionaComponente(this);event.stopImmediatePropagation();\" style=\"width: " + larguraColuna + ";min-height:" + alturaLinha + "\" rel=\"ObjetoHtml\">");

                sbretorno.AppendLine("<input type='hidden' class='classe' value='" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.ClasseCss) + "' />");
                sbretorno.AppendLine("<input type='hidden' class='classformularioRef' value='" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.IdFormularioRef) + "' />");
                sbretorno.AppendLine("<input type='hidden' class='classconsultaRef' value='" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.IdConsultaRef) + "' />");
                sbretorno.AppendLine("<input type='hidden' class='classparametroRef' value='" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.ParametrosRef) + "' />");

                sbretorno.AppendLine("<input type='hidden' class='idCampo' value='" + componenteHtml.ObjetoHtmlDto.Id + "' />");
                // The tag name comes from the object's type. For fields it is always 'input'.
                sbretorno.AppendLine("<input type='hidden' class='tagHtml' value='" + componenteHtml.ObjetoHtmlDto.TipoObjetoHtml.TagHtml + "' />");

                sbretorno.AppendLine("<ul class='eventos'>");
                foreach (EventoObjetoDto evento in componenteHtml.ObjetoHtmlDto.ListaEventos)
                {
                    sbretorno.AppendLine("<li class='" + HttpUtility.HtmlEncode(evento.NomeEvento) + "'>");
                    sbretorno.AppendLine("<input type='hidden' class='IdEvento' value='" + HttpUtility.HtmlEncode(evento.IdEvento) + "'/>");
                    sbretorno.AppendLine("<pre class='Sistema'>" + HttpUtility.HtmlEncode(evento.MetodoSistema) + "</pre>");
                    sbretorno.AppendLine("<pre class='Cliente'>" + HttpUtility.HtmlEncode(evento.MetodoCliente) + "</pre>");
                    sbretorno.AppendLine("</li>");
                }
                sbretorno.AppendLine("</ul>");

                // This id is shared by the children's div and by the add-row handler, so the two
                // must stay in step.
                string idContainer = "FormularioCamposEnvolvidos" + componenteHtml.ObjetoHtmlDto.IdHtml;

                // Only types that support fields get the edit icons, the hidden pnC panel and the
                // nested child lists. Any other object renders just its label and type
                // description.
                if (componenteHtml.ObjetoHtmlDto.TipoObjetoHtml.SuportaCampos)
                {
                    // VirtualPathUtility.ToAbsolute("~/") gives the application root, so the image
                    // paths work under any virtual directory. The add-row icon shows the hidden
                    // panel before calling AddLinhaCampos with the container id.
                    sbretorno.AppendLine("<span class='label'>" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.Label) + "</span> (" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.TipoObjetoHtml.Descricao) + ") <img src='" + VirtualPathUtility.ToAbsolute("~/") + "img/config-campos.png' alt='Editar Campos' style='padding-left: 5px; position: relative; top: 3px;' class='editarCampos' /><img src='" + VirtualPathUtility.ToAbsolute("~/") + "img/icons/row_add_after.png' alt='Adicionar Linha' style='padding-left: 5px; position: relative; top: 3px;' onclick=\"$(this).parent().find('.FormatacaoCampos').show();AddLinhaCampos(event, '" + idContainer + "');\" class='editarCampos' /><span class='tamanhoLinhaObjeto'></span><div id='pnC" + componenteHtml.ObjetoHtmlDto.IdHtml + "' class='FormatacaoCampos' style='display: none;'>");
                    sbretorno.AppendLine("<div>");
                    sbretorno.AppendLine("<span>Objetos</span>");
                    sbretorno.AppendLine("</div>");
                    sbretorno.AppendLine("<div>");
                    sbretorno.AppendLine("<div id='" + idContainer + "' class='containerCamposEnvolvidos'>");
                    if (listaComponentesObjeto.Count > 0)
                    {
                        // Marks that no row group has been closed yet, so the first row start does
                        // not emit a closing tag.
                        bool primeiro = true;

                        sbretorno.AppendLine("<ul class='connectedSortable formularioComponente'>");

                        // Children are ordered by row and then column, and a column of 1 or less
                        // starts a new ul. For example, children at (1,1), (1,2) and (2,1) give
                        // one ul with two items and then a second ul with one item.
                        foreach (var componenteContainer in listaComponentesObjeto.OrderBy(x => x.PosicaoLinha).ThenBy(x => x.PosicaoColuna))
                        {
                            if (componenteContainer.PosicaoColuna <= 1)
                            {
                                if (primeiro)
                                {
                                    primeiro = false;
                                }
                                else
                                {
                                    sbretorno.AppendLine("<div class='tamanhoLinha'></div></ul><ul class='connectedSortable formularioComponente'>");
                                }
                            }

                            // Calls this method for the child, so a nested container brings in its
                            // own children in the same layout.
                            sbretorno.AppendLine(RenderizaRibComponente(formulario, componenteContainer));
                        }
                        // Closes the last row group once at least one row start has been seen,
                        // adding the same tamanhoLinha spacer used between groups.
                        if (!primeiro)
                        {
                            sbretorno.AppendLine("<div class='tamanhoLinha'></div></ul>");
                        }
                    }
                    // These three tags close, in order, the children's div, its wrapper div and
                    // the pnC panel opened in the label line.
                    sbretorno.AppendLine("</div>");
                    sbretorno.AppendLine("</div>");
                    sbretorno.AppendLine("</div>");
                }
                else
                {
                    sbretorno.AppendLine("<span class='label'>" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.Label) + "</span> (" + HttpUtility.HtmlEncode(componenteHtml.ObjetoHtmlDto.TipoObjetoHtml.Descricao) + ")");
                    sbretorno.AppendLine("<span class='tamanhoLinhaObjeto'></span>");
                }
                sbretorno.AppendLine("</li>");
            }
            return sbretorno.ToString();
        }
        /// <summary>
        /// Produces jQuery binding statements for a component's events and, for a visible
        /// container, for its visible children by calling this method on each. Fields bind only
        /// when visible. Each generated line calls the event name as a jQuery method, with the
        /// system code followed by the client code as the handler body.
        /// </summary>
        public static string RenderizaEventoComponente(string idFormulario, ComponenteHtml componenteHtml)
        {
            StringBuilder sbretorno = new StringBuilder();
            // The form is loaded from ServiceCache on every call, nested calls included. Only the
            // object branch uses it.
            Formulario formulario = Services.ServiceCache.GetFormulario(idFormulario, true);

            if (componenteHtml.TipoComponente == TipoComponente.Campo)
            {
                if (componenteHtml.CampoFormularioDto.Visivel)
                {
                    foreach (EventoObjetoDto evento in componenteHtml.CampoFormularioDto.ListaEventos)
                    {
                        // Search fields are bound on an element whose id has the 'idIdParam'
                        // prefix. Other fields use the plain id.
                        if(componenteHtml.CampoFormularioDto.CampoHtml == "PesquisaField")
                        {
                            sbretorno.AppendLine("$('#idIdParam" + componenteHtml.CampoFormularioDto.IdFormulario + "_" + componenteHtml.CampoFormularioDto.CampoTabela + "')." + evento.NomeEvento + "(function(event){" + evento.MetodoSistema + " " + evento.MetodoCliente + "});");
                        }
                        else
                        {
                            // For example, IdFormulario "F1", CampoTabela "Nome" and event
                            // "change" produce $('#F1_Nome').change(function(event){...});.
                            sbretorno.AppendLine("$('#" + componenteHtml.CampoFormularioDto.IdFormulario + "_" + componenteHtml.CampoFormularioDto.CampoTabela + "')." + evento.NomeEvento + "(function(event){" + evento.MetodoSistema + " " + evento.MetodoCliente + "});");
                        }
                        
                    }
                }
            }
            else
            {
                // An invisible object skips both its own events and all of its children's.
                if (!componenteHtml.ObjetoHtmlDto.Invisivel)
                {
                    List<ComponenteHtml> listaComponentesObjeto = new List<ComponenteHtml>();
                    #region C#

                    // Only visible child fields are kept. Each child is looked up in
                    // CamposFormulario with First, which throws InvalidOperationException if the
                    // id is not there.
                    var listaCampos = from x in formulario.ArvoreObjetos
                                      where x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && x.ObjetoHtmlPai.IdObjeto == componenteHtml.ObjetoHtmlDto.Id && formulario.CamposFormulario.First(y => y.Id == x.CampoFilho.Id).Visivel
                                      orderby x.CampoFilho.PosicaoLinha, x.CampoFilho.PosicaoColuna
                                      select x;

                    foreach (var campo in listaCampos)
                    {
                        ComponenteHtml componenteHtmlContainer = new ComponenteHtml();
                        componenteHtmlContainer.PosicaoLinha = campo.CampoFilho.PosicaoLinha;
                        componenteHtmlContainer.PosicaoColuna = campo.CampoFilho.PosicaoColuna;
                        componenteHtmlContainer.LocalRender = campo.CampoFilho.LocalRender;
                        componenteHtmlContainer.TipoComponente = TipoComponente.Campo;
                        componenteHtmlContainer.CampoFormularioDto = CampoFormularioDto.GetDto(campo.CampoFilho);

                        listaComponentesObjeto.Add(componenteHtmlContainer);
                    }

                    // Child objects are filtered the same way against ObjetosHtml, with the same
                    // exception when an id is missing.
                    var listaObjetosHtml = from x in formulario.ArvoreObjetos
                                           where x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && x.ObjetoHtmlPai.IdObjeto == componenteHtml.ObjetoHtmlDto.Id && formulario.ObjetosHtml.First(y => y.IdObjeto == x.ObjetoFilho.IdObjeto).Visivel
                                           orderby x.ObjetoFilho.PosicaoLinha, x.ObjetoFilho.PosicaoColuna
                                           select x;

                    foreach (var objeto in listaObjetosHtml)
                    {
                        ComponenteHtml componenteHtmlContainer = new ComponenteHtml();
                        componenteHtmlContainer.PosicaoLinha = objeto.ObjetoFilho.PosicaoLinha;
                        componenteHtmlContainer.PosicaoColuna = objeto.ObjetoFilho.PosicaoColuna;
                        componenteHtmlContainer.LocalRender = objeto.ObjetoFilho.LocalRender;
                        componenteHtmlContainer.TipoComponente = TipoComponente.ComponenteHtml;
                        componenteHtmlContainer.ObjetoHtmlDto = ObjetoHtmlDto.GetDto(objeto.ObjetoFilho);

                        listaComponentesObjeto.Add(componenteHtmlContainer);
                    }

                    foreach (EventoObjetoDto evento in componenteHtml.ObjetoHtmlDto.ListaEventos)
                    {
                        // afterClick events are left out of this generated binding. Every other
                        // event name is bound.
                        if (evento.NomeEvento != "afterClick")
                        {
                            // The selector joins the form's Id and IdHtml with an underscore,
                            // while field selectors use the field's own IdFormulario.
                            sbretorno.AppendLine("$('#" + formulario.Id + "_" + componenteHtml.ObjetoHtmlDto.IdHtml + "')." + evento.NomeEvento + "(function(event){" + evento.MetodoSistema + " " + evento.MetodoCliente + "});");
                        }
                    }
                    #endregion

                    if (listaComponentesObjeto.Count > 0)
                    {
                        foreach (var componenteContainer in listaComponentesObjeto.OrderBy(x => x.PosicaoLinha).ThenBy(x => x.PosicaoColuna))
                        {
                            // Each child is handled in row and column order, passing the same form
                            // id, so nested containers emit their own bindings in turn.
                            sbretorno.AppendLine(RenderizaEventoComponente(idFormulario, componenteContainer));
                        }
                    }
                }
            }
            return sbretorno.ToString();
        }
        #endregion
    }
}
