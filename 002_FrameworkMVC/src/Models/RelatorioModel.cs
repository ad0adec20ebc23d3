/*
 * Flattens a report object into a transfer object. It copies the id and title, turns each layout
 * into its own transfer object and sets whether the report is dynamic. The command, parameter,
 * link and rule lists are carried over by reference.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using System.Collections.Generic;
using System.Linq;

namespace FrameworkMVC.Models
{
    public class RelatorioModel
    {
        public class RelatorioDto
        {
            public string Id { get; set; }
            public string Titulo { get; set; }
            public string XmlParametros { get; set; }
            public string XmlRegras { get; set; }
            public string XmlComandos { get; set; }
            public string XmlRelacionamentos { get; set; }
            public bool Dinamico { get; set; }
            public IList<LayoutRelatorioDto> ListaLayoutsRelatorio { get; set; }
            public List<ComandoRelatorio> ListaComandosRelatorio { get; set; }
            public List<ParametroRelatorio> ListaParametrosRelatorio { get; set; }
            public List<RegraRelatorio> ListaRegrasRelatorio { get; set; }
            public List<LigacaoRelatorio> ListaLigacoesRelatorio { get; set; }

            public RelatorioDto()
            {
                this.ListaLayoutsRelatorio = new List<LayoutRelatorioDto>();
                this.ListaComandosRelatorio = new List<ComandoRelatorio>();
                this.ListaParametrosRelatorio = new List<ParametroRelatorio>();
                this.ListaRegrasRelatorio = new List<RegraRelatorio>();
            }

            /// <summary>
            /// Chooses the branch by exact runtime type. Only an instance whose type is exactly
            /// Relatorio counts as static; anything else takes the dynamic branch.
            /// </summary>
            public static RelatorioModel.RelatorioDto GetDto(RelatorioBase relatorio)
            {
                RelatorioModel.RelatorioDto dto = new RelatorioModel.RelatorioDto();
                dto.Id = relatorio.Id;
                dto.Titulo = relatorio.Titulo;
                // GetType() equality does not match subclasses, so a subclass of Relatorio falls
                // through to the else branch.
                if (relatorio.GetType() == typeof(FrameworkMVC.Classes.Relatorio.Relatorio))
                {
                    FrameworkMVC.Classes.Relatorio.Relatorio r = relatorio as FrameworkMVC.Classes.Relatorio.Relatorio;
                    if (r != null)
                        dto.ListaLayoutsRelatorio = r.LayoutsRelatorio.ToList().Select(layout => LayoutRelatorioDto.GetDto(layout)).ToList();
                    dto.Dinamico = false;
                }
                else
                {
                    // If the report is not a RelatorioDinamico, the cast gives null and the layout
                    // list stays empty. Dinamico is still set to true.
                    FrameworkMVC.Classes.Relatorio.RelatorioDinamico r = relatorio as FrameworkMVC.Classes.Relatorio.RelatorioDinamico;
                    if (r != null)
                        dto.ListaLayoutsRelatorio = r.LayoutsRelatorio.ToList().Select(layout => LayoutRelatorioDto.GetDto(layout)).ToList();
                    dto.Dinamico = true;
                }
                // These assignments share the report's own list instances, so later changes
                // through either object show up in both.
                dto.ListaComandosRelatorio = relatorio.ListaComandosRelatorio;
                dto.ListaParametrosRelatorio = relatorio.ListaParametrosRelatorio;
                dto.ListaLigacoesRelatorio = relatorio.ListaLigacoesRelatorio;
                dto.ListaRegrasRelatorio = relatorio.ListaRegrasRelatorio;
                return dto;
            }
        }
    }
}
