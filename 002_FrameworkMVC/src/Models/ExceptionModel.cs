/*
 * Holds four strings about an error: the exception, message, method and stack trace. It has no
 * logic of its own. Each property reads and writes only its own backing field, and all four are
 * null until assigned.
 */
using System;
using System.Web;

namespace FrameworkMVC.Models
{

    public class ExceptionModel
    {
        private string _exception;
        private string _mensagem;
        private string _metodo;
        private string _stackTrace;

        public string Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        public string Mensagem
        {
            get { return _mensagem; }
            set { _mensagem = value; }
        }

        public string Metodo
        {
            get { return _metodo; }
            set { _metodo = value; }
        }

        public string StackTrace
        {
            get { return _stackTrace; }
            set { _stackTrace = value; }
        }
    }
}
