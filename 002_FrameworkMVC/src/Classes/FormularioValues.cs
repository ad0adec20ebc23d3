/*
 * Holds one record's values as text, keyed by table column without regard to case, and turns them
 * into System.Data.SqlTypes values only when they are read. The setters merge values from
 * CampoValor lists or form DTOs, or replace them all from a detail row's dictionary, where
 * parameter fields take the master's values. The readers look each field up in
 * Formulario.CamposFormulario and convert by its Tipo. SincronizaValorFormularioDto copies the
 * stored text back into a DTO, so values set after the DTO was read reach it again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using FrameworkMVC.Models;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Valores de um registro de um formulário. Os valores ficam como texto (chave = CampoTabela) e
    /// são convertidos para o tipo SQL do campo (SqlString, SqlInt32, SqlDecimal...) ao serem lidos.
    /// </summary>
    public class FormularioValues
    {
        /// <summary>
        /// Case-insensitive keys make "Nome" and "NOME" one entry; values may be null, which reads
        /// as empty.
        /// </summary>
        private readonly Dictionary<string, string> _valoresCampos = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public Formulario Formulario { get; private set; }

        /// <summary>
        /// Valores informados, por CampoTabela.
        /// </summary>
        public Dictionary<string, string> ValoresCampos
        {
            get { return _valoresCampos; }
        }

        public FormularioValues(Formulario formulario)
        {
            Formulario = formulario;
        }

        #region Atribuição de valores

        public void SetValorCampo(CampoValor campoValor)
        {
            // Overwrites any earlier value for the column; a null CampoTabela makes the dictionary
            // throw ArgumentNullException.
            _valoresCampos[campoValor.CampoTabela] = campoValor.ValorCampo;
        }

        public void SetValoresCampos(List<CampoValor> valores)
        {
            if (valores == null)
                return;

            foreach (var campoValor in valores)
                SetValorCampo(campoValor);
        }

        public void SetValoresCampos(FormularioDto formularioDto)
        {
            if (formularioDto == null || formularioDto.ListaCampos == null)
                return;

            foreach (var campoDto in formularioDto.ListaCampos)
                SetValorCampoDto(campoDto.Id, campoDto.CampoTabela, campoDto.Valor);
        }

        public void SetValoresCampos(FormularioTransacaoDto formularioDto)
        {
            if (formularioDto == null || formularioDto.ListaCampos == null)
                return;

            foreach (var campoDto in formularioDto.ListaCampos)
                SetValorCampoDto(campoDto.Id, campoDto.CampoTabela, campoDto.Valor);
        }

        /// <summary>
        /// Valores de um registro de detalhe (chave = CampoTabela ou Id do campo). Os campos
        /// parâmetro recebem o valor do campo de mesmo CampoTabela do formulário master.
        /// </summary>
        public void SetValoresCampos(Dictionary<string, object> valores, FormularioDto formularioMaster)
        {
            // Unlike the other setters, which merge, this one starts from nothing, so columns
            // absent from valores read as empty.
            _valoresCampos.Clear();

            foreach (var valor in valores)
            {
                // A key is tried first as CampoTabela, then as field Id; keys matching neither are
                // dropped. Convert.ToString uses the current culture, so a decimal 1.5 under pt-BR
                // is stored as "1,5", which ConverterValor reads back as 1.5.
                var campo = GetCampo(valor.Key) ?? CamposFormulario().FirstOrDefault(x => string.Equals(x.Id, valor.Key, StringComparison.InvariantCultureIgnoreCase));
                if (campo != null)
                    _valoresCampos[campo.CampoTabela] = valor.Value == null ? null : Convert.ToString(valor.Value);
            }

            if (formularioMaster == null || formularioMaster.ListaCampos == null)
                return;

            // Runs after the row values, so a parameter field takes the master's value even when
            // the row carried one; when the master has no field of that column, the row value
            // stays.
            foreach (var campo in CamposFormulario().Where(x => x.FlagParametro))
            {
                var campoMaster = formularioMaster.ListaCampos.FirstOrDefault(x => string.Equals(x.CampoTabela, campo.CampoTabela, StringComparison.InvariantCultureIgnoreCase));
                if (campoMaster != null)
                    _valoresCampos[campo.CampoTabela] = campoMaster.Valor;
            }
        }

        /// <summary>
        /// Recebe de volta os valores do DTO (que pode ter sido alterado pelos eventos do formulário).
        /// </summary>
        public void SetValoresFormulario(FormularioDto formularioDto)
        {
            SetValoresCampos(formularioDto);
        }

        private void SetValorCampoDto(string id, string campoTabela, string valor)
        {
            // Here Id must match exactly, case included. When no field has it, the DTO's own
            // CampoTabela is used as key, so values of columns the form lacks are still kept.
            var campo = CamposFormulario().FirstOrDefault(x => x.Id == id);
            _valoresCampos[campo != null ? campo.CampoTabela : campoTabela] = valor;
        }

        #endregion

        #region Leitura de valores

        /// <summary>
        /// Valor do campo no tipo SQL do campo; null se o formulário não tem o campo.
        /// </summary>
        public object GetValorCampo(string campoTabela)
        {
            // A plain null means the form has no such field, while a field without a value gives
            // the typed Sql null from ConverterValor.
            var campo = GetCampo(campoTabela);
            if (campo == null)
                return null;

            string valor;
            // When the column was never set, valor stays null and converts as empty.
            _valoresCampos.TryGetValue(campo.CampoTabela, out valor);
            return ConverterValor(campo, valor);
        }

        public Dictionary<CampoFormulario, object> GetListaValoresCampos()
        {
            return CamposFormulario().ToDictionary(campo => campo, campo => GetValorCampo(campo.CampoTabela));
        }

        public Dictionary<CampoFormulario, object> GetListaValoresCamposChave()
        {
            // A form without key fields gives an empty dictionary.
            var camposChave = Formulario.CamposChave == null ? new List<CampoFormulario>() : Formulario.CamposChave.Select(x => x.CampoFormulario).ToList();
            return camposChave.ToDictionary(campo => campo, campo => GetValorCampo(campo.CampoTabela));
        }

        /// <summary>
        /// Monta o DTO do formulário com os valores atuais.
        /// </summary>
        public FormularioDto SetValoresFormularioDto()
        {
            var formularioDto = FormularioDto.GetDto(Formulario);
            SincronizaValorFormularioDto(formularioDto);
            return formularioDto;
        }

        /// <summary>
        /// Copia os valores atuais (por exemplo a chave gerada na inclusão) para os campos do DTO.
        /// </summary>
        public void SincronizaValorFormularioDto(FormularioDto formularioDto)
        {
            foreach (var campoDto in formularioDto.ListaCampos)
            {
                string valor;
                // Only DTO fields with a stored value are overwritten and the rest keep what they
                // had; fields with no CampoTabela are skipped before the lookup, which would throw
                // on a null key.
                if (campoDto.CampoTabela != null && _valoresCampos.TryGetValue(campoDto.CampoTabela, out valor))
                    campoDto.Valor = valor;
            }
        }

        #endregion

        private IEnumerable<CampoFormulario> CamposFormulario()
        {
            // A null field list behaves as a form with no fields, so lookups return null instead
            // of throwing.
            return Formulario.CamposFormulario ?? Enumerable.Empty<CampoFormulario>();
        }

        private CampoFormulario GetCampo(string campoTabela)
        {
            return CamposFormulario().FirstOrDefault(x => string.Equals(x.CampoTabela, campoTabela, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Texto vazio vira nulo (exceto em campos string). Números aceitam "1.234,56" ou "1234.56";
        /// datas seguem a cultura da requisição.
        /// </summary>
        private static object ConverterValor(CampoFormulario campo, string valor)
        {
            var vazio = string.IsNullOrEmpty(valor);
            switch (campo.Tipo)
            {
                case CampoFormulario.TipoBanco.Inteiro:
                    int inteiro;
                    return !vazio && int.TryParse(valor, out inteiro) ? new SqlInt32(inteiro) : SqlInt32.Null;
                case CampoFormulario.TipoBanco.Decimal:
                    // Worked: "1.234,56" has both marks, so the dots go and the comma becomes a
                    // point, giving 1234.56; "12,5" gives 12.5; "1.234" has no comma and is read
                    // as 1.234.
                    var texto = vazio ? valor : valor.Contains(",") && valor.Contains(".") ? valor.Replace(".", string.Empty).Replace(",", ".") : valor.Replace(",", ".");
                    decimal numero;
                    return !vazio && decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out numero) ? new SqlDecimal(numero) : SqlDecimal.Null;
                case CampoFormulario.TipoBanco.DateTime:
                case CampoFormulario.TipoBanco.Date:
                case CampoFormulario.TipoBanco.Time:
                    DateTime data;
                    // Parsed in the current culture. A time-only text gets today's date, and new
                    // SqlDateTime throws for dates before 1753, which are outside its range.
                    return !vazio && DateTime.TryParse(valor, out data) ? new SqlDateTime(data) : SqlDateTime.Null;
                case CampoFormulario.TipoBanco.Boolean:
                    if (vazio) return SqlBoolean.Null;
                    // Accepts true/false in any case, or 1/0; any other text reads as null rather
                    // than failing.
                    if (valor.ToLower() == "true" || valor == "1") return SqlBoolean.True;
                    if (valor.ToLower() == "false" || valor == "0") return SqlBoolean.False;
                    return SqlBoolean.Null;
                case CampoFormulario.TipoBanco.Binario:
                    // Text that is not valid Base64 makes Convert.FromBase64String throw
                    // FormatException.
                    return vazio ? SqlBinary.Null : new SqlBinary(Convert.FromBase64String(valor));
                default:
                    // Text types keep an empty string as an empty SqlString; only a missing value
                    // becomes SqlString.Null.
                    return valor == null ? SqlString.Null : new SqlString(valor);
            }
        }
    }
}
