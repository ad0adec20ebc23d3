// Stand-in for DevExpress.Utils and DevExpress.Web option types used by the pivot grid settings.
using System;
using System.Globalization;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public enum FormatType { None, Numeric, DateTime, Custom }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; }

        // FormatString is either a composite format ("{0:n2}") or a plain one ("n2").
        internal string Formatar(object valor)
        {
            if (valor == null || valor == DBNull.Value) return "";
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString))
                return Comum.Tabela.Valor(valor);
            if (FormatString.Contains("{0"))
                return string.Format(CultureInfo.CurrentCulture, FormatString, valor);
            var formatavel = valor as IFormattable;
            return formatavel != null ? formatavel.ToString(FormatString, CultureInfo.CurrentCulture) : valor.ToString();
        }
    }
}

namespace DevExpress.Web
{
    public enum AutoBoolean { False }

    public enum ScrollBarMode { Auto }
}
