using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace CentralSAT.Suporte
{
    /// <summary>
    /// Conversions shared by the SAT library and the program: JSON, database values, texts for
    /// the receipt and the SAT session number.
    /// </summary>
    public static class Funcoes
    {
        private static readonly Random aleatorio = new Random();

        /// <summary>
        /// JSON to an ExpandoObject holding plain CLR values (int, bool, decimal, string); null
        /// or empty text gives null.
        /// </summary>
        public static dynamic DecodeJSON(string json)
        {
            if (String.IsNullOrWhiteSpace(json))
                return null;
            return ParaDinamico(new JavaScriptSerializer().DeserializeObject(json));
        }

        private static object ParaDinamico(object valor)
        {
            var dicionario = valor as IDictionary<string, object>;
            if (dicionario != null)
            {
                IDictionary<string, object> objeto = new ExpandoObject();
                foreach (var item in dicionario)
                    objeto[item.Key] = ParaDinamico(item.Value);
                return objeto;
            }
            var lista = valor as object[];
            if (lista != null)
                return lista.Select(ParaDinamico).ToList();
            return valor;
        }

        public static string EncodeJSON(object objeto)
        {
            return new JavaScriptSerializer().Serialize(objeto);
        }

        public static string GetValueString(this object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return "";
            return Convert.ToString(valor);
        }

        public static int GetValueInt(this object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return 0;
            int resultado;
            if (valor is string)
                return Int32.TryParse((string)valor, out resultado) ? resultado : 0;
            try
            {
                return Convert.ToInt32(valor);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Texts with "." as decimal mark (the SAT XML) are read invariantly, others in the
        /// current culture.
        /// </summary>
        public static decimal GetValueDecimal(this object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return 0;
            var texto = valor as string;
            if (texto == null)
                return Convert.ToDecimal(valor);
            decimal resultado;
            if (!texto.Contains(",") && Decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out resultado))
                return resultado;
            return Decimal.TryParse(texto, NumberStyles.Number, CultureInfo.CurrentCulture, out resultado) ? resultado : 0;
        }

        /// <summary>
        /// Session number for a SAT call: six digits.
        /// </summary>
        public static int RandomNumber()
        {
            lock (aleatorio)
                return aleatorio.Next(100000, 1000000);
        }

        public static string RemoveAcentos(string texto)
        {
            if (String.IsNullOrEmpty(texto))
                return texto;
            var sb = new StringBuilder();
            foreach (char c in texto.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Keeps letters without accents, digits and spaces.
        /// </summary>
        public static string RetirarCaracteresEspeciais(string texto)
        {
            return Regex.Replace(RemoveAcentos(texto ?? ""), "[^A-Za-z0-9 ]", "");
        }

        /// <summary>
        /// A value written with "," as decimal mark, rounded to two places: "1,345" gives "1,35".
        /// </summary>
        public static string formataDinheiro(string valor)
        {
            var ptBR = new CultureInfo("pt-BR");
            decimal numero;
            if (!Decimal.TryParse(valor, NumberStyles.Number, ptBR, out numero))
                numero = 0;
            return Math.Round(numero, 2, MidpointRounding.AwayFromZero).ToString("0.00", ptBR);
        }

        /// <summary>
        /// dEmi "AAAAMMDD" and hEmi "HHMMSS" of the CF-e as "dd/MM/yyyy HH:mm:ss".
        /// </summary>
        public static string formataDataHoraSat(string dEmi, string hEmi)
        {
            DateTime dataHora;
            if (DateTime.TryParseExact(dEmi + hEmi, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dataHora))
                return dataHora.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return dEmi + " " + hEmi;
        }

        public static string FormataCpfCnpj(string documento)
        {
            string digitos = Regex.Replace(documento ?? "", "[^0-9]", "");
            if (digitos.Length == 11)
                return Convert.ToUInt64(digitos).ToString(@"000\.000\.000\-00");
            if (digitos.Length == 14)
                return Convert.ToUInt64(digitos).ToString(@"00\.000\.000\/0000\-00");
            return documento;
        }
    }
}
