using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Code;
using Newtonsoft.Json;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Base dos controllers do framework: exige login (ActionLoginFilter) e converte DataTables
    /// para JSON e listas de registros.
    /// </summary>
    [ActionLoginFilter]
    public class BaseController : Controller
    {
        /// <summary>
        /// Registros da tabela em JSON: um objeto por linha, chave = nome da coluna.
        /// </summary>
        protected string ConvertToJson(DataTable dt)
        {
            return JsonConvert.SerializeObject(GetObjectFromDataTable(dt));
        }

        /// <summary>
        /// Como ConvertToJson(dt), com datas, horas e binários formatados pelo tipo do campo do formulário.
        /// </summary>
        protected string ConvertToJson(DataTable dt, Formulario formulario)
        {
            var campos = formulario.CamposFormulario ?? new List<CampoFormulario>();
            var tipos = campos.Where(x => x.CampoTabela != null).GroupBy(x => x.CampoTabela, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First().Tipo, StringComparer.InvariantCultureIgnoreCase);
            return JsonConvert.SerializeObject(FormatarLinhas(GetObjectFromDataTable(dt), tipos));
        }

        /// <summary>
        /// Como ConvertToJson(dt), com os valores formatados pelo tipo dos campos da consulta.
        /// </summary>
        protected string ConvertToJson(DataTable dt, ConsultaSimples consulta)
        {
            return JsonConvert.SerializeObject(GetObjectFromDataTableFormatado((List<Dictionary<string, object>>)GetObjectFromDataTable(dt), consulta.CamposGrid));
        }

        /// <summary>
        /// Lista de registros (List&lt;Dictionary&lt;string, object&gt;&gt;); DBNull vira null.
        /// </summary>
        protected static object GetObjectFromDataTable(DataTable dt)
        {
            return GetLinhas(dt);
        }

        protected object GetObjectFromDataTableFormatado(List<Dictionary<string, object>> linhas, IList<CampoConsulta> campos)
        {
            var tipos = (campos ?? new List<CampoConsulta>()).Where(x => x.CampoTabela != null).GroupBy(x => x.CampoTabela, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First().Tipo, StringComparer.InvariantCultureIgnoreCase);
            return FormatarLinhas(linhas, tipos);
        }

        private static List<Dictionary<string, object>> GetLinhas(DataTable dt)
        {
            var linhas = new List<Dictionary<string, object>>();
            if (dt == null)
                return linhas;

            foreach (DataRow row in dt.Rows)
            {
                var linha = new Dictionary<string, object>();
                foreach (DataColumn column in dt.Columns)
                    linha[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
                linhas.Add(linha);
            }
            return linhas;
        }

        private static List<Dictionary<string, object>> FormatarLinhas(object linhas, Dictionary<string, CampoFormulario.TipoBanco> tipos)
        {
            var lista = (List<Dictionary<string, object>>)linhas;
            foreach (var linha in lista)
            {
                foreach (var coluna in linha.Keys.ToList())
                {
                    CampoFormulario.TipoBanco tipo;
                    if (!tipos.TryGetValue(coluna, out tipo))
                        tipo = CampoFormulario.TipoBanco.String;
                    linha[coluna] = FormatarValor(linha[coluna], tipo);
                }
            }
            return lista;
        }

        /// <summary>
        /// Datas como dd/MM/yyyy (com a hora quando houver), horas como HH:mm:ss e binários em Base64.
        /// </summary>
        private static object FormatarValor(object valor, CampoFormulario.TipoBanco tipo)
        {
            if (valor is DateTime)
            {
                var data = (DateTime)valor;
                if (tipo == CampoFormulario.TipoBanco.Time)
                    return data.ToString("HH:mm:ss");
                if (tipo == CampoFormulario.TipoBanco.Date || data.TimeOfDay == TimeSpan.Zero)
                    return data.ToString("dd/MM/yyyy");
                return data.ToString("dd/MM/yyyy HH:mm:ss");
            }
            if (valor is TimeSpan)
                return ((TimeSpan)valor).ToString(@"hh\:mm\:ss");
            if (valor is byte[])
                return Convert.ToBase64String((byte[])valor);
            return valor;
        }
    }
}
