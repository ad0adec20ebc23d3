/*
 * Lets JavaScriptSerializer emit an ExpandoObject as a plain JSON object by copying its member
 * names and values into a dictionary; turning JSON back into an ExpandoObject is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Code
{
    public class ExpandoJSONConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type,
             JavaScriptSerializer serializer)
        {
            throw new NotSupportedException();
        }
        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // ExpandoObject implements IDictionary<string, object>, so this cast exposes its
            // dynamic members as key/value pairs.
            var dict = obj as IDictionary<string, object>;
            foreach (var item in dict)
                result.Add(item.Key, item.Value);
            return result;
        }
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                // Only ExpandoObject is claimed, so the serializer hands no other type to this
                // converter.
                return new ReadOnlyCollection<Type>(new List<Type>(new[] { typeof(ExpandoObject) }));
            }
        }
    }
}
