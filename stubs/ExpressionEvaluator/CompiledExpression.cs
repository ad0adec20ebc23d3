// Stand-in for the ExpressionEvaluator library's CompiledExpression<T>: a C# expression over named values, evaluated by DynamicExpresso.
using System;
using DynamicExpresso;

namespace ExpressionEvaluator
{
    public class CompiledExpression<TResult>
    {
        readonly Interpreter interpretador = new Interpreter();
        readonly string texto;
        Lambda expressao;
        Func<TResult> compilada;

        public CompiledExpression(string expression)
        {
            texto = expression;
        }

        // The value is reachable in the expression by its name, members included.
        public void RegisterType(string key, object type)
        {
            interpretador.SetVariable(key, type);
        }

        public void Parse()
        {
            expressao = interpretador.Parse(texto, typeof(TResult));
        }

        public void Compile()
        {
            if (expressao == null) Parse();
            var lambda = expressao;
            compilada = () => (TResult)lambda.Invoke();
        }

        public TResult Eval()
        {
            if (compilada == null) Compile();
            return compilada();
        }
    }
}
