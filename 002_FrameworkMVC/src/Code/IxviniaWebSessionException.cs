/*
 * Session variant of the framework exception that records the frame of the method that raised it;
 * its null-check helper throws the informational variant instead.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace FrameworkMVC.Code
{
    public class IxviniaWebSessionException : IxviniaWebException
    {
        public IxviniaWebSessionException(string mensagem) : base(mensagem)
        {
            // Frame 1 is whichever method invoked this constructor. The two-argument overload
            // instead takes a frame chosen by its caller.
            StackFrame = new StackFrame(1, true);
        }

        public IxviniaWebSessionException(string mensagem, StackFrame stackFrame) : base(mensagem, stackFrame)
        {
        }

        /// <summary>
        /// Throws a IxviniaWebInfoException, not a session exception, with the caller's frame.
        /// </summary>
        public static void LancarSeNulo(object valor, string mensagem)
        {
            if (valor == null)
            {
                StackFrame stackFrame = new StackFrame(1, true);

                IxviniaWebInfoException excecao = new IxviniaWebInfoException(mensagem, stackFrame);

                throw excecao;
            }
        }
    }
}
