using System.Collections.Generic;

namespace FrameworkMVC.Models
{
    /// <summary>
    /// Classe usada para debugar os resultados das Triggers.
    /// </summary>
    public class TriggerResult
    {
        public string IdFormulario { get; set; }
        public string IdTrigger { get; set; }
        public List<string> Mensagens { get; set; }

        /// <summary>
        /// Starting with an empty list means callers can add messages without first checking for
        /// null.
        /// </summary>
        public TriggerResult()
        {
            Mensagens = new List<string>();
        }
    }
}
