/*
 * Validation variant of the framework exception that carries a result set and records where it was
 * raised.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace FrameworkMVC.Code
{
    public class IxviniaWebValidationException : IxviniaWebException
    {
        public IxviniaWebValidationException(string message, ValidationResults validationResults) : base(message,
            validationResults)
        {
            StackFrame = new StackFrame(1, true);
        }

        public static void LancarSeNulo(object valor, string mensagem, object target, string tag)
        {
            if (valor == null)
            {
                ValidationResults listaErros = new ValidationResults();
                // The result gets a fixed text, while mensagem becomes the exception's own
                // message; tag goes into the result's Key.
                ValidationResult erroValidacao = new ValidationResult("Objeto não pode ser nulo", target: target,
                    key: tag, tag: null, validator: null);

                listaErros.AddResult(erroValidacao);

                throw new IxviniaWebValidationException(mensagem, listaErros)
                {
                    StackFrame = new StackFrame(1, true)
                };
            }
        }
    }
}
