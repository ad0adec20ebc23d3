/*
 * Represents a layout element of a form (Formulario) and turns it into HTML and client-side
 * JavaScript. ToHtml fills the type's template, then walks the form's ArvoreObjetos to render this
 * object's child fields and nested objects in row and column order, recursing into nested objects.
 * List, chart and company-selection types replace that template output with markup from
 * GetListaHtml, GetGraficoHtml or GetSelecaoEmpresasHtml. The Get*Script methods emit JavaScript
 * that defines an object at FormId.IdHtml with carregar and limpar functions, bound to elements
 * that the HTML methods emit under the id FormId_IdHtml, so an object's markup and its script must
 * both reach the page. Formulario is the shared state: it holds the fields, objects, links and
 * events this class reads, and it must be set before events are added or anything is rendered.
 */
using FrameworkMVC.Models;
using FrameworkMVC.Models.Rib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.ObjetoHtml
{
    /// <summary>
    /// Classe que identifica um objeto html utilizado em uma tela
    /// </summary>
    public class ObjetoHtml
    {
        /// <summary>
        /// Defaults a new object to render in the form's CadastroConteudo area and to be visible.
        /// Every other flag starts false, positions and sizes start at 0, and strings start null;
        /// ToHtml reads a size of 0 as auto.
        /// </summary>
        public ObjetoHtml()
		{
            this.LocalRender = Formulario.ELocalRender.CadastroConteudo;
            this.Visivel = true;
		}

        /// <summary>
        /// Backing store for IdFormulario. Nothing here keeps it in step with the Formulario
        /// reference, so setting one leaves the other unchanged.
        /// </summary>
        private string _idFormulario;

        /// <summary>
        /// Owning form, left out of XML serialization. After deserializing it is null until
        /// assigned, and ToHtml, AdicionarEvento and the Get*Script and Get*Html methods
        /// dereference it without a null check.
        /// </summary>
        [XmlIgnore]
        public virtual Formulario Formulario { get; set; }

        /// <summary>
        /// Serialized as an XML element, so the owning form's id survives a serialization round
        /// trip in which Formulario itself is skipped.
        /// </summary>
        [XmlElement]
        public virtual string IdFormulario
        {
            get { return _idFormulario; }
            set { _idFormulario = value; }
        }

        /// <summary>
        /// Key of this object inside its form. Equals and GetHashCode pair it with Formulario, the
        /// ArvoreObjetos lookups in ToHtml match parents and children by it, and wrappers and tab
        /// links use it as 'tb_' + IdObjeto.
        /// </summary>
        public virtual string IdObjeto { get; set; }
        /// <summary>
        /// Joined to Formulario.Id as FormId_IdHtml for DOM ids and name attributes, and as
        /// FormId.IdHtml for the client-side JavaScript object. With form 'frm1' and IdHtml 'grd'
        /// these become 'frm1_grd' and 'frm1.grd'.
        /// </summary>
        public virtual string IdHtml { get; set; }
        public virtual string Label { get; set; }
        public virtual bool Visivel { get; set; }
        /// <summary>
        /// Within this class it is read only by GetGridScript, where true writes editable:false
        /// into the jqxGrid options.
        /// </summary>
        public virtual bool ApenasLeitura { get; set; }
        /// <summary>
        /// Row and column drive ordering. ToHtml sorts a parent's children by PosicaoLinha, then
        /// PosicaoColuna, and a PosicaoColuna above 1 keeps a child on the current visual row
        /// instead of starting a new one.
        /// </summary>
        public virtual int PosicaoLinha { get; set; }
        public virtual int PosicaoColuna { get; set; }
        /// <summary>
        /// Width as a percentage of the container in the wrapper divs ToHtml builds. A value of 0
        /// yields width auto, and 50 becomes 'width: 50%'.
        /// </summary>
        public virtual int TamanhoColuna { get; set; }
        public virtual int TamanhoLinha { get; set; }
        public virtual string ClasseCss { get; set; }
        /// <summary>
        /// Supplies the template (Html) that ToHtml fills. It also supplies the TagHtml and
        /// FlagObjetoSistema values that choose between the wrapper, list, chart, company-selection
        /// and grid-script branches.
        /// </summary>
        public virtual TipoObjetoHtml TipoObjetoHtml { get; set; }
        public virtual bool ItemSalvo { get; set; }
        public virtual string IdFormularioRef { get; set; }
        public virtual string IdConsultaRef { get; set; }
        public virtual string ParametrosRef { get; set; }
        public virtual string Estilo { get; set; }
        public virtual Formulario.ELocalRender LocalRender { get; set; }
        public virtual bool FlagFormularioCshtml { get; set; }

        /// <summary>
        /// Computed on each read from the form's event list: events of ObjetoHtml type whose
        /// ObjetoHtml has this IdObjeto. A new list is built every time, so adding to the result
        /// changes nothing. An empty list comes back when Formulario or its EventosObjeto is null.
        /// </summary>
        public virtual IEnumerable<EventoObjeto> EventosObjeto
        {
            get
            {
                var retorno = new List<EventoObjeto>();

                if (this.Formulario != null && this.Formulario.EventosObjeto != null)
                    retorno =
                        this.Formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.ObjetoHtml && x.ObjetoHtml.IdObjeto == this.IdObjeto).ToList();

                return retorno;
            }
        }

        /// <summary>
        /// Gets this object's event record for nomeEvento from the form, binds it to this object,
        /// marks it saved and stores both JavaScript bodies. Formulario must be set. A null body is
        /// stored as an empty string.
        /// </summary>
        public virtual EventoObjeto AdicionarEvento(string nomeEvento, ParametrosEventosSave evento)
        {
            var eventoObjeto = this.Formulario.GetEventoDeObjeto(this, nomeEvento);
            eventoObjeto.SetObjetoHtml(this);
            eventoObjeto.ItemSalvo = true;
            eventoObjeto.NomeEvento = nomeEvento;
            // Entities are decoded in the order &amp;, &quot;, &lt;, &gt;, so '&quot;x&quot; &gt;
            // 1' becomes '"x" > 1'. Because &amp; goes first, '&amp;lt;' becomes '&lt;' and then
            // '<'.
            eventoObjeto.MetodoCliente =
                evento.FuncaoJavascriptCliente != null
                    ? evento.FuncaoJavascriptCliente.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<")
                        .Replace("&gt;", ">")
                    : string.Empty;
            eventoObjeto.MetodoSistema =
                evento.FuncaoJavascriptSistema != null
                    ? evento.FuncaoJavascriptSistema.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<")
                        .Replace("&gt;", ">")
                    : string.Empty;
            return eventoObjeto;
        }

        /// <summary>
        /// Follows the same flow as the overload above, but copies MetodoCliente and MetodoSistema
        /// from an existing event unchanged, with no entity decoding. evento.NomeEvento selects
        /// which record is fetched.
        /// </summary>
        public virtual EventoObjeto AdicionarEvento(EventoObjeto evento)
        {
            var eventoObjeto = this.Formulario.GetEventoDeObjeto(this, evento.NomeEvento);
            eventoObjeto.SetObjetoHtml(this);
            eventoObjeto.ItemSalvo = true;
            eventoObjeto.NomeEvento = evento.NomeEvento;
            eventoObjeto.MetodoCliente = evento.MetodoCliente;
            eventoObjeto.MetodoSistema = evento.MetodoSistema;
            return eventoObjeto;
        }


        /// <summary>
        /// Registers the arguments as children of this object in the form, and does nothing while
        /// Formulario is null. The test uses the exact runtime type, so only CampoFormulario and
        /// CampoFormularioPesquisa take the field branch. Any other argument is cast to ObjetoHtml,
        /// which throws InvalidCastException when it is not one. A null argument throws on GetType.
        /// </summary>
        public virtual void AddObjetoLinha(params object[] colunas)
        {
            if (this.Formulario != null)
            {
                foreach (var coluna in colunas)
                {
                    if (coluna.GetType() != typeof(CampoFormulario) && coluna.GetType() != typeof(CampoFormularioPesquisa) )
                    {
                        // A nested object is first added to the form's object list and then linked
                        // under this object's IdObjeto. ToHtml later renders only children that
                        // are present in Formulario.ObjetosHtml.
                        this.Formulario.AddObjetoHtml((ObjetoHtml)coluna);
                        this.Formulario.AdicionarObjetoEnvolvido(this.IdObjeto, ((ObjetoHtml)coluna).IdObjeto);
                    }else
                    {
                        // Fields are only linked by id; they are not added to the form here. The
                        // CampoFormularioPesquisa case relies on the cast to CampoFormulario
                        // succeeding.
                        this.Formulario.AdicionarCampoReferenciado(this.IdObjeto, ((CampoFormulario)coluna).Id);
                    }
                }
            }
        }

        public virtual string ToHtml()
        {
            string html = this.TipoObjetoHtml.Html;
            // Replacements are literal string substitutions, and a null Label, ClasseCss or Estilo
            // simply removes its placeholder. With form 'frm1', IdHtml 'pnl' and TamanhoLinha 0,
            // @id and @name both become 'frm1_pnl' and @height becomes 'auto'.
            html = html.Replace("@id", this.Formulario.Id + "_" + this.IdHtml)
                       .Replace("@name", this.Formulario.Id + "_" + this.IdHtml)
                       .Replace("@label", this.Label)
                       .Replace("@class", this.ClasseCss)
                       .Replace("@height", this.TamanhoLinha == 0 ? "auto" : this.TamanhoLinha + "px")
                       .Replace("@estilo", this.Estilo);

            var componentes = new List<ComponenteHtml>();
            // Selects links whose child is a field and whose parent is this object. Each is kept
            // only when the field still exists in Formulario.CamposFormulario, and the result is
            // sorted by the field's row, then column.
            var arvoreCampos = this.Formulario.ArvoreObjetos.Where(objetoReferenciado =>
                objetoReferenciado.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario &&
                objetoReferenciado.ObjetoHtmlPai.IdObjeto == this.IdObjeto &&
                this.Formulario.CamposFormulario.Any(x => x.Id == objetoReferenciado.CampoFilho.Id))
                .OrderBy(x => x.CampoFilho.PosicaoLinha).ThenBy(x => x.CampoFilho.PosicaoColuna);

            foreach (var objetoReferenciado in arvoreCampos)
            {
                // Fields and nested objects are wrapped in ComponenteHtml entries that carry just
                // the position and a DTO, so both kinds can be merged into one ordering below.
                var componente = new ComponenteHtml();
                componente.PosicaoLinha = objetoReferenciado.CampoFilho.PosicaoLinha;
                componente.PosicaoColuna = objetoReferenciado.CampoFilho.PosicaoColuna;
                componente.TipoComponente = TipoComponente.Campo;
                componente.CampoFormularioDto = CampoFormularioDto.GetDto(objetoReferenciado.CampoFilho);
                componentes.Add(componente);
            }

            // Applies the same selection to links whose child is another ObjetoHtml, kept only
            // when that object is in Formulario.ObjetosHtml.
            var arvoreObjetos = this.Formulario.ArvoreObjetos.Where(objetoReferenciado =>
                objetoReferenciado.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml &&
                objetoReferenciado.ObjetoHtmlPai.IdObjeto == this.IdObjeto &&
                this.Formulario.ObjetosHtml.Any(x => x.IdObjeto == objetoReferenciado.ObjetoFilho.IdObjeto))
                .OrderBy(x => x.ObjetoFilho.PosicaoLinha).ThenBy(x => x.ObjetoFilho.PosicaoColuna);

            foreach (var objetoReferenciado in arvoreObjetos)
            {
                var componente = new ComponenteHtml();
                componente.PosicaoLinha = objetoReferenciado.ObjetoFilho.PosicaoLinha;
                componente.PosicaoColuna = objetoReferenciado.ObjetoFilho.PosicaoColuna;
                componente.TipoComponente = TipoComponente.ComponenteHtml;
                componente.ObjetoHtmlDto = ObjetoHtmlDto.GetDto(objetoReferenciado.ObjetoFilho);
                componentes.Add(componente);
            }

            // camposEnvolvidos collects the children's HTML, starting from a single space, and
            // ulAbas collects tab headings. The merged list is sorted again by row and column.
            // LINQ ordering is stable, so a field and an object at the same position keep the
            // field first.
            string camposEnvolvidos = " ";
            string ulAbas = "<ul>";
            foreach (var objeto in from x in componentes orderby x.PosicaoLinha, x.PosicaoColuna select x)
            {
                string temp = "";
                if (objeto.TipoComponente == TipoComponente.Campo)
                {
                    // The DTO carries only the id, so the live field is fetched again from the
                    // form. First takes the first match when ids repeat.
                    CampoFormulario campo =
                        this.Formulario.CamposFormulario.First(x => x.Id == objeto.CampoFormularioDto.Id);
                    temp = campo.ToHtml(string.Empty);

                    // A column above 1 continues the current row, while column 1 or lower inserts
                    // a clearing div first. Children at (1,1), (1,2) and (2,1) give clear+A, B,
                    // clear+C: two visual rows.
                    if (campo.PosicaoColuna > 1)
                        camposEnvolvidos += temp;
                    else
                        camposEnvolvidos += "<div style='clear: both;'></div>" + temp;
                }
                else
                {
                    ObjetoHtml objHtml = this.Formulario.ObjetosHtml.First(x => x.IdObjeto == objeto.ObjetoHtmlDto.Id);
                    // Nested objects render through this same method, so the object tree must be
                    // acyclic for the recursion to finish.
                    temp = objHtml.ToHtml();
                    if (objHtml.PosicaoColuna > 1)
                        camposEnvolvidos += temp;
                    else
                        camposEnvolvidos += "<div style='clear: both;'></div>" + temp;

                    // The tabControl test runs on the template after placeholder replacement. Each
                    // nested object, but no field, adds a tab whose href '#tb_' + IdObjeto points
                    // at the id carried by that child's own wrapper.
                    if (html.Contains("tabControl"))
                    {
                        ulAbas += "<li><a href='#tb_" + objHtml.IdObjeto + "'>" + objHtml.Label + "</a></li>";
                    }
                }
            }

            ulAbas += "</ul>";
            // With no tabs the list would be just '<ul></ul>'. It is dropped so that non-tab
            // templates gain no empty list.
            if (ulAbas == "<ul></ul>") ulAbas = "";
            // Tab headings are placed ahead of the children's markup in the same placeholder.
            html = html.Replace("@camposEnvolvidos", ulAbas + camposEnvolvidos);

            // For formDetail templates, @src is emptied here, so the reference branches below find
            // no placeholder left to fill.
            if (html.Contains("formDetail"))
            {
                html = html.Replace("@src", string.Empty);
            }

            // @src precedence is IdFormularioRef, then IdConsultaRef, else empty. ToAbsolute('~/')
            // gives the application root. With root '/', IdFormularioRef 'F10', ParametrosRef
            // 'a=1' and FlagFormularioCshtml false, the URL is '/FormularioBD/F10?a=1'. An empty
            // ParametrosRef still leaves a trailing '?'.
            if (!string.IsNullOrEmpty(this.IdFormularioRef))
            {
                if (FlagFormularioCshtml)
                    html = html.Replace("@src",
                        VirtualPathUtility.ToAbsolute("~/") + "Formulario/" + IdFormularioRef + "?" + this.ParametrosRef);
                else
                    html = html.Replace("@src",
                        VirtualPathUtility.ToAbsolute("~/") + "FormularioBD/" + IdFormularioRef + "?" + this.ParametrosRef);
            }
            else if (!string.IsNullOrEmpty(this.IdConsultaRef))
            {
                // Query URLs always carry modoiframe=true. ParametrosRef is appended after '&'
                // only when present, giving for example '/Consulta/C5?modoiframe=true&a=1'.
                if (string.IsNullOrEmpty(this.ParametrosRef))
                    html = html.Replace("@src", VirtualPathUtility.ToAbsolute("~/") + "Consulta/" + IdConsultaRef + "?modoiframe=true");
                else
                    html = html.Replace("@src",
                        VirtualPathUtility.ToAbsolute("~/") + "Consulta/" + IdConsultaRef + "?modoiframe=true&" + this.ParametrosRef);
            }
            else
                html = html.Replace("@src", string.Empty);

            // @rel is filled whichever reference branch ran above, using modoedicao=false and
            // IdFormularioRef. That id may be null or empty, which leaves 'id=' with no value.
            if (FlagFormularioCshtml)
                html = html.Replace("@rel",
                    VirtualPathUtility.ToAbsolute("~/") + "Formularios/RenderFormulario?modoedicao=false&id=" + IdFormularioRef);
            else
                html = html.Replace("@rel",
                    VirtualPathUtility.ToAbsolute("~/") + "FormulariosBD/RenderFormulario?modoedicao=false&id=" + IdFormularioRef);

            // Tab containers get a left-floated wrapper sized by TamanhoColuna, but, unlike the
            // branches below, no 'tb_' id.
            if (html.Contains("tabControl"))
            {
                html = "<div class='left' style='width: " +
                       Convert.ToString(this.TamanhoColuna == 0 ? "auto" : this.TamanhoColuna + "%") +
                       "; background-color: transparent;height:auto;'>" + html + "</div>";
            }
            else
            {
                // Buttons, and system objects other than jqxgrid and fwLista, get an auto-width
                // wrapper with id 'tb_' + IdObjeto. A system-flagged fwGrafico or
                // fwSelecaoEmpresas is caught here before reaching its own branch. A
                // system-flagged fwLista reaches GetListaHtml instead, which then returns an empty
                // string.
                if (this.TipoObjetoHtml.TagHtml == "button" ||
                    (this.TipoObjetoHtml.FlagObjetoSistema && this.TipoObjetoHtml.TagHtml != "jqxgrid" && this.TipoObjetoHtml.TagHtml != "fwLista"))
                {
                    html = "<div class='left' style='width: auto; background-color: transparent;height:auto;'" + "id='tb_" +
                           this.IdObjeto + "'>" + html +
                           "</div>";
                }
                else if (this.TipoObjetoHtml.TagHtml == "fwLista")
                {
                    // The list branch throws away the filled template and returns the GetListaHtml
                    // output. The chart and company-selection branches below do the same with
                    // their own methods.
                    html = GetListaHtml();
                }
                else if (this.TipoObjetoHtml.TagHtml == "fwGrafico")
                {
                    html = GetGraficoHtml();
                }
                else if (this.TipoObjetoHtml.TagHtml == "fwSelecaoEmpresas")
                {
                    html = GetSelecaoEmpresasHtml();
                }
                else
                {
                    // Everything else, including every jqxgrid template, gets a wrapper sized by
                    // TamanhoColuna with id 'tb_' + IdObjeto. A TamanhoColuna of 50 gives 'width:
                    // 50%'.
                    html = "<div class='left' style='width: " +
                           Convert.ToString(this.TamanhoColuna == 0 ? "auto" : this.TamanhoColuna + "%") +
                           "; background-color: transparent;height:auto;'" + "id='tb_" + this.IdObjeto + "'>" + html +
                           "</div>";
                }
            }

            return html;
        }

        /// <summary>
        /// Two instances are equal when they share the same Formulario, compared with ==, and the
        /// same IdObjeto by string equality. Two objects with a null Formulario and the same
        /// IdObjeto are equal. Any argument that is not an ObjetoHtml gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var item = obj as ObjetoHtml;
            if (item == null) return false;
            if (item.Formulario == this.Formulario && item.IdObjeto == this.IdObjeto) return true;
            return false;
        }

        /// <summary>
        /// Combines the same two members as Equals. With a null Formulario and an IdObjeto hash h,
        /// the result is (13*7 + 0)*7 + h = 637 + h, wrapping on overflow in the default unchecked
        /// context. A null IdObjeto throws here. Changing IdObjeto or Formulario while the instance
        /// sits in a hash-based collection makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + (Formulario != null ? Formulario.GetHashCode() : 0);
            hash = (hash * 7) + IdObjeto.GetHashCode();
            return hash;
        }


        /// <summary>
        /// Metodo para a recuperação do script javascript da objetoHtml do tipo fwGrid. 
        /// <para></para>
        /// Este script é utilizado para criação da grade no client caso necessário.        
        /// </summary>
        /// <returns></returns>
        public string GetGridScript()
        {
            // Emits the JavaScript that defines and initializes a jqxGrid for a non-system jqxgrid
            // object with at least one column; otherwise it returns an empty string. The
            // conditions short-circuit, so the FwGrid cast runs only for jqxgrid types. A jqxgrid
            // object that is not an FwGrid makes the cast null and the call throw.
            if (this.TipoObjetoHtml.TagHtml == "jqxgrid" && !this.TipoObjetoHtml.FlagObjetoSistema && (this as FwGrid).Colunas().Count() > 0)
            {
                string formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;
                // nomeObjeto is a property path on the client object named after the form, e.g.
                // 'frm1.grd'. That form object must already exist in the page when this script
                // runs.
                string nomeObjeto = this.Formulario.Id + "." + this.IdHtml;

                var grid = this as FwGrid;

                StringBuilder sb = new StringBuilder();
                // Resets the client state that the functions below share: the data, field and
                // column arrays, the parameters, the data adapter and source, and the limparGrid
                // flag, which starts true.
                sb.AppendLine(nomeObjeto + " = {};");
                sb.AppendLine(nomeObjeto + ".dadosJson = null;");
                sb.AppendLine(nomeObjeto + ".registroEdicaoInsert = {};");
                sb.AppendLine(nomeObjeto + ".datafields = [];");
                sb.AppendLine(nomeObjeto + ".colunas = [];");
                sb.AppendLine(nomeObjeto + ".gruposColuna = [];");
                sb.AppendLine(nomeObjeto + ".listaParametros = [];");
                sb.AppendLine(nomeObjeto + ".dataAdapter = null;");
                sb.AppendLine(nomeObjeto + ".source = null;");                
                sb.AppendLine(nomeObjeto + ".limparGrid = true;");

                // There are two modes. With a ComandoFormulario, the grid pulls rows from the
                // server and carregar only changes parameters and rebinds. Without one, carregar
                // receives the rows itself as local data.
                if (grid.ComandoFormulario != null)
                {
                    // In server mode, carregar stores params (or an empty array), clears
                    // limparGrid and calls updatebounddata. That makes the adapter post again
                    // through processdata below with those parameters. fcnAfterLoad runs once
                    // updatebounddata returns; the source is configured with async false.
                    sb.AppendLine(nomeObjeto + ".carregar = function(params, fcnAfterLoad){");
                    sb.AppendLine("if (params != undefined && params != null)");
                    sb.AppendLine(nomeObjeto + ".listaParametros = params;");
                    sb.AppendLine("else " + nomeObjeto + ".listaParametros = [];");                    
                    sb.AppendLine(nomeObjeto + ".limparGrid = false;");
                    sb.AppendLine("    $('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid('updatebounddata');");

                    sb.AppendLine("  if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine(" }");


                    // limpar sets limparGrid to true and rebinds, so the next request carries
                    // limparGrid=true to the server.
                    sb.AppendLine(nomeObjeto + ".limpar = function(){");
                    sb.AppendLine(nomeObjeto + ".limparGrid = true;");

                    sb.AppendLine("    $('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid('updatebounddata');");

                    sb.AppendLine(" }");
                }
                else
                {
                    // In local mode, carregar builds a fresh source around the given rows and
                    // rebinds the grid. The datafields array is referenced rather than copied, so
                    // the pushes emitted later in this script are in place by the time carregar is
                    // called.
                    sb.AppendLine(nomeObjeto + ".carregar = function(data, fcnAfterLoad){");
                    sb.AppendLine(nomeObjeto + ".dadosJson = data");
                    sb.AppendLine(nomeObjeto + ".limparGrid = false;");
                    sb.AppendLine(nomeObjeto + ".source = {");
                    sb.AppendLine("           datatype: 'json',");
                    sb.AppendLine("           datafields: " + nomeObjeto + ".datafields,");
                    sb.AppendLine("           localdata: " + nomeObjeto + ".dadosJson");
                    sb.AppendLine("         };");

                    sb.AppendLine(nomeObjeto + ".dataAdapter = new $.jqx.dataAdapter(" + nomeObjeto + ".source);");
                    sb.AppendLine("$('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid({ source: " + nomeObjeto + ".dataAdapter });");
                    sb.AppendLine("  if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine("  }");

                    // limpar rebinds to a new source whose localdata is an empty array, leaving
                    // the field definitions untouched.
                    sb.AppendLine(nomeObjeto + ".limpar = function(){");
                    sb.AppendLine(nomeObjeto + ".limparGrid = true;");
                    sb.AppendLine(nomeObjeto + ".source = {");
                    sb.AppendLine("           datatype: 'json',");
                    sb.AppendLine("           datafields: " + nomeObjeto + ".datafields,");
                    sb.AppendLine("           localdata: []");
                    sb.AppendLine("         };");
                    sb.AppendLine(nomeObjeto + ".dataAdapter = new $.jqx.dataAdapter(" + nomeObjeto + ".source);");
                    sb.AppendLine("$('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid({ source: " + nomeObjeto + ".dataAdapter });");
                    sb.AppendLine("  }");

                }

                /*********************
                //Adicionando objetos da grid.
                **********************/                
                foreach (var coluna in grid.Colunas())
                {
                    // Each column produces one datafield entry and one column entry. The locals
                    // start with defaults, and every optional fragment starts with ', ' so the
                    // fragments can be concatenated straight into the object literal at the end.
                    string align = "left";
                    string columntype = "textbox";
                    string cellsrender = "";

                    var conteudoCrudFormulario = new StringBuilder();

                    string strWidth = "";
                    string strGrupoColuna = "";
                    string strCellsFormat = "";

                    // Renderer precedence: a custom Cellsrenderer expression is used as given;
                    // boolean database columns and checkbox columns get null, the grid's default;
                    // all others get a generated function. Because && binds tighter than ||, a
                    // checkbox column takes the null branch whatever its TipoCampoBanco.
                    if (!string.IsNullOrEmpty(coluna.Cellsrenderer))
                        cellsrender = ", cellsrenderer: " + coluna.Cellsrenderer;
                    else if (coluna.TipoCampoBanco != null && (coluna.TipoCampoBanco == FwGrid.Coluna.ETipoCampoBanco.booleano) || coluna.Tipo == FwGrid.Coluna.ETipoColuna.checkbox)
                        cellsrender = ", cellsrenderer: null";
                    else
                    {
                        //Montando função de formatação dos campos.
                        cellsrender = ", cellsrenderer: function (row, columnfield, value, defaulthtml, columnproperties) { " +
                                      "var column = $('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid('getcolumn', columnfield); " +
                                      "if (column.cellsformat != '') { " +
                                      "    if ($.jqx.dataFormat) { " +
                                      "        if ($.jqx.dataFormat.isDate(value)) { " +
                                      "           value = $.jqx.dataFormat.formatdate(value, column.cellsformat, getLocalization()); " +
                                      "        } " +
                                      "        else if ($.jqx.dataFormat.isNumber(value)) { " +
                                      "           value = $.jqx.dataFormat.formatnumber(value, column.cellsformat, getLocalization()); " +
                                      "        } " +
                                      "    } " +
                                      "} ";
                        // The generated renderer reads the column's cellsformat at render time
                        // and, when $.jqx.dataFormat is loaded, formats dates or numbers with
                        // getLocalization(). A MascaraEspecifica is then passed as a double-quoted
                        // JavaScript string to utils.format.formataMascaraEspecifica; without one,
                        // the value is output directly. Both cases wrap it in a div floated by the
                        // column's cellsalign.
                        if (coluna.MascaraEspecifica != null)
                        {
                            cellsrender +=
                                         @" return '<div style=""margin: 4px; float: '+ columnproperties.cellsalign + ';"">' + utils.format.formataMascaraEspecifica(""" + coluna.MascaraEspecifica + @""", value) + '</div>'; "+
                                        " } ";
                                       
                        }
                        else
                        {
                            cellsrender +=
                                         @" return '<div style=""margin: 4px;float: ' + columnproperties.cellsalign + ';"">' + value + '</div>'; "+
                                        " } ";
                        }
               
                    }

                    // The enum name becomes the jqxGrid columntype, replacing the 'textbox'
                    // default set above.
                    columntype = coluna.Tipo.ToString();


                    // Width is a percentage of the grid: Tamanho 20 gives ", width: '20%'". A
                    // Tamanho of 0 or less emits no width.
                    if (coluna.Tamanho > 0) strWidth = ", width: '" + coluna.Tamanho + "%'";
                    if (!string.IsNullOrEmpty(coluna.ColunaAgrupamento)) strGrupoColuna = ", columngroup: '" + coluna.ColunaAgrupamento + "'";
                    // Format precedence: an explicit Cellsformat wins. Otherwise, numero columns
                    // get 'D' plus CasasDecimais (3 gives 'D3'), or 'D2' when CasasDecimais is 0
                    // or less. Other column types get no cellsformat.
                    if (!string.IsNullOrEmpty(coluna.Cellsformat))
                        strCellsFormat = ", cellsformat: '" + coluna.Cellsformat + "'";
                    else if (coluna.TipoCampoBanco == FwGrid.Coluna.ETipoCampoBanco.numero)
                    {
                        if (coluna.CasasDecimais > 0)
                        {
                            strCellsFormat = ", cellsformat: 'D" + coluna.CasasDecimais + "'";
                        }
                        else
                        {
                            strCellsFormat = ", cellsformat: 'D2'";
                        }
                    }


                    // Alignment values outside the three listed cases keep the 'left' default.
                    switch (coluna.AlinhamentoCelula)
                    {
                        case FwGrid.Coluna.ETipoAlinhamento.Direita:
                            align = "right";
                            break;
                        case FwGrid.Coluna.ETipoAlinhamento.Esquerda:
                            align = "left";
                            break;
                        case FwGrid.Coluna.ETipoAlinhamento.Centralizado:
                            align = "center";
                            break;
                    }

                    // For aggregates, TipoAgregate names the aggregate and LabelHtmlAgregate keys
                    // a custom function whose body is FuncaoJsAggregates, inserted verbatim.
                    // FuncaoJsAggregatesRenderer becomes the renderer body, with every
                    // @LabelHtmlAgregate replaced by the label. Both bodies must be valid
                    // JavaScript statements.
                    if (coluna.FlagExibeAgregate)
                    {
                        conteudoCrudFormulario.AppendLine(",aggregates: ['" + coluna.TipoAgregate + "',{ '" + coluna.LabelHtmlAgregate + "':");
                        conteudoCrudFormulario.AppendLine("    function (aggregatedValue, currentValue, column, record) {");
                        conteudoCrudFormulario.AppendLine(coluna.FuncaoJsAggregates);
                        conteudoCrudFormulario.AppendLine("}");
                        conteudoCrudFormulario.AppendLine("}],");
                        conteudoCrudFormulario.AppendLine("aggregatesrenderer: function (aggregates, column, element, summaryData) {");
                        conteudoCrudFormulario.AppendLine(coluna.FuncaoJsAggregatesRenderer.Replace("@LabelHtmlAgregate", coluna.LabelHtmlAgregate));
                        conteudoCrudFormulario.AppendLine("}");
                    }

                    // FuncaoJsValidacao is inserted verbatim as the body of a validation(cell,
                    // value) function.
                    if (!string.IsNullOrEmpty(coluna.FuncaoJsValidacao))
                    {
                        StringBuilder validacao = new StringBuilder();
                        validacao.AppendLine(" ,validation: function (cell, value) { ");
                        validacao.AppendLine(coluna.FuncaoJsValidacao);
                        validacao.AppendLine("   } ");
                        conteudoCrudFormulario.Append(validacao.ToString());
                    }


                    StringBuilder createEditor = new StringBuilder();
                    // Only numberinput columns with CasasDecimais above 0 get a createeditor that
                    // sets the editor's decimalDigits; a value of 2 gives decimalDigits: 2.
                    if (coluna.Tipo == FwGrid.Coluna.ETipoColuna.numberinput)
                    {
                        if (coluna.CasasDecimais > 0)
                        {
                            createEditor.AppendLine(" ,createeditor: function (row, cellvalue, editor) {");
                            createEditor.AppendLine(" editor.jqxNumberInput({ decimalDigits: " + Convert.ToString(coluna.CasasDecimais) + " });");
                            createEditor.AppendLine(" }");
                            conteudoCrudFormulario.Append(createEditor.ToString());
                        }
                    }

                    //ESPECIFIA O TIPO DA COLUNA
                    var columnType = "";
                    // Maps the database type to the datafield type the adapter uses. texto and any
                    // unlisted value give 'string'.
                    switch (coluna.TipoCampoBanco)
                    {
                        case FwGrid.Coluna.ETipoCampoBanco.texto:
                            columnType = ", type: 'string'";
                            break;
                        case FwGrid.Coluna.ETipoCampoBanco.numero:
                            columnType = ", type: 'number'";
                            break;
                        case FwGrid.Coluna.ETipoCampoBanco.inteiro:
                            columnType = ", type: 'int'";
                            break;
                        case FwGrid.Coluna.ETipoCampoBanco.booleano:
                            columnType = ", type: 'bool'";
                            break;
                        default:
                            columnType = ", type: 'string'";
                            break;
                    }

                    // A numberinput column over a texto database field is still declared as a
                    // number.
                    if (coluna.Tipo == FwGrid.Coluna.ETipoColuna.numberinput && coluna.TipoCampoBanco == FwGrid.Coluna.ETipoCampoBanco.texto) columnType = ", type: 'number'";

                    // Pushes the datafield and column definitions in grid.Colunas() order.
                    // Booleans are written as 'true' or 'false' through ToLower, and the optional
                    // fragments built above are appended in a fixed sequence. Label and NomeCampo
                    // go inside single-quoted literals exactly as they are.
                    sb.AppendLine(nomeObjeto + ".datafields.push({ name: '" + coluna.NomeCampo + "'" + columnType + "});");
                    sb.AppendLine(nomeObjeto + ".colunas.push({ text: '" + coluna.Label + "', dataField: '" + coluna.NomeCampo + "', cellsalign: '" + align + "', columntype: '" + columntype + "', editable: " + Convert.ToString(coluna.Editavel).ToLower() + ", hidden: " + Convert.ToString(coluna.Invisivel).ToLower() + cellsrender + strCellsFormat + strWidth + strGrupoColuna + conteudoCrudFormulario.ToString() + "});");
                }

                /*********************
                //Adicionando grupos de colunas da grid
                **********************/
                var outros = "";
                foreach (var grupoColuna in grid.GruposColunas())
                {
                    // Column groups are pushed by name. An alignment outside the listed values
                    // falls back to center.
                    string align;
                    switch (grupoColuna.Alinhamento)
                    {
                        case FwGrid.GrupoColuna.ETipoAlinhamentoGrupo.Direita:
                            align = "right";
                            break;
                        case FwGrid.GrupoColuna.ETipoAlinhamentoGrupo.Esquerda:
                            align = "left";
                            break;
                        case FwGrid.GrupoColuna.ETipoAlinhamentoGrupo.Centralizado:
                            align = "center";
                            break;
                        default:
                            align = "center";
                            break;
                    }

                    // outros is declared outside the loop, so it is reset here to keep one group's
                    // parentgroup from carrying over into the next group.
                    outros = "";
                    if (!String.IsNullOrEmpty(grupoColuna.GrupoColunaPai))
                    {
                        outros = ", parentgroup: '" + grupoColuna.GrupoColunaPai + "'";
                    }

                    sb.AppendLine(nomeObjeto + ".gruposColuna.push({ text: '" + grupoColuna.Label + "', align: '" + align + "', name: '" + grupoColuna.NomeGrupoColuna + "'" + outros + "});");
                }

                /************
                //Preenchendo config do grid
                **************/

                if (grid.ComandoFormulario != null)
                {
                    // The server source POSTs to ComandoFormulario/ExecutarSelectRegistrosGrid and
                    // reads rows from the response's Rows property. In beforeprocessing it takes
                    // the total from TotalRows for paging. processdata adds the command name, form
                    // id, limparGrid, and the JSON-stringified parameters and filters to every
                    // request.
                    sb.AppendLine(nomeObjeto + ".source = {");
                    sb.AppendLine("datafields: " + nomeObjeto + ".datafields,");
                    sb.AppendLine("datatype: 'json',");
                    sb.AppendLine("type: 'POST',");
                    sb.AppendLine("root: 'Rows',");

                    sb.AppendLine("url: utils.UrlSistema() + 'ComandoFormulario/ExecutarSelectRegistrosGrid',");
                    sb.AppendLine("processdata: function (data) {");
                    sb.AppendLine("data.nomeComando = '" + grid.ComandoFormulario.NomeComando + "';");
                    sb.AppendLine("data.formularioId = '" + formularioId + "';");
                    sb.AppendLine("data.limparGrid = " + nomeObjeto + ".limparGrid;");
                    sb.AppendLine("data.listaParametros = JSON.stringify(" + nomeObjeto + ".listaParametros);");
                    sb.AppendLine("data.filtros = JSON.stringify(" + nomeObjeto + ".filtros);");
                    // With client-side paging or paging hidden, the request sends limit -1.
                    // Otherwise it sends one page size; RegistrosPorPagina 20 gives 'data.limit =
                    // 20;'.
                    if (grid.Paginacao.PaginacaoClient || !grid.Paginacao.Exibir)
                    {
                        sb.AppendLine("data.limit = -1;");
                    }else
                        sb.AppendLine("data.limit = " + grid.Paginacao.RegistrosPorPagina + ";");

                    sb.AppendLine("},");
                    sb.AppendLine("async: false,");
                    sb.AppendLine("beforeprocessing: function (data) {");
                    sb.AppendLine("    " + nomeObjeto + ".source.totalrecords = data.TotalRows;");
                    sb.AppendLine("}");

                    // When paging is not done on the client, sorting triggers updatebounddata and
                    // so issues a new request. Client paging leaves sorting to the grid.
                    if (!grid.Paginacao.PaginacaoClient){
                        sb.AppendLine(",sort: function () {");
                        sb.AppendLine("    $('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid('updatebounddata');");
                        sb.AppendLine("}");
                    }
                        
                    sb.AppendLine("};");

                    // The adapter handles load errors by evaluating the response text as a
                    // JavaScript object and branching on its Exception name. Names that match no
                    // branch produce no message.
                    sb.AppendLine(nomeObjeto + ".dataAdapter = new $.jqx.dataAdapter(" + nomeObjeto + ".source, {");
                    sb.AppendLine("    loadComplete: function () {");                    

                    sb.AppendLine("    },");
                    sb.AppendLine("    loadError: function (jqXHR, status, error) {");
                    sb.AppendLine("        var exception = eval('(' + jqXHR.responseText + ')');");
                    // A session error replaces any existing #erro element with a modal dialog. Its
                    // Fechar button also sends the parent window to utils.UrlSistema().
                    sb.AppendLine("        if (exception.Exception == 'IxviniaWebSessionException') {");
                    sb.AppendLine("            if ($('#erro') != null)");
                    sb.AppendLine("                $('#erro').remove();");
                    sb.AppendLine("            $('<div id=\"erro\" title=\"Atenção Erro !\"><p>' + exception.Mensagem + '</p></div>').appendTo('body');");
                    sb.AppendLine("            $('#erro').dialog({");
                    sb.AppendLine("                autoOpen: false,");
                    sb.AppendLine("                resizable: false,");
                    sb.AppendLine("                modal: true,");
                    sb.AppendLine("                buttons: [");
                    sb.AppendLine("                        {");
                    sb.AppendLine("                            text: 'Fechar',");
                    sb.AppendLine("                            click: function () {");
                    sb.AppendLine("                                $(this).dialog('close');");
                    sb.AppendLine("                                parent.window.location = utils.UrlSistema();");
                    sb.AppendLine("                            }");
                    sb.AppendLine("                        }");
                    sb.AppendLine("                    ]");
                    sb.AppendLine("            });");
                    sb.AppendLine("            $('#erro').dialog('open');");
                    // A validation error lists each entry of DetailList.Validacoes as 'Target ->
                    // Key: Message' in an error sticky notice, under the main message.
                    sb.AppendLine("        } else if (exception.Exception == 'IxviniaWebValidation') {");
                    sb.AppendLine("            var erros = [];");
                    sb.AppendLine("            erros.push('<ul>' + exception.Mensagem + '<br />');");
                    sb.AppendLine("            $.each(exception.DetailList.Validacoes, function (key, valor) {");
                    sb.AppendLine("                erros.push('<li style=\"margin-left: 20px; margin-top: 5px;\">' + valor.Target + ' -> ' + valor.Key + ': ' + valor.Message + '</li>');");
                    sb.AppendLine("            });");
                    sb.AppendLine("            erros.push('</ul>');");
                    sb.AppendLine("            $.sticky(erros.join(' '), { 'tipoMsg': 'error' });");
                    // General, concurrency and web errors show a modal dialog that names the
                    // grid's IdHtml and includes the message.
                    sb.AppendLine("        } else if ((exception.Exception == 'Exception') || (exception.Exception == 'IxviniaWebConcurrencyException') || (exception.Exception == 'IxviniaWebException')) {");
                    sb.AppendLine("            if ($('#erro') != null)");
                    sb.AppendLine("                $('#erro').remove();");
                    sb.AppendLine("            $('<div id=\"erro\" title=\"Atenção Erro !\"><p>Erro na grid: " + htmlIdentifier + ".</p><p>Verifique o erro abaixo: </p><p>' + exception.Mensagem + '</p></div>').appendTo('body');");
                    sb.AppendLine("            $('#erro').dialog({");
                    sb.AppendLine("                autoOpen: false,");
                    sb.AppendLine("                resizable: false,");
                    sb.AppendLine("                modal: true,");
                    sb.AppendLine("                buttons: [");
                    sb.AppendLine("                        { text: 'Fechar', click: function () { $(this).dialog('close'); } }");
                    sb.AppendLine("                    ]");
                    sb.AppendLine("            });");
                    sb.AppendLine("            $('#erro').dialog('open');");
                    // Informational errors become a warning sticky notice.
                    sb.AppendLine("        } else if (exception.Exception == 'IxviniaWebInfoException') {");
                    sb.AppendLine("            $.sticky(exception.Mensagem, { 'tipoMsg': 'warning' });");
                    sb.AppendLine("        }");
                    sb.AppendLine("    },");
                    sb.AppendLine("    beforeLoadComplete: function (records) {");                    
                    sb.AppendLine("    }");
                    sb.AppendLine("});");

                }
                else
                {
                    // The local source starts from dadosJson, which is null until carregar runs,
                    // so the grid is created empty.
                    sb.AppendLine(nomeObjeto + ".source = {");
                    sb.AppendLine("            datatype: 'json',");
                    sb.AppendLine("            datafields: " + nomeObjeto + ".datafields,");
                    sb.AppendLine("            localdata: " + nomeObjeto + ".dadosJson");
                    sb.AppendLine("        };");
                    sb.AppendLine(nomeObjeto + ".dataAdapter = new $.jqx.dataAdapter(" + nomeObjeto + ".source);");
                }

                // Creates the grid on element FormId_IdHtml with the adapter built above.
                sb.AppendLine("$('#" + formularioId + "_" + htmlIdentifier + "').jqxGrid(");
                sb.AppendLine("    {");
                sb.AppendLine("        width: '100%',");
                sb.AppendLine("        source: " + nomeObjeto + ".dataAdapter,");                
                sb.AppendLine("        theme: getTheme(),");
                // OpcoesPaginas is inserted verbatim, so it must already be JavaScript array text.
                if (!grid.Paginacao.Exibir){
                    sb.AppendLine("        pageable: false,");
                }else{
                    sb.AppendLine("        pageable: true,");
                    sb.AppendLine("        pagesize: " + grid.Paginacao.RegistrosPorPagina + ",");
                    sb.AppendLine("        pagesizeoptions: " + grid.Paginacao.OpcoesPaginas + ",");
                }

                // The status bar that shows aggregates is enabled when at least one column defines
                // them.
                if (grid.Colunas().Any(x => x.FlagExibeAgregate))
                {
                    sb.AppendLine("        showaggregates: true,");
                    sb.AppendLine("        showstatusbar: true,");
                }

                // virtualmode is true only for server data with server-side paging. It pairs with
                // rendergridrows below, which returns the adapter's current records.
                if (grid.ComandoFormulario != null)
                {                    
                    if (grid.Paginacao.PaginacaoClient)
                        sb.AppendLine("        virtualmode: false,");
                    else
                        sb.AppendLine("        virtualmode: true,");
                }else
                    sb.AppendLine("        virtualmode: false,");

                // AlturaGrid is a CSS height string used as given, e.g. '300px'. When it is empty,
                // autoheight is turned on instead.
                if (!string.IsNullOrEmpty(grid.AlturaGrid))
                {
                    sb.AppendLine("        autoheight: false,");
                    sb.AppendLine("        height: '" + grid.AlturaGrid + "',");
                }else
                {
                    sb.AppendLine("        autoheight: true,");
                }
                   
                if (grid.Zebrada)
                    sb.AppendLine("        altrows: true,");

                sb.AppendLine("        sortable: true,");
                sb.AppendLine("        localization: getLocalization(),");
                sb.AppendLine("        columnsresize: true,");
                sb.AppendLine("        columnsreorder: true,");
                sb.AppendLine("        enabletooltips: true,");
                // enablebrowserselection has no trailing comma, and every option appended after it
                // starts with a comma. Keep that pattern when inserting options.
                sb.AppendLine("        enablebrowserselection: true ");
                // Adds keyboard handling when a column is editable or ControleTeclas is set. It
                // acts only while the focused element's id contains FormId_IdHtml, returns false
                // for key code 46 (Delete), and then runs ControleTeclas, which has event and key
                // in scope.
                if (grid.Colunas().Any(x => x.Editavel)  || !string.IsNullOrEmpty(grid.ControleTeclas))
                {
                    sb.AppendLine("        ,handlekeyboardnavigation: function (event) { ");
                    sb.AppendLine("            if ($(':focus').attr('id') != undefined && $(':focus').attr('id').indexOf('" + formularioId + "_" + htmlIdentifier + "') >= 0) { ");
                    sb.AppendLine("                var key = event.charCode ? event.charCode : event.keyCode ? event.keyCode : 0; ");
                    sb.AppendLine("                if (key == 46) { ");
                    sb.AppendLine("                    return false; ");
                    sb.AppendLine("                } ");
                    sb.AppendLine(grid.ControleTeclas);                    
                    sb.AppendLine("            } ");
                    sb.AppendLine("        } ");
                }

                // In virtual mode the grid asks rendergridrows for the rows to draw; here it gets
                // everything the adapter loaded.
                if(grid.ComandoFormulario != null)
                    sb.AppendLine("        ,rendergridrows: function () { return " + nomeObjeto + ".dataAdapter.records; }");


                // columngroups is added only when column groups exist.
                sb.AppendLine("        ,columns: " + nomeObjeto + ".colunas,");
                if (grid.GruposColunas().Any())
                    sb.AppendLine("        columngroups: " + nomeObjeto + ".gruposColuna,");

                // ApenasLeitura writes editable:false for the whole grid. This is the last option,
                // so it carries no comma.
                sb.AppendLine(string.Format("        editable:{0} ",this.ApenasLeitura ? "false" : "true"));
                sb.AppendLine("    });");

                //Evento que aplica as configuracoes que o user fez na grid, como ordenacao, etc...
                if (grid.Paginacao.Exibir) {
                    // Runs only when paging is shown. Any saved state in FormId.estadosObjetos
                    // whose IdObjeto equals FormId_IdHtml is applied with loadstate, and errors
                    // are ignored. Export and configuration menus from utils are then appended to
                    // the first div of the element 'pager' + FormId_IdHtml.
                    sb.AppendLine(" $.each("+formularioId+".estadosObjetos, function (key, value) { ");
                    sb.AppendLine("     if (value.IdObjeto == \""+formularioId+"_"+htmlIdentifier+"\"){ ");
                    sb.AppendLine("         try { ");
                    sb.AppendLine("             $(\"#\" + value.IdObjeto).jqxGrid('loadstate', value.Estado); ");
                    sb.AppendLine("         } catch (e) { ");
                    sb.AppendLine("         } ");
                    sb.AppendLine("     } ");
                    sb.AppendLine(" }); ");
                    sb.AppendLine(" $('#pager" + formularioId + "_" + htmlIdentifier + " div:first').append(utils.GetMenuExportacaoGridFormulario('"+formularioId+"', '"+formularioId+"_"+htmlIdentifier+"')).append(utils.GetMenuConfiguracaoGridFormulario('"+formularioId+"', '"+formularioId+"_"+htmlIdentifier+"', "+nomeObjeto+".colunas)); ");
                }      

                // Returns the whole script as text; placing it in the page is left to the caller.
                return sb.ToString();
            }else            
                return "";
        }


        /// <summary>
        /// Metodo para a recuperação do script javascript da objetoHtml do tipo fwLista. 
        /// <para></para>
        /// Este script é utilizado para criação da grade no client caso necessário.        
        /// </summary>
        /// <returns></returns>
        public string GetListaScript()
        {
            // Emits the client script for a non-system fwLista with at least one column, or an
            // empty string otherwise. It pairs with GetListaHtml, whose guard is identical. The
            // script fills the tbody of table FormId_IdHtml, toggles the portlet_ divs and binds
            // the IdHtml_filtrar button that the HTML method emits.
            if (this.TipoObjetoHtml.TagHtml == "fwLista" && !this.TipoObjetoHtml.FlagObjetoSistema && (this as FwLista).Colunas().Any())
            {
                var formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;
                var nomeObjeto = this.Formulario.Id + "." + this.IdHtml;

                var lista = this as FwLista;

                StringBuilder sb = new StringBuilder();
                // Client state: the rows, the column and filter definitions, and
                // indexRegistroSelecionado, which every rendered cell's click sets.
                // registroSelecionado passes the list object to
                // utils.FwLista.GetRegistroSelecionado.
                sb.AppendLine(nomeObjeto + " = {};");
                sb.AppendLine(nomeObjeto + ".dadosJson = null;");
                sb.AppendLine(nomeObjeto + ".datafields = [];");
                sb.AppendLine(nomeObjeto + ".colunas = [];");
                sb.AppendLine(nomeObjeto + ".registros = [];");
                sb.AppendLine(nomeObjeto + ".filtros = [];");

                sb.AppendLine(nomeObjeto + ".indexRegistroSelecionado = 0;");
                sb.AppendLine(nomeObjeto + ".registroSelecionado = function (){ return utils.FwLista.GetRegistroSelecionado(" + nomeObjeto + "); };");

                /*********************
                //Adicionando objetos da lista
                **********************/
                foreach (FwLista.ColunaLista coluna in lista.Colunas())
                {
                    // Each column becomes a plain object of double-quoted string properties, with
                    // enum values written as their names. 'var c' is redeclared per column, and
                    // since c is reassigned to a new object each time, every push adds a distinct
                    // object.
                    sb.AppendLine(" var c = {}; ");
                    sb.AppendLine(" c.Classe = \"" + coluna.Classe + "\";");
                    sb.AppendLine(" c.Estilo = \"" + coluna.Estilo + "\";");
                    sb.AppendLine(" c.TipoCampoBanco = \"" + coluna.TipoCampoBanco + "\";");
                    sb.AppendLine(" c.ComandoJavascript = \"" + coluna.ComandoJavascript + "\";");
                    sb.AppendLine(" c.TextoLink = \"" + coluna.TextoLink + "\";");
                    sb.AppendLine(" c.Cellsrenderer= \"" + coluna.Cellsrenderer + "\";");
                    sb.AppendLine(" c.Imagem = \"" + coluna.Imagem + "\";");
                    sb.AppendLine(" c.NomeCampo = \"" + coluna.NomeCampo + "\";");
                    sb.AppendLine(" c.Tipo = \"" + coluna.Tipo + "\";");
                    
                    // Invisivel is a real boolean, so the row builders can test !col.Invisivel.
                    // Tamanho stays a string and is used as a CSS width.
                    if (coluna.Invisivel)
                        sb.AppendLine(" c.Invisivel = true;");
                    else
                        sb.AppendLine(" c.Invisivel = false;");

                    sb.AppendLine(" c.Tamanho = \"" + coluna.Tamanho + "\";");

                    // Convert.ToString turns a null mask into an empty string, which is then
                    // written as JavaScript null.
                    if (!string.IsNullOrEmpty(Convert.ToString(coluna.MascaraEspecifica)))
                        sb.AppendLine(" c.MascaraEspecifica = \"" + Convert.ToString(coluna.MascaraEspecifica) + "\";");
                    else
                        sb.AppendLine(" c.MascaraEspecifica = null;");

                    // Esquerda, Centralizado and Direita map to left, center and right. Any other
                    // value sets no Alinhamento.
                    if (coluna.Alinhamento == FwLista.ETipoAlinhamento.Esquerda)
                        sb.AppendLine(" c.Alinhamento= \"left\";");
                    else if (coluna.Alinhamento == FwLista.ETipoAlinhamento.Centralizado)
                        sb.AppendLine(" c.Alinhamento= \"center\";");

                    if (coluna.Alinhamento == FwLista.ETipoAlinhamento.Direita)
                        sb.AppendLine(" c.Alinhamento= \"right\";");

                    sb.AppendLine(nomeObjeto + ".colunas.push(c);");
                }

                // Filters keep the field id, table column and initial value in single-quoted
                // literals. The filter click handlers read the input whose id is FormId_ plus
                // CampoTabela.
                if (lista.Filtros().Any())
                {
                    foreach (CampoFormulario filtro in lista.Filtros())
                    {
                        sb.AppendLine(" var f = {}; ");
                        sb.AppendLine(" f.Id = '" + filtro.Id + "';");
                        sb.AppendLine(" f.CampoTabela = '" + filtro.CampoTabela + "';");
                        sb.AppendLine(" f.ValorInicial = '" + filtro.ValorInicial + "';");


                        sb.AppendLine(nomeObjeto + ".filtros.push(f);");
                    }
                }

                //ESCREVE OS PARAMETROS A SEREM UTILIZADOS PELA LISTA
                sb.AppendLine(nomeObjeto + ".listaParametros = [];");


                // In server mode, carregar passes params (or an empty array) to
                // metodosServer.ExecutarComando with the form id and command name. The callback
                // parses the JSON text, keeps the rows and redraws the table. fcnAfterLoad is
                // called right after ExecutarComando returns, not from inside the callback.
                if (lista.ComandoFormulario != null)
                {
                    sb.AppendLine(nomeObjeto + ".carregar = function(params, fcnAfterLoad){");
                    sb.AppendLine("  if (params == null || params == undefined) {params = [];} ");
                    sb.AppendLine("  //params.push('IdPerfilGrupo=' + $(this).val()); ");
                    sb.AppendLine("  metodosServer.ExecutarComando('"+formularioId+"', '" + lista.ComandoFormulario.NomeComando + "', params, function(data){ ");
                    sb.AppendLine("    var registros = $.parseJSON(data);");
                    sb.AppendLine(nomeObjeto + ".registros = registros;");

                    // The table body is rebuilt from scratch. Rows whose operacaoCRUD is 'Delete'
                    // are struck through in red, and each visible column gets a cell with its
                    // alignment and optional width.
                    sb.AppendLine("    $('#" + formularioId + "_" + htmlIdentifier + " tbody').empty();  ");
                    sb.AppendLine("        var tabColuna = []; ");
                    sb.AppendLine("        $.each(registros,function(k,v){ ");
                    sb.AppendLine("             if (v.operacaoCRUD == 'Delete'){ ");
                    sb.AppendLine("                tabColuna.push('<tr style=\"margin: 5px; color:red; text-decoration: line-through;\">');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("             else{ ");
                    sb.AppendLine("                tabColuna.push('<tr>');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("             $.each(" + nomeObjeto + ".colunas,function(key,col){ ");
                    sb.AppendLine("             if (!col.Invisivel) ");
                    sb.AppendLine("             { ");
                    sb.AppendLine("                if (col.Tamanho != null && col.Tamanho != undefined && col.Tamanho != '') ");
                    sb.AppendLine("                   tabColuna.push('<td align=\"' + col.Alinhamento + '\" style=\"width: ' + col.Tamanho + '\">');  ");
                    sb.AppendLine("                else  ");
                    sb.AppendLine("                   tabColuna.push('<td align=\"' + col.Alinhamento + '\">');  ");
                    sb.AppendLine("                var dscDadoColuna = ''; ");
                    // Cell text is TextoLink when set, otherwise utils.FwLista.GetValorColuna(col,
                    // row); null or undefined is shown as empty. An Imagem adds an img whose src
                    // is utils.UrlSistema() plus the path.
                    sb.AppendLine("                if (col.TextoLink != null && col.TextoLink != undefined && col.TextoLink != '') ");
                    sb.AppendLine("                    dscDadoColuna = col.TextoLink; ");
                    sb.AppendLine("                else ");
                    sb.AppendLine("                    dscDadoColuna = utils.FwLista.GetValorColuna(col,v); ");
                    sb.AppendLine("                var imagemDadoColuna = ''; ");
                    sb.AppendLine("                if (col.Imagem != null && col.Imagem != undefined && col.Imagem != '') ");
                    sb.AppendLine("                    imagemDadoColuna = '<img src=\"' + utils.UrlSistema() + col.Imagem + '\" />';");
                    sb.AppendLine("                if (dscDadoColuna == null || dscDadoColuna == undefined) ");
                    sb.AppendLine("                    dscDadoColuna = '';");
                    // Link columns add the primary-link class and a pointer cursor. Every cell's
                    // onclick stores the row index k in indexRegistroSelecionado before running
                    // ComandoJavascript, so the command can read the selected row.
                    sb.AppendLine("                if (col.Tipo == 'link') ");
                    sb.AppendLine("                { ");
                    sb.AppendLine("                    tabColuna.push('<span class=\"primary-link ' + col.Classe + '\" style=\"cursor: pointer; ' + col.Estilo + '\" onclick=\"" + nomeObjeto + ".indexRegistroSelecionado = ' + k + '; ' + col.ComandoJavascript + ';\" >' + imagemDadoColuna + dscDadoColuna + '</span>');  ");
                    sb.AppendLine("                } ");
                    sb.AppendLine("                else ");
                    sb.AppendLine("                { ");
                    sb.AppendLine("                    tabColuna.push('<span class=\"' + col.Classe + '\" style=\"' + col.Estilo + '\" onclick=\"" + nomeObjeto + ".indexRegistroSelecionado = ' + k + '; ' + col.ComandoJavascript + ';\" >' + imagemDadoColuna + dscDadoColuna + '</span>');  ");
                    sb.AppendLine("                } ");
                    sb.AppendLine("                tabColuna.push('</td>');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("        });  ");
                    sb.AppendLine("             tabColuna.push('</tr>');");
                    sb.AppendLine("        });  ");
                    sb.AppendLine("        $('#" + formularioId + "_" + htmlIdentifier + " tbody').append(tabColuna.join('')); ");
                    // After drawing, the '_vazia' panel from GetListaHtml is emptied and hidden
                    // and the main portlet is shown, even when there are no rows.
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "_vazia').empty();  ");
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "_vazia').hide();  ");
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "').show();  ");

                    sb.AppendLine("  });");
                    sb.AppendLine("  if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine(" }");

                    // limpar only empties the table body; registros and dadosJson keep their
                    // values.
                    sb.AppendLine(nomeObjeto + ".limpar = function(){");
                    sb.AppendLine(" $('#" + formularioId + "_" + htmlIdentifier + " tbody').empty();  ");
                    sb.AppendLine(" };");

                    // The filter button id uses IdHtml without the form prefix, matching the span
                    // in GetListaHtml. Non-empty inputs become 'CampoTabela=value' strings, so a
                    // Codigo filter with input 10 sends 'Codigo=10'. carregar is then called
                    // without a callback.
                    sb.AppendLine(" $('#" + htmlIdentifier + "_filtrar').click(function(){   ");
                    sb.AppendLine("  var params = []; ");
                    sb.AppendLine("  $.each(" + nomeObjeto + ".filtros, function(k,v){  ");
                    sb.AppendLine("        if ($(\"#" + formularioId + "_\" + v.CampoTabela).val() != '') ");
                    sb.AppendLine("            params.push(v.CampoTabela + \"=\" + $(\"#" + formularioId + "_\" + v.CampoTabela).val()); ");
                    sb.AppendLine("  });  ");
                    sb.AppendLine(nomeObjeto + ".carregar(params);");
                    sb.AppendLine(" });  ");
                }
                else
                {
                    // In local mode, carregar receives an already parsed array and stores it as
                    // both dadosJson and registros. It draws the rows with the same builder as
                    // server mode, then calls fcnAfterLoad.
                    sb.AppendLine(nomeObjeto + ".carregar = function(data, fcnAfterLoad){");
                    sb.AppendLine("    var registros = data;");
                    sb.AppendLine(nomeObjeto + ".dadosJson = data;");
                    sb.AppendLine(nomeObjeto + ".registros = registros;");
                    sb.AppendLine("    $('#" + formularioId + "_" + htmlIdentifier + " tbody').empty();  ");
                    sb.AppendLine("        var tabColuna = []; ");
                    sb.AppendLine("        $.each(registros,function(k,v){ ");
                    sb.AppendLine("             if (v.operacaoCRUD == 'Delete'){ ");
                    sb.AppendLine("                tabColuna.push('<tr style=\"margin: 5px; color:red; text-decoration: line-through;\">');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("             else{ ");
                    sb.AppendLine("                tabColuna.push('<tr>');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("             $.each(" + nomeObjeto + ".colunas,function(key,col){ ");
                    sb.AppendLine("             if (!col.Invisivel) ");
                    sb.AppendLine("             { ");
                    sb.AppendLine("                if (col.Tamanho != null && col.Tamanho != undefined && col.Tamanho != '') ");
                    sb.AppendLine("                   tabColuna.push('<td align=\"' + col.Alinhamento + '\" style=\"width: ' + col.Tamanho + '\">');  ");
                    sb.AppendLine("                else  ");
                    sb.AppendLine("                   tabColuna.push('<td align=\"' + col.Alinhamento + '\">');  ");
                    sb.AppendLine("                var dscDadoColuna = ''; ");
                    sb.AppendLine("                if (col.TextoLink != null && col.TextoLink != undefined && col.TextoLink != '') ");
                    sb.AppendLine("                    dscDadoColuna = col.TextoLink; ");
                    sb.AppendLine("                else ");
                    sb.AppendLine("                    dscDadoColuna = utils.FwLista.GetValorColuna(col,v); ");
                    sb.AppendLine("                var imagemDadoColuna = ''; ");
                    sb.AppendLine("                if (col.Imagem != null && col.Imagem != undefined && col.Imagem != '') ");
                    sb.AppendLine("                    imagemDadoColuna = '<img src=\"' + utils.UrlSistema() + col.Imagem + '\" />';");
                    sb.AppendLine("                if (dscDadoColuna == null || dscDadoColuna == undefined) ");
                    sb.AppendLine("                    dscDadoColuna = '';");
                    sb.AppendLine("                if (col.Tipo == 'link') ");
                    sb.AppendLine("                { ");
                    sb.AppendLine("                    tabColuna.push('<span class=\"primary-link ' + col.Classe + '\" style=\"cursor: pointer; ' + col.Estilo + '\" onclick=\"" + nomeObjeto + ".indexRegistroSelecionado = ' + k + '; ' + col.ComandoJavascript + ';\" >' + imagemDadoColuna + dscDadoColuna + '</span>');  ");
                    sb.AppendLine("                } ");
                    sb.AppendLine("                else ");
                    sb.AppendLine("                { ");
                    sb.AppendLine("                    tabColuna.push('<span class=\"' + col.Classe + '\" style=\"' + col.Estilo + '\" onclick=\"" + nomeObjeto + ".indexRegistroSelecionado = ' + k + '; ' + col.ComandoJavascript + ';\" >' + imagemDadoColuna + dscDadoColuna + '</span>');  ");
                    sb.AppendLine("                } ");
                    sb.AppendLine("                tabColuna.push('</td>');  ");
                    sb.AppendLine("             } ");
                    sb.AppendLine("        });  ");
                    sb.AppendLine("             tabColuna.push('</tr>');");
                    sb.AppendLine("        });  ");
                    sb.AppendLine("        $('#" + formularioId + "_" + htmlIdentifier + " tbody').append(tabColuna.join('')); ");
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "_vazia').empty();  ");
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "_vazia').hide();  ");
                    sb.AppendLine("        $('#portlet_" + formularioId + "_" + htmlIdentifier + "').show();  ");
                    sb.AppendLine("    if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine(" };");

                    sb.AppendLine(nomeObjeto + ".limpar = function(){");
                    sb.AppendLine(" $('#" + formularioId + "_" + htmlIdentifier + " tbody').empty();  ");
                    sb.AppendLine(" };");

                    // Local filtering keeps rows whose field, converted with String, equals each
                    // non-empty input exactly. carregar overwrites dadosJson with the filtered
                    // rows, so the full set is put back afterwards. With rows Uf 'SP' and 'RJ' and
                    // input 'SP', one row is shown while dadosJson still holds both. Before any
                    // load, a null dadosJson falls back to an empty array.
                    sb.AppendLine(" $('#" + htmlIdentifier + "_filtrar').click(function(){   ");
                    sb.AppendLine("  var todos = " + nomeObjeto + ".dadosJson || []; ");
                    sb.AppendLine("  var filtrados = $.grep(todos, function(r){  ");
                    sb.AppendLine("    var ok = true; ");
                    sb.AppendLine("    $.each(" + nomeObjeto + ".filtros, function(k,v){  ");
                    sb.AppendLine("        var valor = $(\"#" + formularioId + "_\" + v.CampoTabela).val(); ");
                    sb.AppendLine("        if (valor != '' && String(r[v.CampoTabela]) != valor) ok = false; ");
                    sb.AppendLine("    });  ");
                    sb.AppendLine("    return ok; ");
                    sb.AppendLine("  });  ");
                    sb.AppendLine(nomeObjeto + ".carregar(filtrados);");
                    sb.AppendLine(nomeObjeto + ".dadosJson = todos;");
                    sb.AppendLine(" });  ");
                }

                return sb.ToString();
            }else
                return "";

        }

        /// <summary>
        /// Metodo para a recuperação do script javascript da objetoHtml do tipo fwGrafico. 
        /// <para></para>
        /// Este script é utilizado para criação da grafico no client caso necessário.        
        /// </summary>
        /// <returns></returns>
        public string GetGraficoBarrasScript()
        {
            // Emits the jqxChart script for any fwGrafico object, with no system-flag or series
            // check, or an empty string otherwise. A non-FwGrafico object with this tag makes
            // grafico null and the method throw.
            if (this.TipoObjetoHtml.TagHtml == "fwGrafico")
            {
                var formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;
                var nomeObjeto = this.Formulario.Id + "." + this.IdHtml;

                var grafico = this as FwGrafico;

                StringBuilder sb = new StringBuilder();
                // Client state for the chart. registros starts as an empty array and is the
                // chart's initial source.
                sb.AppendLine(nomeObjeto + " = {};");
                sb.AppendLine(nomeObjeto + ".dadosJson = null;");
                sb.AppendLine(nomeObjeto + ".registros = [];");
                sb.AppendLine(nomeObjeto + ".filtros = [];");
                sb.AppendLine(nomeObjeto + ".series = [];");

                /*********************
                ///Series do grafico
                **********************/
                foreach (FwGrafico.Serie serie in grafico.Series())
                {
                    // Series objects keep the field name and label; carregar scans them to find
                    // the largest value.
                    sb.AppendLine(" var s = {} ");
                    sb.AppendLine(" s.Campo = '" + serie.Campo + "'");
                    sb.AppendLine(" s.Label = '" + serie.Label + "'");

                    sb.AppendLine(nomeObjeto + ".series.push(s);");

                }

                if (grafico.Filtros().Any())
                {
                    foreach (CampoFormulario filtro in grafico.Filtros())
                    {
                        sb.AppendLine(" var f = {} ");
                        sb.AppendLine(" f.Id = '" + filtro.Id + "'");
                        sb.AppendLine(" f.CampoTabela = '" + filtro.CampoTabela + "'");
                        sb.AppendLine(" f.ValorInicial = '" + filtro.ValorInicial + "'");

                        sb.AppendLine(nomeObjeto + ".filtros.push(f);");
                    }
                }

                // Chart settings combine fixed animation, legend and padding values with
                // data-driven parts. The X axis comes from DadosEixoX, the value-axis title from
                // DadosEixoY.Descricao, and there is one series group whose type is the
                // TipoGrafico enum name.
                sb.AppendLine("         var settings = { ");
                sb.AppendLine("             title: '" + grafico.Titulo + "', ");
                sb.AppendLine("             description: '" + grafico.Descricao + "', ");
                sb.AppendLine("             enableAnimations: true, ");
                sb.AppendLine("             showLegend: true, ");
                sb.AppendLine("             padding: { left: 5, top: 5, right: 5, bottom: 5 }, ");
                sb.AppendLine("             titlePadding: { left: 90, top: 0, right: 0, bottom: 10 }, ");

                sb.AppendLine("             source: " + nomeObjeto + ".registros, ");
                sb.AppendLine("             xAxis: ");
                sb.AppendLine("                     { ");
                sb.AppendLine("                         dataField: '" + grafico.DadosEixoX.Campo + "', ");
                // DadosEixoX.Tipo padrao is written as 'default'; any other value is written as
                // its enum name.
                sb.AppendLine("           type: '" + (grafico.DadosEixoX.Tipo == FwGrafico.ETipoCampoEixo.padrao ? "default" : grafico.DadosEixoX.Tipo.ToString()) + "',");
                sb.AppendLine("                         textRotationAngle: -75, ");
                // baseUnit is emitted only when BaseUnidade is not null.
                if (grafico.DadosEixoX.BaseUnidade != null)
                    sb.AppendLine("                         baseUnit: '" + grafico.DadosEixoX.BaseUnidade + "', ");
                sb.AppendLine("                         showGridLines: false ");
                sb.AppendLine("                     }, ");
                sb.AppendLine("                     valueAxis: ");
                sb.AppendLine("                     { ");
                sb.AppendLine("                         labels: {horizontalAlignment: 'right'}, ");
                sb.AppendLine("                         title: { text: '" + grafico.DadosEixoY.Descricao + "' } ");
                sb.AppendLine("                     }, ");
                sb.AppendLine("             seriesGroups: ");
                sb.AppendLine("                     [ ");
                sb.AppendLine("                         { ");
                sb.AppendLine("                             type: '" + grafico.TipoGrafico.ToString() + "', ");
                sb.AppendLine("                             series: [ ");

                // Writes one series entry per Series() item, each followed by a comma, in the same
                // order as the series array above.
                foreach (FwGrafico.Serie serie in grafico.Series())
                {
                    sb.AppendLine("                                     { dataField: '" + serie.Campo + "', displayText: '" + serie.Label + "' }, ");
                }

                sb.AppendLine("                                 ] ");
                sb.AppendLine("                         } ");
                sb.AppendLine("                     ] ");
                sb.AppendLine("         }; ");

                // The chart is created immediately with the empty registros array. carregar later
                // replaces its source and calls update.
                sb.AppendLine(" $('#" + formularioId + "_" + htmlIdentifier + "').jqxChart(settings);");

                //ESCREVE OS PARAMETROS A SEREM UTILIZADOS PELA LISTA
                sb.AppendLine(nomeObjeto + ".listaParametros = [];");


                if (grafico.ComandoFormulario != null)
                {
                    // Server mode mirrors the list: the JSON text from ExecutarComando is parsed
                    // and set as the chart source. The largest value over every series field
                    // except the X field sets unitInterval to round(max / 10), so a maximum of 237
                    // gives 24. With no rows, or only values at or below 0, it stays 0.
                    sb.AppendLine(nomeObjeto + ".carregar = function(params, fcnAfterLoad){");
                    sb.AppendLine("  if (params == null || params == undefined) {params = [];} ");
                    sb.AppendLine("  metodosServer.ExecutarComando('" + formularioId + "', '" + grafico.ComandoFormulario.NomeComando + "', params, function(data){ ");
                    sb.AppendLine("    var registros = $.parseJSON(data);");
                    sb.AppendLine(nomeObjeto + ".registros = registros;");

                    sb.AppendLine("  var chart = $('#" + formularioId + "_" + htmlIdentifier + "').jqxChart('getInstance');");
                    sb.AppendLine("  chart.source = registros;");
                    sb.AppendLine("  var maiorValor = 0;");
                    sb.AppendLine("  $.each(registros,function(k,v){");
                    sb.AppendLine("    $.each(" + nomeObjeto + ".series, function(key,value){");
                    sb.AppendLine("      if (value.Campo != '" + grafico.DadosEixoX.Campo + "'){");
                    sb.AppendLine("         var ultimoValor = eval('v.' + value.Campo);");
                    sb.AppendLine("         if (maiorValor < ultimoValor)");
                    sb.AppendLine("            maiorValor = ultimoValor;");
                    sb.AppendLine("      }    ");
                    sb.AppendLine("    });  ");
                    sb.AppendLine("  })");
                    sb.AppendLine("  var unidadeIntervalo = Math.round(maiorValor / 10);");
                    sb.AppendLine("  chart.seriesGroups[0].valueAxis.unitInterval = unidadeIntervalo;");
                    sb.AppendLine("  chart.update();");


                    sb.AppendLine("  });");
                    // As in the list, fcnAfterLoad runs right after the server call is issued,
                    // outside its callback.
                    sb.AppendLine("  if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine(" };");

                    // The filter button builds 'CampoTabela=value' parameters from non-empty
                    // inputs and reloads from the server.
                    sb.AppendLine(" $('#" + htmlIdentifier + "_filtrar').click(function(){   ");
                    sb.AppendLine("  var params = []; ");
                    sb.AppendLine("  $.each(" + nomeObjeto + ".filtros, function(k,v){  ");
                    sb.AppendLine("        if ($(\"#" + formularioId + "_\" + v.CampoTabela).val() != '') ");
                    sb.AppendLine("            params.push(v.CampoTabela + \"=\" + $(\"#" + formularioId + "_\" + v.CampoTabela).val()); ");
                    sb.AppendLine("  });  ");
                    sb.AppendLine(nomeObjeto + ".carregar(params);");
                    sb.AppendLine(" });  ");
                }
                else
                {
                    // Local mode expects JSON text, not an array, because carregar parses its
                    // argument. Callers and the filter below must therefore pass a string.
                    sb.AppendLine(nomeObjeto + ".carregar = function(data, fcnAfterLoad){");
                    sb.AppendLine("    var registros = $.parseJSON(data);");
                    sb.AppendLine(nomeObjeto + ".dadosJson = registros;");
                    sb.AppendLine(nomeObjeto + ".registros = registros;");
                    sb.AppendLine("  var chart = $('#" + formularioId + "_" + htmlIdentifier + "').jqxChart('getInstance');");
                    sb.AppendLine("  chart.source = registros;");
                    sb.AppendLine("  var maiorValor = 0;");
                    sb.AppendLine("  $.each(registros,function(k,v){");
                    sb.AppendLine("    $.each(" + nomeObjeto + ".series, function(key,value){");
                    sb.AppendLine("      if (value.Campo != '" + grafico.DadosEixoX.Campo + "'){");
                    sb.AppendLine("         var ultimoValor = eval('v.' + value.Campo);");
                    sb.AppendLine("         if (maiorValor < ultimoValor)");
                    sb.AppendLine("            maiorValor = ultimoValor;");
                    sb.AppendLine("      }    ");
                    sb.AppendLine("    });  ");
                    sb.AppendLine("  })");
                    sb.AppendLine("  var unidadeIntervalo = Math.round(maiorValor / 10);");
                    sb.AppendLine("  chart.seriesGroups[0].valueAxis.unitInterval = unidadeIntervalo;");
                    sb.AppendLine("  chart.update();");
                    sb.AppendLine("  if (fcnAfterLoad != undefined && fcnAfterLoad != null) { fcnAfterLoad(); } ");
                    sb.AppendLine(" };");

                    sb.AppendLine(" $('#" + htmlIdentifier + "_filtrar').click(function(){   ");
                    sb.AppendLine("  var todos = " + nomeObjeto + ".dadosJson || []; ");
                    sb.AppendLine("  var filtrados = $.grep(todos, function(r){  ");
                    sb.AppendLine("    var ok = true; ");
                    sb.AppendLine("    $.each(" + nomeObjeto + ".filtros, function(k,v){  ");
                    sb.AppendLine("        var valor = $(\"#" + formularioId + "_\" + v.CampoTabela).val(); ");
                    sb.AppendLine("        if (valor != '' && String(r[v.CampoTabela]) != valor) ok = false; ");
                    sb.AppendLine("    });  ");
                    sb.AppendLine("    return ok; ");
                    sb.AppendLine("  });  ");
                    // The filtered rows are stringified because carregar parses its argument.
                    // dadosJson, which carregar just replaced, is then restored to the full set.
                    sb.AppendLine(nomeObjeto + ".carregar(JSON.stringify(filtrados));");
                    sb.AppendLine(nomeObjeto + ".dadosJson = todos;");
                    sb.AppendLine(" });  ");
                }

                return sb.ToString();
            }else
                return "";
        }


        /// <summary>
        /// Metodo para a recuperação do html da objetoHtml do tipo fwLista. 
        /// <para></para>
        /// Este script é utilizado para criação da listagem no client caso necessário.        
        /// </summary>
        /// <returns></returns>
        public string GetListaHtml()
        {
            // Builds the list's panel: an empty hidden '_vazia' div, then a portlet with optional
            // title, filters and actions, and a table whose tbody GetListaScript fills. The guard
            // matches GetListaScript, so both methods produce output or neither does.
            if (this.TipoObjetoHtml.TagHtml == "fwLista" && !this.TipoObjetoHtml.FlagObjetoSistema && (this as FwLista).Colunas().Any())
            {
                var formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;
                var nomeObjeto = this.Formulario.Id + "." + this.IdHtml;

                var lista = this as FwLista;

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(" <div id='portlet_" + formularioId + "_" + htmlIdentifier + "_vazia' class='portlet light bordered' style='text-align: center; display: none;' ></div> ");

                sb.AppendLine(" <div id='portlet_" + formularioId + "_" + htmlIdentifier + "' class='portlet light bordered' > ");

                // The title bar appears when there is a title or any filter. The caption inside
                // tests Titulo against string.Empty only, so a null title with filters yields an
                // empty caption.
                if (!string.IsNullOrEmpty(lista.Titulo) || lista.Filtros().Any())
                {

                    sb.AppendLine("     <div class='portlet-title'> ");

                    if (lista.Titulo != string.Empty)
                    {
                        sb.AppendLine("         <div class='caption caption-md font-red-sunglo'> ");
                        sb.AppendLine("             <i class='icon-bar-chart theme-font hide'></i> ");
                        sb.AppendLine("             <span class='caption-subject theme-font bold uppercase'>" + lista.Titulo + "</span> ");

                        if (!string.IsNullOrEmpty(lista.Helper))
                            sb.AppendLine("             <span class='caption-helper'>" + lista.Helper + "</span> ");

                        sb.AppendLine("         </div> ");
                    }

                    sb.AppendLine("         <div class='actions'> ");

                    if (lista.Filtros().Any())
                    {
                        // The Filtro button slides the IdHtml_filtros row open or shut.
                        sb.AppendLine("             <span class='btn btn-circle btn-default btn-sm' style='cursor: pointer;' onclick='$(\"#" + htmlIdentifier + "_filtros\").slideToggle();'> Filtro </span> ");
                    }

                    // Each action becomes an anchor with id IdHtml_ plus its Id, running its
                    // ComandoJavascript on click. The command sits inside a single-quoted
                    // attribute.
                    if (lista.Acoes().Any())
                    {
                        foreach (FwLista.AcaoLista acao in lista.Acoes())
                        {
                            sb.AppendLine("             <a id='" + htmlIdentifier + "_" + acao.Id + "' class='btn btn-circle btn-default btn-sm' href='#' onclick='" + acao.ComandoJavascript + "'>" + acao.Label + "</a> ");
                        }
                    }

                    sb.AppendLine("         </div> ");
                    sb.AppendLine("     </div> ");
                }

                sb.AppendLine("     <div class='portlet-body'> ");

                // An AlturaFixa above 0 fixes the height, so 300 gives 'height: 300px'. Otherwise
                // AlturaMaxima caps the height, and a value of 0 there gives 'max-height: 0px'.
                if (lista.AlturaFixa > 0)
                    sb.AppendLine("         <div class='table-scrollable table-scrollable-borderless' style='height: " + lista.AlturaFixa + "px;'> ");
                else
                    sb.AppendLine("         <div class='table-scrollable table-scrollable-borderless' style='max-height: " + lista.AlturaMaxima + "px;'> ");

                // The filter row is always emitted, hidden by its class, even when there are no
                // filters.
                sb.AppendLine("         <div id='" + htmlIdentifier + "_filtros' class='row list-separated display-none'> ");

                if (lista.Filtros().Any())
                {
                    // Bootstrap's 12-column grid is split evenly between the filters and one slot
                    // for the Filtrar button, using integer division. 3 filters give 12/4 = 3, 5
                    // give 2, 11 give 1, and 12 or more give 0, which is raised to 1.
                    int colXs = 12 / (lista.Filtros().Count() + 1);
                    if (colXs < 1) colXs = 1;

                    foreach (CampoFormulario campoFormulario in lista.Filtros())
                    {
                        sb.AppendLine("             <div class='col-md-" + colXs + " col-sm-" + colXs + " col-xs-12' style='box-sizing: border-box;'> ");
                        sb.AppendLine("                 <div class='font-grey-mint font-sm'> ");
                        // Each filter renders through CampoFormulario.ToHtml. The client script
                        // reads those inputs by FormId_ plus CampoTabela.
                        sb.AppendLine(campoFormulario.ToHtml(String.Empty));
                        sb.AppendLine("                 </div> ");
                        sb.AppendLine("             </div> ");
                    }

                    sb.AppendLine("    <div class='col-md-" + colXs + " col-sm-" + colXs + " col-xs-12' style='box-sizing: border-box;'> ");
                    sb.AppendLine("    <div class='font-grey-mint font-sm'> ");
                    // This span's id is what GetListaScript binds its filter click handler to.
                    sb.AppendLine("        <span id='" + htmlIdentifier + "_filtrar' class='btn btn-circle btn-default btn-sm' style='cursor: pointer;margin-top: 13px;'> Filtrar </span> ");
                    sb.AppendLine("    </div> ");
                    sb.AppendLine("    </div> ");
                }

                sb.AppendLine("         </div> ");

                // Table id FormId_IdHtml is what the script uses to empty and refill the tbody.
                // Header cells follow Colunas() order and skip invisible columns, matching the
                // cells the script writes.
                sb.AppendLine("             <table id='" + formularioId + "_" + htmlIdentifier + "' class='table table-hover table-light'> ");
                sb.AppendLine("                 <thead> ");
                sb.AppendLine("                     <tr class='uppercase'> ");
                foreach (FwLista.ColunaLista coluna in lista.Colunas())
                {
                    if (!coluna.Invisivel)
                    {
                        if (coluna.Tamanho != string.Empty)
                            sb.AppendLine("                         <th style='width: " + coluna.Tamanho + ";'> ");
                        else
                            sb.AppendLine("                         <th> ");

                        sb.AppendLine(coluna.Label);
                        sb.AppendLine("                         </th> ");
                    }

                }
                sb.AppendLine("                     </tr> ");
                sb.AppendLine("                 </thead> ");
                sb.AppendLine("                 <tbody> ");
                sb.AppendLine("                 </tbody> ");
                sb.AppendLine("             </table> ");
                // Closes the scrollable wrapper, then the portlet body, then the portlet.
                sb.AppendLine("          </div> ");
                sb.AppendLine("     </div> ");
                sb.AppendLine(" </div> ");

                return sb.ToString();
            }else
                return "";
        }

        /// <summary>
        /// Metodo para a recuperação do html da objetoHtml do tipo fwGrafico. 
        /// <para></para>
        /// Este script é utilizado para criação do gráfico no client caso necessário.       
        /// </summary>
        /// <returns></returns>
        public string GetGraficoHtml()
        {
            // Builds the chart's panel: the title bar and filters, then the container div
            // FormId_IdHtml on which GetGraficoBarrasScript creates the chart. Unlike
            // GetListaHtml, there is no empty-state div.
            if (this.TipoObjetoHtml.TagHtml == "fwGrafico")
            {

                var formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;

                var grafico = this as FwGrafico;

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(" <div class='portlet light bordered'> ");

                // The title bar, title included, is shown only when filters exist. A title without
                // filters is not rendered.
                if (grafico.Filtros().Any())
                {

                    sb.AppendLine("     <div class='portlet-title'> ");

                    if (grafico.Titulo != string.Empty)
                    {
                        sb.AppendLine("         <div class='caption caption-md font-red-sunglo'> ");
                        sb.AppendLine("             <i class='icon-bar-chart theme-font hide'></i> ");
                        sb.AppendLine("             <span class='caption-subject theme-font bold uppercase'>" + grafico.Titulo + "</span> ");

                        if (!string.IsNullOrEmpty(grafico.Helper))
                            sb.AppendLine("             <span class='caption-helper'>" + grafico.Helper + "</span> ");

                        sb.AppendLine("         </div> ");
                    }

                    sb.AppendLine("         <div class='actions'> ");

                    if (grafico.Filtros().Any())
                    {
                        sb.AppendLine("             <span class='btn btn-circle btn-default btn-sm' style='cursor: pointer;' onclick='$(\"#" + htmlIdentifier + "_filtros\").slideToggle();'> Filtro </span> ");
                    }

                    sb.AppendLine("         </div> ");
                    sb.AppendLine("     </div> ");
                }

                sb.AppendLine("         <div id='" + htmlIdentifier + "_filtros' class='row list-separated display-none'> ");

                if (grafico.Filtros().Any())
                {
                    // Uses the same column split as GetListaHtml: 12 / (filters + 1), at least 1.
                    int colXs = 12 / (grafico.Filtros().Count() + 1);
                    if (colXs < 1) colXs = 1;

                    foreach (CampoFormulario campoFormulario in grafico.Filtros())
                    {
                        sb.AppendLine("             <div class='col-md-" + colXs + " col-sm-" + colXs + " col-xs-12'> ");
                        sb.AppendLine("                 <div class='font-grey-mint font-sm'> ");
                        sb.AppendLine(campoFormulario.ToHtml(String.Empty));
                        sb.AppendLine("                 </div> ");
                        sb.AppendLine("             </div> ");
                    }

                    sb.AppendLine("    <div class='col-md-" + colXs + " col-sm-" + colXs + " col-xs-12'> ");
                    sb.AppendLine("    <div class='font-grey-mint font-sm'> ");
                    sb.AppendLine("        <span id='" + htmlIdentifier + "_filtrar' class='btn btn-circle btn-default btn-sm' style='cursor: pointer;margin-top: 13px;'> Filtrar </span> ");
                    sb.AppendLine("    </div> ");
                    sb.AppendLine("    </div> ");
                }

                sb.AppendLine("         </div> ");

                sb.AppendLine("     <div class='portlet-body'> ");
                // The chart container takes the full width and half the parent's height.
                sb.AppendLine("         <div id='" + formularioId + "_" + htmlIdentifier + "' style='width:100%; height:50%; position: relative; left: 0px; top: 0px;'></div> ");
                sb.AppendLine("     </div> ");
                sb.AppendLine(" </div> ");

                return sb.ToString();
            }else
                return "";
        }


        /// <summary>
        /// Retorna o html da tag Seleção de Empresas
        /// </summary>
        /// <returns></returns>
        public string GetSelecaoEmpresasHtml()
        {
            // Renders a hidden panel with one checkbox per company from the repository, the
            // current company pre-checked, plus select-all and Selecionar controls. No script is
            // wired up to them here. A non-FwSelecaoEmpresas object with this tag makes obj null
            // and the call throw.
            if (this.TipoObjetoHtml.TagHtml == "fwSelecaoEmpresas")
            {
                var formularioId = this.Formulario.Id;
                var htmlIdentifier = this.IdHtml;

                var obj = this as FwSelecaoEmpresas;

                // Ids here use IdObjeto rather than IdHtml. Form 'frm1' and object 'sel' give
                // 'frm1_sel', and the label id becomes 'frm1_labelfrm1_sel'.
                var htmlIdentification = formularioId + "_" + obj.IdObjeto;

                StringBuilder sb = new StringBuilder();

                // The panel starts with display:none.
                sb.AppendLine("<div id='pnSelecaoEmpresas_" + htmlIdentification + "' style='display: none;'>");
                sb.AppendLine("<div class='form-label' id='" + formularioId + "_label" + htmlIdentification + "' ><input type='checkbox' name='btnSelecionarTodos_" + htmlIdentification + "' id='btnSelecionarTodos_" + htmlIdentification + "' style='margin-left: 13px;margin-right: 13px;' title='Selecionar Todos/Remover Seleção'/>Selecione as Empresas</div>");

                var tabEmpresa = new StringBuilder();

                // The company list is fetched through a new repository on each call. Each entry's
                // Key is the id written into the checkbox, and its Value is the name shown.
                var empresas = new FrameworkMVC.Repositorio.RepoEmpresa().GetEmpresasSistema();
                if (empresas.Count > 0)
                {
                    foreach (var empresa in empresas)
                    {
                        tabEmpresa.AppendLine("<tr>");
                        // Only the entry whose Key equals the current company's IdEmpresa is
                        // checked. Every checkbox shares the name FormId_IdObjeto, so a form post
                        // sends each checked Key under that one name.
                        if (empresa.Key == Code.ConfigurationApplication.EmpresaAtual.IdEmpresa)
                            tabEmpresa.AppendLine(string.Format("<td style='text-align: center;padding: 5px;'><input type='checkbox' name='{0}' value='{1}' checked/></td>",
                                                                                                                       htmlIdentification,
                                                                                                                       empresa.Key));
                        else
                            tabEmpresa.AppendLine(string.Format("<td style='text-align: center;padding: 5px;'><input type='checkbox' name='{0}' value='{1}'/></td>",
                                                                                                                       htmlIdentification,
                                                                                                                       empresa.Key));
                        // Each row shows the checkbox, then the key, then the name.
                        tabEmpresa.AppendLine(string.Format("<td style='text-align: center;padding: 5px;'>{0}</td>", empresa.Key));
                        tabEmpresa.AppendLine(string.Format("<td style='padding: 5px;'>{0}</td>", empresa.Value));
                        tabEmpresa.AppendLine("</tr>");

                    }
                }

                // With no companies, the table is emitted empty.
                sb.AppendLine("<table class='tabelaRelatorio_" + htmlIdentification + "' cellspacing='0' cellspadding='0' border='1px solid #ccc' width='100%'>");
                sb.AppendLine(tabEmpresa.ToString());
                sb.AppendLine("</table>");

                // The Selecionar button and the select-all checkbox carry the same FormId_IdObjeto
                // suffix, keeping their ids distinct when several such objects share a page.
                sb.AppendLine("<input class='btnPadrao btnGravar' type='button' value='Selecionar' id='btnSelecionarEmpresas_" + htmlIdentification + "' style='float: right; '>");
                sb.AppendLine("</div>");

                return sb.ToString();
            }else
                return "";
        }
    }
}
