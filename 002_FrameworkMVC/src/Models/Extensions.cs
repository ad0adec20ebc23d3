/*
 * Turns the framework's HTML object types, forms and report layouts into flat transfer objects,
 * each through a static GetDto factory that copies selected fields from the domain object. The
 * form DTO is stamped with an authentication key built from the current company id followed by the
 * current user id. FormularioAutenticado rebuilds that key from the current context and compares
 * it with the one the DTO carries. The report layout DTO reuses the layout's filter list and drops
 * every per-user filter parameter that belongs to another user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Classe = FrameworkMVC.Classes;
using FrameworkMVC.Classes;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.Models
{
    public class TipoObjetoHtmlDto
    {
        public string Id { get; set; }
        public string Descricao { get; set; }
        public string Html { get; set; }
        public string TagHtml { get; set; }
        public bool ObjetoSistema { get; set; }
        public bool SuportaCampos { get; set; }
        public bool ExcluirAoExcluirRegistroPai { get; set; }

        /// <summary>
        /// A null input yields null rather than an exception. ExcluirAoExcluirRegistroPai is read
        /// only when the instance is a TipoObjetoHtmlFormularioDetail; every other type maps it to
        /// false.
        /// </summary>
        public static TipoObjetoHtmlDto GetDto(TipoObjetoHtml tipoObjetoHtml)
        {
            if (tipoObjetoHtml == null)
                return null;
            return new TipoObjetoHtmlDto()
            {
                Id = tipoObjetoHtml.Id,
                Descricao = tipoObjetoHtml.Descricao,
                Html = tipoObjetoHtml.Html,
                TagHtml = tipoObjetoHtml.TagHtml,
                ObjetoSistema = tipoObjetoHtml.FlagObjetoSistema,
                SuportaCampos = tipoObjetoHtml.FlagSuportaCampos,
                ExcluirAoExcluirRegistroPai = ((tipoObjetoHtml is TipoObjetoHtmlFormularioDetail) ? (tipoObjetoHtml as TipoObjetoHtmlFormularioDetail).FlagExcluirAoExcluirRegistroPai : false)
            };
        }
    }

    public class CampoFormularioTransacaoDto
    {
        public string Id { get; set; }
        public string CampoTabela { get; set; }
        public string Valor { get; set; }
        public string CampoHtml { get; set; }

        /// <summary>
        /// Valor is not assigned here, so it stays null in the returned DTO.
        /// </summary>
        public static CampoFormularioTransacaoDto GetDto(Classe.CampoFormulario campo)
        {
            return new CampoFormularioTransacaoDto()
            {
                Id = campo.Id,
                CampoTabela = campo.CampoTabela,
                CampoHtml = campo.CampoHtml.ToString()
            };
        }
    }

    public class FormularioTransacaoDto
    {
        public string Id { get; set; }
        public IEnumerable<CampoFormularioTransacaoDto> ListaCampos { get; set; }
        public TipoOperacaoEnum TipoOperacao { get; set; }
        public List<ParametroEvento> ParametrosEventos { get; set; }

        public string IdAutenticacao { get; set; }

        /// <summary>
        /// The key is the two ids joined as text with no separator, so company 12 and user 5
        /// produce "125". The check passes only if the stored key matches the current company and
        /// user at the moment of the call.
        /// </summary>
        public bool FormularioAutenticado() {
            return IdAutenticacao == Convert.ToString(ConfigurationApplication.EmpresaAtual.IdEmpresa) + Convert.ToString(ConfigurationApplication.UsuarioAtual.IdUsuario);
        }

        /// <summary>
        /// The fields are copied into a new list, so later changes to the form's field collection
        /// do not reach the DTO. ParametrosEventos starts empty, and TipoOperacao keeps its enum
        /// default.
        /// </summary>
        public static FormularioTransacaoDto GetDto(Classe.Formulario formulario)
        {
            return new FormularioTransacaoDto()
            {
                Id = formulario.Id,
                ListaCampos = formulario.CamposFormulario.ToList().Select(campo => CampoFormularioTransacaoDto.GetDto(campo)).ToList(),
                ParametrosEventos = new List<ParametroEvento>(),
                IdAutenticacao = Convert.ToString(ConfigurationApplication.EmpresaAtual.IdEmpresa) + Convert.ToString(ConfigurationApplication.UsuarioAtual.IdUsuario)
            };
        }

    }

    public class LayoutRelatorioDto
    {
        /// <summary>
        /// Starting with an empty list means a DTO built directly is never null here; GetDto later
        /// replaces the list with the layout's own.
        /// </summary>
        public LayoutRelatorioDto()
        {
            this.ListaFiltrosRelatorio = new List<FiltroRelatorio>();
        }

        public static LayoutRelatorioDto GetDto(LayoutRelatorioBase layoutRelatorio)
        {
            var dto = new LayoutRelatorioDto();

            dto.Id = layoutRelatorio.Id;
            // This compares exact runtime types, so only a plain LayoutRelatorio takes the first
            // branch. Any other instance is read as LayoutRelatorioDinamico to get its report id.
            if (layoutRelatorio.GetType() == typeof(LayoutRelatorio))
            {
                dto.IdRelatorio = (layoutRelatorio as LayoutRelatorio).Relatorio.Id;
            }
            else
            {
                dto.IdRelatorio = (layoutRelatorio as LayoutRelatorioDinamico).Relatorio.Id;
            }
            dto.Titulo = layoutRelatorio.Titulo;
            dto.TipoSaidaRelatorio = layoutRelatorio.TipoSaidaRelatorio;
            dto.TipoRelatorio = layoutRelatorio.TipoRelatorio;
            // Only the reference is copied, so the DTO and the layout share the same list and
            // FiltroRelatorio objects.
            dto.ListaFiltrosRelatorio = layoutRelatorio.ListaFiltrosRelatorio;
            dto.Help = layoutRelatorio.Help;
            dto.ModeloImpressoraPadrao = layoutRelatorio.ModeloImpressoraPadrao;
            dto.CppPadrao = layoutRelatorio.CppPadrao;
            dto.LppPadrao = layoutRelatorio.LppPadrao;
            dto.QtdLinhas = layoutRelatorio.QtdLinhas;
            dto.QtdColunas = layoutRelatorio.QtdColunas;

            // Because the filters are shared, this pruning also changes the source layout's
            // filters. Only parameters whose IdUsuario equals the current user's id are kept.
            foreach (var filtroRelatorio in dto.ListaFiltrosRelatorio) {
                filtroRelatorio.ParametrosUsuarios.RemoveAll(x => x.IdUsuario != ConfigurationApplication.UsuarioAtual.IdUsuario);
            }
            return dto;
        }

        public string Id { get; set; }
        public string IdRelatorio { get; set; }
        public string Titulo { get; set; }
        public string TipoSaidaRelatorio { get; set; }
        public string Help { get; set; }
        public LayoutRelatorioBase.ETipoRelatorio TipoRelatorio { get; set; }
        public List<FiltroRelatorio> ListaFiltrosRelatorio { get; set; }
        public virtual Services.EModeloImpressora ModeloImpressoraPadrao
        {
            get;
            set;
        }
        public virtual Services.ECpp CppPadrao
        {
            get;
            set;
        }

        public virtual Services.ELpp LppPadrao
        {
            get;
            set;
        }


        public virtual int QtdLinhas
        {
            get;
            set;
        }

        public virtual int QtdColunas
        {
            get;
            set;
        }
    }
}
