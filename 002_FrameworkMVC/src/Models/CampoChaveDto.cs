/*
 * Copies a CampoChave key field into a plain data object, taking its key type and sequence
 * statements and, when a form field is attached, that field's id and table column names.
 */
using static FrameworkMVC.Classes.CampoChave;

namespace FrameworkMVC.Models
{
    public class CampoChaveDto
    {
        public string IdCampo { get; set; }
        public string CampoTabela { get; set; }
        public string CampoTabelaOriginal { get; set; }
        public TipoChaveCampo TipoChaveBanco { get; set; }
        public string SelectSequencia { get; set; }
        public string UpdateSequencia { get; set; }
        public string InsertSequencia { get; set; }
        /// <summary>
        /// GetDto never sets this, so it stays null until the caller assigns it.
        /// </summary>
        public string Valor { get; set; }

        public static CampoChaveDto GetDto(FrameworkMVC.Classes.CampoChave campoChave)
        {
            CampoChaveDto dto = new CampoChaveDto();
            dto.IdCampo = campoChave.CampoFormulario?.Id;
            // Without an attached form field, IdCampo, CampoTabela and CampoTabelaOriginal all
            // remain null, and the other values are still copied.
            if (campoChave.CampoFormulario != null)
            {
                dto.CampoTabela = campoChave.CampoFormulario.CampoTabela;
                dto.CampoTabelaOriginal = campoChave.CampoFormulario.CampoTabelaOriginal;
            }
            dto.TipoChaveBanco = campoChave.TipoChaveBanco;
            dto.SelectSequencia = campoChave.SelectSequencia;
            dto.UpdateSequencia = campoChave.UpdateSequencia;
            dto.InsertSequencia = campoChave.InsertSequencia;

            return dto;
        }
    }
}
