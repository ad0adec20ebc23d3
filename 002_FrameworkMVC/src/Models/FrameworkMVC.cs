/*
 * Turns query field and query parameter objects into flat transfer objects that can be handed on
 * without the source types. CampoConsultaDto.GetDto copies each field property one to one, except
 * that it fills in a default mask for decimal fields. ParametroConsultaDto.GetDto copies the
 * parameter's properties and also calls the parameter to build its condition map and its HTML at
 * conversion time. The two classes share no state, and neither conversion depends on the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.Models
{
    public class CampoConsultaDto
    {
        public string IdCampo { get; set; }
		public string CampoTabela { get; set; }
		public string Label { get; set; }
		public int Tamanho { get; set; }
		public int PosicaoColuna { get; set; }
		public bool Visivel { get; set; }
		public string Mascara { get; set; }
		public string Valor { get; set; }
		public string Alias { get; set; }
		public bool FlagFiltro { get; set; }
		public bool FlagSelecionadoPesquisaUnificada { get; set; }
		public FrameworkMVC.Classes.CampoFormulario.TipoBanco Tipo { get; set; }
		public string CampoDescricaoPesquisa { get; set; }

		/// <summary>
		/// Builds a new DTO on every call and never changes the source object.
		/// </summary>
		public static CampoConsultaDto GetDto(CampoConsulta campoConsulta)
		{
			CampoConsultaDto c = new CampoConsultaDto();
			c.IdCampo = campoConsulta.IdCampo;
			c.CampoTabela = campoConsulta.CampoTabela;
			c.Label = campoConsulta.Label;
			// A decimal field with a null or empty mask gets "D2". A decimal field with mask "N0"
			// keeps "N0". A field of any other type keeps its mask as it is, even when that mask
			// is null or empty.
			if (string.IsNullOrEmpty(campoConsulta.Mascara) && campoConsulta.Tipo == FrameworkMVC.Classes.CampoFormulario.TipoBanco.Decimal)
				c.Mascara = "D2";
			else
				c.Mascara = campoConsulta.Mascara;
			c.PosicaoColuna = campoConsulta.PosicaoColuna;
			c.Tamanho = campoConsulta.Tamanho;
			c.Valor = campoConsulta.Valor;
			c.Visivel = campoConsulta.Visivel;
			c.Tipo = campoConsulta.Tipo;
			c.Alias = campoConsulta.Alias;
			c.FlagFiltro = campoConsulta.FlagFiltro;
			c.FlagSelecionadoPesquisaUnificada = campoConsulta.FlagSelecionadoPesquisaUnificada;
			c.CampoDescricaoPesquisa = campoConsulta.CampoDescricaoPesquisa;
			return c;
		}
	}

	public class ParametroConsultaDto
	{
		/// <summary>
		/// Starts all three collections empty, so a DTO built directly never has null collections.
		/// </summary>
		public ParametroConsultaDto()
		{
			ValoresSelecionados = new List<string>();
			OpcoesTipoComplexo = new Dictionary<string, string>();
			Condicoes = new Dictionary<string, string>();
		}
		public string IdParametro { get; set; }
		public string NomeParametro { get; set; }
		public string Label { get; set; }
		public TipoParametroEnum TipoParametro { get; set; }
		public TipoComplexoParametroEnum TipoComplexoParametro { get; set; }
		public string NomeTipoParametro { get; set; }
		public bool EhBetween { get; set; }
		public string Valor1 { get; set; }
		public string Valor2 { get; set; }
		public string Html { get; set; }
		public string ValorCondicao { get; set; }
		public Dictionary<string, string> Condicoes { get; set; }
		public Dictionary<string, string> OpcoesTipoComplexo { get; set; }
		public List<string> ValoresSelecionados { get; set; }

		/// <summary>
		/// Leaves NomeTipoParametro and OpcoesTipoComplexo unset, so OpcoesTipoComplexo keeps the
		/// empty dictionary from the constructor. Condicoes and ValoresSelecionados take the
		/// parameter's values in place of the constructor's empty collections.
		/// </summary>
		public static ParametroConsultaDto GetDto(ParametroConsulta parametro)
		{
			return new ParametroConsultaDto()
			{
				IdParametro = parametro.IdParametro,
				NomeParametro = parametro.NomeParametro,
				Label = parametro.Label,
				TipoParametro = parametro.TipoParametro,
				TipoComplexoParametro = parametro.TipoComplexo,
				EhBetween = parametro.EhBetween,
				Valor1 = parametro.Valor1,
				Valor2 = parametro.Valor2,
				Condicoes = parametro.GetCondicoes(),
				ValorCondicao = parametro.ValorCondicao,
				ValoresSelecionados = parametro.ValoresSelecionados,
				Html = parametro.ToHtml()
			};
		}
	}

}
