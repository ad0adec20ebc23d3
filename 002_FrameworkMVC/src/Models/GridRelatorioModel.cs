/*
 * Carries report grid data through the nested GridRelatorioDto, which copies each property of a
 * GridRelatorio one to one. Its constructor starts the field list and pivot configuration as fresh
 * empty objects, so a DTO made with new starts without nulls there.
 */
using System.Collections.Generic;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.Models
{
    public class GridRelatorioModel
    {
        public class GridRelatorioDto
        {
            public int IdSequencia { get ; set ; }
            public ETipoRelatorioCubo TipoRelatorio { get ; set ; }
            public string Titulo { get ; set ; }
            public string IdRelatorio { get ; set ; }
            public string IdLayout { get ; set ; }
            public string Tabela { get ; set ; }
            public string XmlConfiguracao { get ; set ; }
            public string XmlCampos { get ; set ; }
            public List<CampoRelatorio> ListaCampoRelatorio { get ; set ; }
            public ConfiguracaoPivotGrid ConfiguracaoPivotGrid { get ; set ; }
            
            public GridRelatorioDto()
            {
                ListaCampoRelatorio = new List<CampoRelatorio>();
                ConfiguracaoPivotGrid = new ConfiguracaoPivotGrid();
            }

            /// <summary>
            /// The initializer replaces the constructor's defaults, so a null list or configuration
            /// on the source ends up null here. Both are reference types, so the DTO shares those
            /// objects with gridRelatorio and edits through either show in both; a null argument
            /// throws NullReferenceException.
            /// </summary>
            public static GridRelatorioDto GetDto(GridRelatorio gridRelatorio)
            {
                return new GridRelatorioDto
                       {
                           IdSequencia = gridRelatorio.IdSequencia,
                           TipoRelatorio = gridRelatorio.TipoRelatorio,
                           Titulo = gridRelatorio.Titulo,
                           IdRelatorio = gridRelatorio.IdRelatorio,
                           IdLayout = gridRelatorio.IdLayout,
                           Tabela = gridRelatorio.Tabela,
                           XmlConfiguracao = gridRelatorio.XmlConfiguracao,
                           XmlCampos = gridRelatorio.XmlCampos,
                           ListaCampoRelatorio = gridRelatorio.ListaCamposRelatorio,
                           ConfiguracaoPivotGrid = gridRelatorio.ConfiguracaoPivotGrid
                       };
            }
        }
    }
}
