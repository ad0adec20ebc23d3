using FrameworkMVC.Classes.ObjetoHtml;
using System.Collections.Generic;
using System.Linq;

namespace FrameworkMVC.Models
{
    public class ValidacaoObjetoModel
    {

    }

    /// <summary>
    /// Data Transfer Object da entidade da classe de Validação
    /// </summary>
    public class ValidacaoDto
    {
        /// <summary>
        /// Inicializa a lista de validações de objeto.
        /// </summary>
        public ValidacaoDto() { this.ListaValidacaoObjeto = new List<ValidacaoObjetoDto>(); }

        /// <summary>
        /// IdSequenciaValidacao is the numeric key; IdValidacao and IdFormulario are text ids
        /// copied from the stored record.
        /// </summary>
        public int IdSequenciaValidacao { get; set; }
        public string IdValidacao { get; set; }
        public string IdFormulario { get; set; }
        public string MetodoValidacao { get; set; }
        public string Help { get; set; }
        public bool FlagAtivaSistema { get; set; }
        public bool FlagAtivaCliente { get; set; }
        public IList<ValidacaoObjetoDto> ListaValidacaoObjeto { get; set; }

        /// <summary>
        /// Converte a classe de domínio para o DTO.
        /// </summary>
        /// <param name="validacao">Classe de domínio Validação</param>
        /// <returns>Retorna o DTO da classe de Validação.</returns>
        public static ValidacaoDto GetDto(Validacao validacao)
        {
            ValidacaoDto ValidacaoDto = new ValidacaoDto();
            ValidacaoDto.IdSequenciaValidacao = validacao.IdSequenciaValidacao;
            ValidacaoDto.IdValidacao = validacao.IdValidacao;
            // Validacao.Formulario must be set, otherwise this line throws instead of leaving
            // IdFormulario empty.
            ValidacaoDto.IdFormulario = validacao.Formulario.Id;
            ValidacaoDto.MetodoValidacao = validacao.MetodoValidacao;
            ValidacaoDto.Help = validacao.Help;
            ValidacaoDto.FlagAtivaSistema = validacao.FlagAtivaSistema;
            ValidacaoDto.FlagAtivaCliente = validacao.FlagAtivaCliente;
            // A null ValidacoesObjeto keeps the empty list from the constructor, so
            // ListaValidacaoObjeto is never null after this copy.
            if (validacao.ValidacoesObjeto != null) ValidacaoDto.ListaValidacaoObjeto = validacao.ValidacoesObjeto.Select(obj => ValidacaoObjetoDto.GetDto(obj)).ToList();

            return ValidacaoDto;
        }
    }

    /// <summary>
    /// Data Transfer Object da entidade da classe de ValidacaoObjeto
    /// </summary>
    public class ValidacaoObjetoDto
    {
        /// <summary>
        /// IdValidacao and IdFormulario here are read through the parent validation, not stored on
        /// this record itself.
        /// </summary>
        public int IdSequencia { get; set; }
        public string IdValidacao { get; set; }
        public string IdFormulario { get; set; }
        public string NomeEvento { get; set; }
        public string IdObjeto { get; set; }
        public bool FlagAtiva { get; set; }

        /// <summary>
        /// Converte a classe de domínio para o DTO.
        /// </summary>
        /// <param name="validacaoObjeto">Classe de domínio ValidacaoObjeto</param>
        /// <returns>Retorna o dto da classe de Validação Objeto.</returns>
        public static ValidacaoObjetoDto GetDto(ValidacaoObjeto validacaoObjeto)
        {
            // A null record yields a null DTO, so lists built from records with null entries keep
            // those entries as null.
            if (validacaoObjeto == null)
                return null;

            return new ValidacaoObjetoDto
            {
                IdSequencia = validacaoObjeto.IdSequencia,
                IdValidacao = validacaoObjeto.Validacao.IdValidacao,
                IdFormulario = validacaoObjeto.Validacao.Formulario.Id,
                NomeEvento = validacaoObjeto.NomeEvento,
                IdObjeto = validacaoObjeto.IdObjeto,
                FlagAtiva = validacaoObjeto.FlagAtiva
            };
        }

        /// <summary>
        /// Converte o DTO para o Domain.
        /// </summary>
        /// <param name="Dto">Classe do DTO.</param>
        /// <returns>Retorna o domain da classe Validação Objeto.</returns>
        public static ValidacaoObjeto ConvertDtoToDomain(ValidacaoObjetoDto Dto)
        {
            // Only event name, object id and flag are copied; IdSequencia and the validation link
            // stay unset and must be filled by the caller before saving.
            return new ValidacaoObjeto
            {
                NomeEvento = Dto.NomeEvento,
                IdObjeto = Dto.IdObjeto,
                FlagAtiva = Dto.FlagAtiva,
            };
        }
    }
}
