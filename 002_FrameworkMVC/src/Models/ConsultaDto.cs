/*
 * Turns a ConsultaSimples query definition into a ConsultaDto data object. Plain values are copied
 * across, and each child collection is converted item by item through its own DTO GetDto method.
 * Two fields are worked out rather than copied: FormularioBD records whether the maintenance form
 * is found through ServiceCache, and FormaPesquisa stores the search mode as the name of its enum
 * member.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace FrameworkMVC.Models
{    
    public class ConsultaDto
    {
        public string Id { get; set; }
        public string Titulo { get; set; }
        public string ComandoSelect { get; set; }
        public List<CampoConsultaDto> CamposGrid { get; set; }
        public List<CampoConsultaChaveDto> CamposChave { get; set; }
        public CampoConsultaDto CampoDescricao { get; set; }
        public Dictionary<string, string> MetodosCliente { get; set; }
        public TipoCampoFormulario Tipo { get; set; }

        public Formulario.ETipoPesquisa TipoPesquisa { get; set; }
        public IEnumerable<ObjetoHtmlDto> ListaObjetosHtml { get; set; }
        public IEnumerable<ComponenteHtml> ListaComponentesHtml { get; set; }
        public List<ParametroConsultaDto> ListaParametros { get; set; }

        public string IdFormulario { get; set; }
        public string IdFormularioManutencao { get; set; }
        public bool FormularioBD { get; set; }
        public string OrdemSelect { get; set; }

        public string FormaPesquisa { get; set; }
        public bool FlagCarregaGridAutomaticamente { get; set; }

        /// <summary>
        /// Gives the list properties empty instances so a new object can be filled without null
        /// checks; CampoDescricao and MetodosCliente stay null.
        /// </summary>
        public ConsultaDto()
        {
            CamposGrid = new List<CampoConsultaDto>();
            CamposChave = new List<CampoConsultaChaveDto>();

            ListaObjetosHtml = new List<ObjetoHtmlDto>();
            ListaComponentesHtml = new List<ComponenteHtml>();

            ListaParametros = new List<ParametroConsultaDto>();
        }

        public static ConsultaDto GetDto(Classes.Consulta.ConsultaSimples consulta)
        {            
            ConsultaDto consultaDto = new ConsultaDto();

            consultaDto.Id = consulta.Id;
            consultaDto.Titulo = consulta.Titulo;
            consultaDto.ComandoSelect = consulta.ComandoSelect;
            // A missing description field stays null instead of being passed to
            // CampoConsultaDto.GetDto.
            consultaDto.CampoDescricao = consulta.CampoDescricao != null ? CampoConsultaDto.GetDto(consulta.CampoDescricao) : null;
            consultaDto.TipoPesquisa = consulta.TipoPesquisa;
            // These new lists replace the constructor's empty ones; a null source collection makes
            // Select throw ArgumentNullException.
            consultaDto.CamposGrid = consulta.CamposGrid.Select(campo => CampoConsultaDto.GetDto(campo)).ToList();
            consultaDto.CamposChave = consulta.CamposChave.Select(campo => CampoConsultaChaveDto.GetDto(campo)).ToList();
            consultaDto.ListaParametros = consulta.Parametros.Select(parametro => ParametroConsultaDto.GetDto(parametro)).ToList();

            consultaDto.IdFormulario = consulta.IdFormulario;            
            consultaDto.IdFormularioManutencao = consulta.IdFormularioManutencao;
            // Starts as false and becomes true only in the check below.
            consultaDto.FormularioBD = false;
                        
            consultaDto.FlagCarregaGridAutomaticamente = consulta.FlagCarregaGridAutomaticamente;
            // A null ordering becomes an empty string, so readers of OrdemSelect never get null.
            consultaDto.OrdemSelect = consulta.OrdemSelect ?? String.Empty;

            // The lookup runs only when a maintenance form id is set; otherwise FormularioBD stays
            // false.
            if (!String.IsNullOrEmpty(consulta.IdFormularioManutencao))
            {
                Formulario f = ServiceCache.GetFormulario(consulta.IdFormularioManutencao, true);
                if (f != null)
                    consultaDto.FormularioBD = true;
            }

            // Enum.GetName returns the member's name as text, or null if the value matches no
            // defined member.
            consultaDto.FormaPesquisa = Enum.GetName(typeof(Formulario.EFormaPesquisa), consulta.FormaPesquisa);

            return consultaDto;
        }
    }
}
