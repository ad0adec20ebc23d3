/*
 * Base exception for the framework that can carry Enterprise Library validation results and a
 * captured stack frame. The null-check helper and the (message, target, tag) constructor each put
 * one ValidationResult into a result set and throw an instance holding it. In both, the tag
 * argument becomes that result's Key. GetDetailsAsJson turns the held results into an anonymous
 * object for serialization, and the subclasses capture their own frames.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace FrameworkMVC.Code
{
    public class IxviniaWebException : Exception
    {
        internal readonly ValidationResults _validationResults;
        public StackFrame StackFrame;

        public IxviniaWebException(string message) : base(message)
        {
        }

        public IxviniaWebException(string message, StackFrame stackFrame) : base(message)
        {
            StackFrame = stackFrame;
        }

        /// <summary>
        /// This constructor never returns normally. It throws a separate instance built from a
        /// one-entry result set, so callers catch that instance and not the one under construction.
        /// </summary>
        public IxviniaWebException(string mensagem, object target, string tag) : base(mensagem)
        {
            ValidationResults validationResults = new ValidationResults();
            ValidationResult validationResult = new ValidationResult(mensagem, target, tag, null, null);

            validationResults.AddResult(validationResult);

            IxviniaWebException exceptionDetail = new IxviniaWebException(mensagem, validationResults);

            throw exceptionDetail;
        }

        public IxviniaWebException(string message, ValidationResults validationResults) : base(message)
        {
            _validationResults = validationResults;
        }

        public static void LancarSeNulo(object valor, string mensagem, object target = null, string tag = "")
        {
            if (valor == null)
            {
                ValidationResults listaErros = new ValidationResults();
                ValidationResult erroValidacao = new ValidationResult(mensagem, target: target, key: tag, tag: null,
                    validator: null);

                listaErros.AddResult(erroValidacao);

                IxviniaWebException excecao = new IxviniaWebException(mensagem, listaErros);
                // Frame 1 is the method that called LancarSeNulo, not LancarSeNulo itself.
                excecao.StackFrame = new StackFrame(1, true);

                throw excecao;
            }
        }

        /// <summary>
        /// Same check for a typed value; the recorded stack frame is this method's.
        /// </summary>
        public static void LancarSeNulo<T>(T valor, string mensagem, object target = null, string tag = "")
        {
            LancarSeNulo((object)valor, mensagem, target, tag);
        }

        public object GetDetailsAsJson()
        {
            // Returns null when there are no results. Otherwise each result becomes its target's
            // type name (empty if it has no target), its message and its key; for example, a
            // string target gives a Target of "String".
            if (_validationResults == null || _validationResults.Count == 0) return null;

            var message = new
            {
                detail = _validationResults.Select(x =>
                    new
                    {
                        Target = x.Target != null ? x.Target.GetType().Name.ToString() : "",
                        x.Message,
                        x.Key
                    })
            };
            return message;
        }
    }
}
