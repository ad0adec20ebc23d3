using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Code
{
    /// <summary>
    /// Substitui o JsonValueProviderFactory do MVC sem o limite de tamanho do JSON, pois os
    /// formulários e grids postam JSONs grandes.
    /// </summary>
    public class CustomJsonValueProviderFactory : ValueProviderFactory
    {
        public override IValueProvider GetValueProvider(ControllerContext controllerContext)
        {
            if (controllerContext == null)
                throw new ArgumentNullException("controllerContext");

            var request = controllerContext.HttpContext.Request;
            if (request.ContentType == null || !request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                return null;

            string corpo;
            // the stream stays open and is read from the start: a child action of the same request reads it again
            request.InputStream.Position = 0;
            using (var reader = new StreamReader(request.InputStream, System.Text.Encoding.UTF8, true, 1024, true))
                corpo = reader.ReadToEnd();

            if (string.IsNullOrEmpty(corpo))
                return null;

            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 };
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            AdicionarValor(valores, string.Empty, serializer.DeserializeObject(corpo));

            return new DictionaryValueProvider<object>(valores, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Achata o JSON nos nomes que o model binder procura: "objeto.propriedade" e "lista[0]".
        /// </summary>
        private static void AdicionarValor(Dictionary<string, object> valores, string prefixo, object valor)
        {
            var dicionario = valor as IDictionary<string, object>;
            if (dicionario != null)
            {
                foreach (var item in dicionario)
                    AdicionarValor(valores, string.IsNullOrEmpty(prefixo) ? item.Key : prefixo + "." + item.Key, item.Value);
                return;
            }

            var lista = valor as IList;
            if (lista != null)
            {
                for (var i = 0; i < lista.Count; i++)
                    AdicionarValor(valores, prefixo + "[" + i.ToString(CultureInfo.InvariantCulture) + "]", lista[i]);
                return;
            }

            valores[prefixo] = valor;
        }
    }
}
