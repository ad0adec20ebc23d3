/*
 * Turns an HTML object of a form into a flat transfer object that carries its layout and state,
 * its pre-rendered markup and scripts, its events and the references it owns. GetDto copies the
 * scalar fields first and then converts each event. It then asks the source object for its HTML
 * and its grid, list and bar-chart scripts. Last, it picks the entries of the owning form's object
 * tree whose parent is this object. VerificaTagTipoHtml lets callers test the type's tag on the
 * result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;

namespace FrameworkMVC.Models
{
    public class ObjetoHtmlDto
    {
        public string Id { get; set; }

        public string IdHtml { get; set; }
        public string Label { get; set; }
        public bool Invisivel { get; set; }
        public bool Disabled { get; set; }
        public int PosicaoLinha { get; set; }
        public int PosicaoColuna { get; set; }
        public int TamanhoColuna { get; set; }
        public int TamanhoLinha { get; set; }
        public string ClasseCss { get; set; }

        public TipoObjetoHtmlDto TipoObjetoHtml { get; set; }
        public IList<EventoObjetoDto> ListaEventos { get; set; }
        public IEnumerable<string> Funcoes { get; set; }
        public string Html { get; set; }
        public string GridScript { get; set; }
        public string ListaScript { get; set; }
        public string GraficoScript { get; set; }
        public IEnumerable<ObjetoReferenciadoDto> ObjetosReferenciados { get; set; }
        public string IdFormularioRef { get; set; }
        public string IdConsultaRef { get; set; }
        public string ParametrosRef { get; set; }
        public Classes.Formulario.ELocalRender LocalRender { get; set; }
        public bool FlagFormularioCshtml { get; set; }

        public string Estilo { get; set; }

        /// <summary>
        /// ListaEventos starts as an empty list, so GetDto can append events without a null check,
        /// and a DTO with no events carries an empty list rather than null.
        /// </summary>
        public ObjetoHtmlDto()
        {
            ListaEventos = new List<EventoObjetoDto>();
        }

        public static ObjetoHtmlDto GetDto(ObjetoHtml objetoHtml)
        {
            // A null source yields a null DTO instead of throwing.
            if (objetoHtml == null) return null;

            var objHtmlDto = new ObjetoHtmlDto()
            {
                Id = objetoHtml.IdObjeto,
                IdHtml = objetoHtml.IdHtml,
                Label = objetoHtml.Label,
                Invisivel = !objetoHtml.Visivel,
                Disabled = objetoHtml.ApenasLeitura,
                PosicaoLinha = objetoHtml.PosicaoLinha,
                PosicaoColuna = objetoHtml.PosicaoColuna,
                TamanhoColuna = objetoHtml.TamanhoColuna,
                TamanhoLinha = objetoHtml.TamanhoLinha,
                ClasseCss = objetoHtml.ClasseCss,
                TipoObjetoHtml = TipoObjetoHtmlDto.GetDto(objetoHtml.TipoObjetoHtml),
                IdFormularioRef = objetoHtml.IdFormularioRef,
                IdConsultaRef = objetoHtml.IdConsultaRef,
                ParametrosRef = objetoHtml.ParametrosRef,
                LocalRender = objetoHtml.LocalRender,
                Estilo = objetoHtml.Estilo,
                FlagFormularioCshtml = objetoHtml.FlagFormularioCshtml
            };

            foreach (var e in objetoHtml.EventosObjeto)
            {
                objHtmlDto.ListaEventos.Add(EventoObjetoDto.GetDto(e));
            }

            // Markup and scripts are rendered once here, so later changes to the DTO's properties
            // do not regenerate these strings.
            objHtmlDto.Html = objetoHtml.ToHtml();
            objHtmlDto.GridScript = objetoHtml.GetGridScript();
            objHtmlDto.ListaScript = objetoHtml.GetListaScript();
            objHtmlDto.GraficoScript = objetoHtml.GetGraficoBarrasScript();

            // Only tree entries whose parent id equals this object's id are kept, and each is
            // mapped through ObjetoReferenciadoDto.GetDto; ToList fixes the result at this point.
            objHtmlDto.ObjetosReferenciados = objetoHtml.Formulario.ArvoreObjetos.Where(x => x.ObjetoHtmlPai.IdObjeto == objetoHtml.IdObjeto)
                                                                                 .Select(objRef => ObjetoReferenciadoDto.GetDto(objRef)).ToList();
            return objHtmlDto;
        }
 
        #region Métodos Públicos

        /// <summary>
        /// Returns false when no type is set; otherwise it compares the type's tag with the given
        /// one exactly and case-sensitively.
        /// </summary>
        public virtual bool VerificaTagTipoHtml(string tag)
        {
            return TipoObjetoHtml != null && TipoObjetoHtml.TagHtml == tag;
        }

        #endregion

    }
}
