/*
 * Flattens a reference from a parent HTML object to a child into one transfer shape, and also
 * builds field transfer objects. The ObjetoReferenciado overload of GetDto branches on
 * TipoReferencia. For an HTML object child it finds that object by id in the parent's form and
 * copies its layout; for any other type it finds the child field in the form's field list instead.
 * Both branches then attach form events filtered by event type. The CampoFormulario overload maps
 * a form field and derives its grid mask and key flag from the field and its form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;

namespace FrameworkMVC.Models
{
    public class ObjetoReferenciadoDto
    {
        #region Propriedades

        public int Id { get; set; }
        public ObjetoReferenciado.TipoReferenciaEnum TipoReferencia { get; set; }
        public string IdObjetoHtmlPai { get; set; }
        public string IdCampoFormulario { get; set; }
        public string IdObjetoHtml { get; set; }
        public int PosicaoLinha { get; set; }
        public int PosicaoColuna { get; set; }
        public int TamanhoColuna { get; set; }
        public int TamanhoLinha { get; set; }
        public bool Visivel { get; set; }
        public bool Requerido { get; set; }
        public bool ApenasLeitura { get; set; }
        public bool ExibeGrid { get; set; }
        public string ClasseCss { get; set; }
        public string Label { get; set; }
        public string IdFormularioRef { get; set; }
        public string IdConsultaRef { get; set; }
        public string ParametrosRef { get; set; }

        public string TagHtml { get; set; }
        public IList<EventoObjetoDto> ListaEventos { get; set; }
        public Classes.Formulario.ELocalRender LocalRender { get; set; }

        public string Estilo { get; set; }
        #endregion Propriedades

        #region Construtores

        /// <summary>
        /// An empty event list lets GetDto append events without a null check.
        /// </summary>
        public ObjetoReferenciadoDto()
        {
            ListaEventos = new List<EventoObjetoDto>();
        }

        #endregion Construtores


        #region Métodos

        public static ObjetoReferenciadoDto GetDto(ObjetoReferenciado objetoReferenciado)
        {

            // Id and TipoReferencia are set for every reference; the remaining fields depend on
            // the branch below.
            var objReferenciaDto = new ObjetoReferenciadoDto()
            {
                Id = objetoReferenciado.IdReferencia,
                TipoReferencia = objetoReferenciado.TipoReferencia,
            };

            if (objetoReferenciado.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml)
            {
                // The Ref values come from ObjetoFilho itself, while the layout values below come
                // from the matching entry in the form's ObjetosHtml.
                objReferenciaDto.IdFormularioRef = objetoReferenciado.ObjetoFilho.IdFormularioRef;
                objReferenciaDto.IdConsultaRef = objetoReferenciado.ObjetoFilho.IdConsultaRef;
                objReferenciaDto.ParametrosRef = objetoReferenciado.ObjetoFilho.ParametrosRef;

                // Looks the child up by IdObjeto in the form reached through the parent, taking
                // the first match.
                var objHtml = objetoReferenciado.ObjetoHtmlPai.Formulario.ObjetosHtml.FirstOrDefault(x => x.IdObjeto == objetoReferenciado.ObjetoFilho.IdObjeto);

                objReferenciaDto.PosicaoLinha = objHtml.PosicaoLinha;
                objReferenciaDto.PosicaoColuna = objHtml.PosicaoColuna;
                objReferenciaDto.TamanhoColuna = objHtml.TamanhoColuna;
                objReferenciaDto.TamanhoLinha = objHtml.TamanhoLinha;
                objReferenciaDto.IdObjetoHtmlPai = objetoReferenciado.ObjetoHtmlPai.IdObjeto;
                objReferenciaDto.IdObjetoHtml = objHtml.IdObjeto;
                objReferenciaDto.Visivel = objHtml.Visivel;
                objReferenciaDto.ClasseCss = objHtml.ClasseCss;
                objReferenciaDto.Label = objHtml.Label;
				objReferenciaDto.TagHtml = objHtml.TipoObjetoHtml.TagHtml;
                objReferenciaDto.LocalRender = objHtml.LocalRender;
                objReferenciaDto.Estilo = objHtml.Estilo;

                // Adds every event of the form whose TipoEvento is ObjetoHtml, not only the events
                // tied to this child.
                foreach (var e in objetoReferenciado.ObjetoHtmlPai.Formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.ObjetoHtml))
                {
                    objReferenciaDto.ListaEventos.Add(EventoObjetoDto.GetDto(e));
                }
            }
            else
            {
                // Any TipoReferencia other than ObjetoHtml is handled as a field reference, found
                // by Id in the parent form's CamposFormulario.
                var campo = objetoReferenciado.ObjetoHtmlPai.Formulario.CamposFormulario.FirstOrDefault(x => x.Id == objetoReferenciado.CampoFilho.Id);

                // On this path TamanhoLinha, IdObjetoHtml, IdObjetoHtmlPai, TagHtml, LocalRender,
                // Estilo and the Ref values are not set, so they keep their defaults; ClasseCss is
                // filled from the field's mask.
                objReferenciaDto.PosicaoLinha = campo.PosicaoLinha;
                objReferenciaDto.PosicaoColuna = campo.PosicaoColuna;
                objReferenciaDto.TamanhoColuna = campo.TamanhoColuna;
                objReferenciaDto.IdCampoFormulario = campo.Id;
                objReferenciaDto.Visivel = campo.Visivel;
                objReferenciaDto.Requerido = campo.Requerido;
                objReferenciaDto.ApenasLeitura = campo.ApenasLeitura;
                objReferenciaDto.ExibeGrid = campo.ExibeGrid;
                objReferenciaDto.ClasseCss = campo.Mascara;
                objReferenciaDto.Label = campo.Label;
                
                // Likewise, every form event whose TipoEvento is CampoFormulario is attached.
                foreach (var e in objetoReferenciado.ObjetoHtmlPai.Formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.CampoFormulario))
                {
                    objReferenciaDto.ListaEventos.Add(EventoObjetoDto.GetDto(e));
                }
            }
            return objReferenciaDto;

        }

        /// <summary>
        /// This overload returns a CampoFormularioDto rather than a reference DTO and is chosen by
        /// the argument type.
        /// </summary>
        public static CampoFormularioDto GetDto(CampoFormulario campo)
        {
            // IdFormulario and CampoPk read the owning form, and CampoPk is true when any of the
            // form's CamposChave points at this field's Id. An empty MascaraGrid on a Decimal
            // field becomes "D" plus CasasDecimais, with zero defaulting to 2, so 0 gives "D2" and
            // 3 gives "D3"; other fields keep MascaraGrid unchanged. The as-cast passes null to
            // the search DTO when the field is not a CampoFormularioPesquisa, and ObjetoHtml is
            // rendered with an empty string argument.
            var campoDto = new CampoFormularioDto
            {
                Id = campo.Id,
                IdFormulario = campo.Formulario.Id,
                CampoTabela = campo.CampoTabela,
                CampoTabelaOriginal = campo.CampoTabelaOriginal,
                Label = campo.Label,
                PosicaoLabel = campo.PosicaoLabel,
                Tamanho = campo.Tamanho,
                PosicaoLinha = campo.PosicaoLinha,
                PosicaoColuna = campo.PosicaoColuna,
                TamanhoColuna = campo.TamanhoColuna,
                ValorInicial = campo.ValorInicial,
                ApenasLeitura = campo.ApenasLeitura,
                ExibeGrid = campo.ExibeGrid,
                Visivel = campo.Visivel,
                Requerido = campo.Requerido,
                Mascara = campo.Mascara,
                MascaraGrid =
                    (string.IsNullOrEmpty(campo.MascaraGrid) && campo.Tipo == CampoFormulario.TipoBanco.Decimal) ?
                        $"D{(campo.CasasDecimais == 0 ? 2 : campo.CasasDecimais)}" :
                        campo.MascaraGrid,
                FlagChave = campo.FlagChave,
                CampoPk = campo.Formulario.CamposChave.Any(x => x.CampoFormulario.Id == campo.Id),
                Tipo = campo.Tipo,
                CampoHtml = campo.CampoHtml.ToString(),
                CampoFormularioPesquisa = CampoFormularioDto.CampoFormularioPesquisaDto.GetDto(campo as CampoFormularioPesquisa),
                ObjetoHtml = campo.ToHtml(string.Empty),
                
             };



            return campoDto;
        }

        #endregion
    }
}
