using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace CentralSAT
{
    /// <summary>
    /// Turns an ExpandoObject into XML: each member becomes a child element in the order it was
    /// added, nested expandos become nested elements, null members are left out.
    /// </summary>
    public static class DynamicHelper
    {
        public static XElement ConvertToXml(object expando, string nome)
        {
            var elemento = new XElement(nome);
            var membros = expando as IDictionary<string, object>;
            if (membros == null)
                return elemento;
            foreach (var membro in membros)
            {
                if (membro.Value == null)
                    continue;
                if (membro.Value is IDictionary<string, object>)
                    elemento.Add(ConvertToXml(membro.Value, membro.Key));
                else
                    elemento.Add(new XElement(membro.Key, Convert.ToString(membro.Value, CultureInfo.InvariantCulture)));
            }
            return elemento;
        }
    }
}
