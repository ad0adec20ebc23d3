// Stand-in for Microsoft.Practices.EnterpriseLibrary.Validation: the validation result types the project builds and reads.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    public abstract class Validator
    {
    }

    public class ValidationResult
    {
        public ValidationResult(string message, object target, string key, string tag, Validator validator)
        {
            Message = message;
            Target = target;
            Key = key;
            Tag = tag;
            Validator = validator;
        }

        public string Message { get; private set; }
        public object Target { get; private set; }
        public string Key { get; private set; }
        public string Tag { get; private set; }
        public Validator Validator { get; private set; }
    }

    /// <summary>
    /// Enterprise Library's ValidationResults also has IsValid, true when it holds no result; this
    /// stub offers only Count and enumeration.
    /// </summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        readonly List<ValidationResult> resultados = new List<ValidationResult>();

        public void AddResult(ValidationResult validationResult)
        {
            resultados.Add(validationResult);
        }

        public int Count { get { return resultados.Count; } }

        public IEnumerator<ValidationResult> GetEnumerator() { return resultados.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
