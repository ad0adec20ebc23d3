/*
 * Holds an event identifier and a name-to-value parameter map, which starts empty.
 */
using System.Collections.Generic;

namespace FrameworkMVC.Models
{
    public class ParametroEvento
    {
        public string IdEvento { get; set; }
        public Dictionary<string, object> Parametro { get; set; }

        public ParametroEvento()
        {
            this.Parametro = new Dictionary<string, object>();
        }
    }
}
