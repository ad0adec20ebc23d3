/*
 * Holds one named parameter of a server method: its CampoFormulario database type and an untyped
 * value.
 */
namespace FrameworkMVC.Classes.RegraNegocio
{
    public class ParametroMetodo
    {
        public virtual string NomeMetodo { get; set; }
        public virtual string NomeParametro { get; set; }
        public virtual CampoFormulario.TipoBanco TipoCampoBanco { get; set; }
        public virtual object Valor { get; set; }
    }
}
