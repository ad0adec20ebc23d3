/*
 * Marks a concurrency failure and records the stack frame of whichever method constructed it.
 */
using System.Diagnostics;

namespace FrameworkMVC.Code
{
    public class IxviniaWebConcurrencyException : IxviniaWebException
    {

        public IxviniaWebConcurrencyException(string mensagem) : base(mensagem)
        {
            StackFrame = new StackFrame(1, true);
        }
    }
    
}
