/*
 * Builds a SQL condition fragment from one report parameter. GeraStringSql sends Date and DateTime
 * fields to FormataSqlData and every other field to FormataComum. Both paths turn a single-value
 * parameter into a one-entry equality list, then write one predicate per entry and join them with
 * OR inside parentheses. FormataComum leaves numeric text bare and quotes anything else through
 * FormataValorNaoTexto. The parameter's ListaValores is replaced in place, and a null list yields
 * null, meaning no condition.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using System;
using System.Collections.Generic;

namespace FrameworkMVC.Classes.Relatorio.Services
{
    public class GeradorSqlParametro
    {
        /// <summary>
        /// The parameter is read and also changed: the single-value paths overwrite its
        /// ListaValores.
        /// </summary>
        private readonly ParametroRelatorio _parametro;

        public GeradorSqlParametro(ParametroRelatorio parametro)
        {
            _parametro = parametro;
        }

        public string GeraStringSql()
        {
            if (_parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.DateTime || _parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.Date)
            {
                return FormataSqlData();
            }
            return FormataComum();
        }

        private string FormataComum()
        {

            // For the company selection the value is placed after "in" unchanged: field IdEmpresa
            // with value "(1,2)" gives "IdEmpresa in (1,2)".
            if (_parametro.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema && _parametro.ParametroSistema == ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas)
                return string.Format("{0} in {1}", _parametro.CampoReferente, _parametro.Valor);

            if (_parametro.FlagValorUnico)
            {
                // Any list that already exists is discarded, and the single Valor becomes one
                // equality entry.
                _parametro.ListaValores = new List<ParametroRelatorio.CampoValores>();
                _parametro.ListaValores.Add(new ParametroRelatorio.CampoValores()
                {
                    TipoComparacao =  ParametroRelatorio.TipoComparacaoEnum.Igual,
                    Valor1 = _parametro.Valor
                });
            }

            if (_parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.DateTime || _parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.Date || _parametro.ListaValores == null)
                return null;
            
            var sb = new StringBuilder();
            sb.AppendLine(" (");
            int count = 0;
            // Each entry becomes one line of the fragment; count drives the OR prefix below.
            foreach (var valores in _parametro.ListaValores)
            {
                count++;
                string valor1 = Convert.ToString(valores.Valor1);
                string valor2 = Convert.ToString(valores.Valor2);


                if (_parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.String)
                {
                    // Text is quoted and embedded quotes are doubled, so O'Neil becomes 'O''Neil'.
                    // An empty value stays empty so that it turns into Is Null below.
                    if (!string.IsNullOrEmpty(valor1))
                        valor1 = "'" + valor1.Replace("'", "''") + "'";

                    if (!string.IsNullOrEmpty(valor2))
                        valor2 = "'" + valor2.Replace("'", "''") + "'";
                }
                else
                {
                    valor1 = FormataValorNaoTexto(valor1);
                    valor2 = FormataValorNaoTexto(valor2);
                }

                string sql;
                // An empty first value produces Is Null, whatever the comparison type.
                if (string.IsNullOrEmpty(valor1))
                {
                    sql = string.Format("{0} Is Null", _parametro.CampoReferente);
                }
                else if (valores.TipoComparacao == ParametroRelatorio.TipoComparacaoEnum.Between && string.IsNullOrEmpty(valor2))
                {
                    sql = string.Format("{0} >= {1}", _parametro.CampoReferente, valor1);
                }
                else if (valores.TipoComparacao == ParametroRelatorio.TipoComparacaoEnum.Between)
                {
                    sql = string.Format("{0} {1} {2} and {3}", _parametro.CampoReferente,
                                        ParametroRelatorio.GetSinalComparador(ParametroRelatorio.TipoComparacaoEnum.Between),
                                        valor1, valor2);
                }
                else
                {
                    sql = string.Format("{0} {1} {2}", _parametro.CampoReferente, ParametroRelatorio.GetSinalComparador(valores.TipoComparacao), valor1);
                    
                }
                // Only the first predicate has no prefix. Entries 1 and 2 on field X give " (", "X
                // … 1", " OR X … 2", ")" on separate lines.
                if (count > 1)
                    sql = " OR " + sql;
                sb.AppendLine(sql);
                
            }
            sb.AppendLine(")");

            return sb.ToString();
        }

        private static string FormataValorNaoTexto(string valor)
        {
            // Empty input is returned unchanged so the caller can turn it into Is Null.
            if (string.IsNullOrEmpty(valor))
                return valor;

            decimal numero;
            const NumberStyles estilo = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                        NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            // Parsing uses the invariant culture without thousands separators, so "12.5" stays
            // bare while "12,5" fails to parse and is emitted as '12,5'.
            if (decimal.TryParse(valor, estilo, CultureInfo.InvariantCulture, out numero))
                return valor;

            return "'" + valor.Replace("'", "''") + "'";
        }

        private string FormataSqlData()
        {
            if (_parametro.FlagValorUnico)
            {
                // The list is replaced as in FormataComum, but here an empty Valor is stored as
                // null so that it counts as missing below.
                _parametro.ListaValores = new List<ParametroRelatorio.CampoValores>();
                _parametro.ListaValores.Add(new ParametroRelatorio.CampoValores()
                {
                    TipoComparacao =  ParametroRelatorio.TipoComparacaoEnum.Igual,
                    Valor1 = string.IsNullOrEmpty((string)_parametro.Valor) ?  null : _parametro.Valor
                });
            }
            if (_parametro.TipoCampo != ParametroRelatorio.TipoCampoEnum.DateTime && _parametro.TipoCampo != ParametroRelatorio.TipoCampoEnum.Date || _parametro.ListaValores == null)
                return null;

            // When every entry has neither value, a single "(Field Is Null)" is returned. An empty
            // list also lands here, since a count of 0 equals 0.
            if (_parametro.ListaValores.Count(x => x.Valor1 == null && x.Valor2 == null) == _parametro.ListaValores.Count)
            {
                return string.Format("({0} Is Null)", _parametro.CampoReferente);
            }

            var sb = new StringBuilder();
            sb.Append(" (");

            int count = 0;
            // Entries with both values null are skipped, and count only advances for included
            // entries, so the OR prefix stays correct.
            foreach (var valores in _parametro.ListaValores.Where(x => x.Valor1 != null || x.Valor2 != null))
            {
                count++;

                // Values are parsed with Brazilian Portuguese date rules, so text is read in
                // day/month/year order.
                var provider = new CultureInfo("pt-BR").DateTimeFormat;
                    DateTime? val1 = null;
                    DateTime? val2 = null;

                    // Convert.ToString maps null to an empty string, so a missing value leaves the
                    // date null instead of failing to parse.
                    if (!string.IsNullOrEmpty(Convert.ToString(valores.Valor1)))
                        val1 = DateTime.Parse(valores.Valor1.ToString(), provider);
                    if (!string.IsNullOrEmpty(Convert.ToString(valores.Valor2)))
                        val2 = DateTime.Parse(valores.Valor2.ToString(), provider);

                    var valor1String = string.Empty;
                    var valor2String = string.Empty;

                    // Date fields drop the time part; DateTime fields keep it down to seconds. A
                    // missing side is written as NULL.
                    if (_parametro.TipoCampo == ParametroRelatorio.TipoCampoEnum.Date)
                    {
                        valor1String = val1.HasValue ? string.Format("Cast('{0:yyyy/MM/dd}' as DateTime)", val1) : "NULL";
                        valor2String = val2.HasValue ? string.Format("Cast('{0:yyyy/MM/dd}' as DateTime)", val2) : "NULL";
                    }
                    else
                    {
                        valor1String = val1.HasValue ? string.Format("Cast('{0:yyyy/MM/dd HH:mm:ss}' as DateTime)", val1) : "NULL";
                        valor2String = val2.HasValue ? string.Format("Cast('{0:yyyy/MM/dd HH:mm:ss}' as DateTime)", val2) : "NULL";
                    }
                    string sql = string.Empty;

                    // Between with only one bound also accepts rows whose field is null. A start
                    // date alone gives "F >= start Or F Is Null", and an end date alone gives "F
                    // Is Null Or F <= end".
                    if (valores.TipoComparacao == ParametroRelatorio.TipoComparacaoEnum.Between)
                    {
                        if (val1.HasValue && val2.HasValue)
                        {
                            sql = string.Format("{0} {1} {2} and {3}", _parametro.CampoReferente,
                                                ParametroRelatorio.GetSinalComparador(
                                                    ParametroRelatorio.TipoComparacaoEnum.Between), valor1String,
                                                valor2String);
                        }
                        else if (!val1.HasValue && !val2.HasValue)
                        {
                            sql = string.Format("{0} Is Null", _parametro.CampoReferente);
                        }
                        else if (val1.HasValue && !val2.HasValue)
                        {
                            sql = string.Format("{0} >= {1} Or {0} Is Null", _parametro.CampoReferente, valor1String);
                        }
                        else if (!val1.HasValue && val2.HasValue)
                        {
                            sql = string.Format("{0} Is Null Or {0} <= {1}", _parametro.CampoReferente, valor2String);
                        }

                    }
                    else if (valores.Valor1 == null)
                    {
                        sql = string.Format("{0} Is Null", _parametro.CampoReferente);
                    }
                    else
                    {
                        sql = string.Format("{0} {1} {2}", _parametro.CampoReferente,
                                            ParametroRelatorio.GetSinalComparador(valores.TipoComparacao), valor1String);
                    }
                    // Predicates are joined with OR as in FormataComum.
                    if (count > 1)
                        sql = " OR " + sql;
                    sb.AppendLine(sql);
            }
            sb.Append(")");

            return sb.ToString();
        }
    }
}
