/*
 * Wraps a CampoConsultaChave for the model layer as a DTO that carries only its CampoConsulta,
 * converted through CampoConsultaDto.GetDto.
 */
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.Models
{
    public class CampoConsultaChaveDto
    {
        public CampoConsultaDto CampoConsulta { get; set; }

        public static CampoConsultaChaveDto GetDto(CampoConsultaChave campoConsultaChave)
        {
            return new CampoConsultaChaveDto { CampoConsulta = CampoConsultaDto.GetDto(campoConsultaChave.CampoConsulta) };
        }
    }
}
