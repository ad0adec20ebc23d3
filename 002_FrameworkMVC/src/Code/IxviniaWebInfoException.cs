/*
 * Informational variant of the framework exception that records where it was raised, with a
 * null-check helper that throws it.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace FrameworkMVC.Code
{
    public class IxviniaWebInfoException : IxviniaWebException
    {
        public IxviniaWebInfoException(string mensagem) : base(mensagem)
        {
            StackFrame = new StackFrame(1, true);
        }

        public IxviniaWebInfoException(string mensagem, StackFrame stackFrame) : base(mensagem, stackFrame)
        {
        }

        public static void LancarSeNulo(object valor, string mensagem)
        {
            if (valor == null)
            {
                // The frame is captured here so that it points at the helper's caller; the
                // one-argument constructor would record this method instead.
                StackFrame stackFrame = new StackFrame(1, true);

                IxviniaWebInfoException excecao = new IxviniaWebInfoException(mensagem, stackFrame);

                throw excecao;
            }
        }
    }
}
