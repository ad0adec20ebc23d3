/*
 * Lets JavaScriptSerializer return a DynamicJsonObject when a JSON object is read as type object,
 * and turns such an object back into a plain dictionary when serializing. DynamicJsonObject
 * answers member access and string-index access from the wrapped dictionary. It wraps nested
 * dictionaries and ArrayLists on each read and returns null instead of throwing for keys that are
 * missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Code
{
    /// <summary>
    /// Converte os objetos JSON lidos pelo JavaScriptSerializer em DynamicJsonObject, para leitura
    /// com dynamic (obj.Campo) ou pelo dicionário (obj.Dictionary).
    /// </summary>
    public class DynamicJsonConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // Any other requested type gets null, since SupportedTypes lists only object.
            return type == typeof(object) ? new DynamicJsonObject(dictionary) : null;
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var dynamicJsonObject = obj as DynamicJsonObject;
            // Copied into a new dictionary so the serializer's output does not share the wrapped
            // instance; anything other than a DynamicJsonObject serializes as an empty object.
            return dynamicJsonObject != null ? new Dictionary<string, object>(dynamicJsonObject.Dictionary) : new Dictionary<string, object>();
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get { return new ReadOnlyCollection<Type>(new List<Type>(new[] { typeof(object) })); }
        }

        /// <summary>
        /// Objeto JSON dinâmico. O dicionário guarda os valores como lidos (objetos internos como
        /// Dictionary&lt;string, object&gt;, listas como ArrayList); pelo acesso dinâmico os objetos
        /// internos também vêm como DynamicJsonObject.
        /// </summary>
        public class DynamicJsonObject : DynamicObject
        {
            private readonly IDictionary<string, object> _dictionary;

            public DynamicJsonObject(IDictionary<string, object> dictionary)
            {
                _dictionary = dictionary;
            }

            public IDictionary<string, object> Dictionary
            {
                get { return _dictionary; }
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                // A missing key still reports success with a null result, so obj.Inexistente gives
                // null instead of a RuntimeBinderException.
                if (!_dictionary.TryGetValue(binder.Name, out result))
                {
                    result = null;
                    return true;
                }

                result = Converter(result);
                return true;
            }

            public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
            {
                object valor;
                // Looks up only a single string index: obj["Campo"] works, while obj[0] or
                // obj["a", "b"] give null.
                result = indexes.Length == 1 && indexes[0] is string && _dictionary.TryGetValue((string)indexes[0], out valor) ? Converter(valor) : null;
                return true;
            }

            public override IEnumerable<string> GetDynamicMemberNames()
            {
                // Exposes the dictionary keys to callers that enumerate the dynamic members.
                return _dictionary.Keys;
            }

            private static object Converter(object valor)
            {
                var dictionary = valor as IDictionary<string, object>;
                if (dictionary != null)
                    return new DynamicJsonObject(dictionary);

                var lista = valor as ArrayList;
                // Each read builds a new List<object>, so changes to the returned list never reach
                // the stored ArrayList.
                if (lista != null)
                    return lista.Cast<object>().Select(Converter).ToList();

                return valor;
            }
        }
    }
}
