/*
 * Defines a form command that keeps its SQL text in a StringBuilder and defaults to a select
 * against an external database. It also defines a nested parameter type that points back to the
 * command it belongs to. The parameterless constructor sets every default, and the named
 * constructor runs it first, then sets the name.
 */
using System.Collections.Generic;
using System.Text;

namespace FrameworkMVC.Classes.ComandoServer
{
    public class ComandoFormulario : ComandoBase
    {
        #region SQL -> Variable

        private StringBuilder _sql;

        #endregion

        #region Propiedades
        public StringBuilder Sql { get => _sql; set => _sql = value; }

        #endregion

        #region Construtor
        public ComandoFormulario()
        {
            // Starts with an empty parameter list so parameters can be added without a null check.
            ListaParametros = new List<ParametroBase>();
            TipoComando = TipoComandoEnum.Select;
            TipoPesquisa = Formulario.ETipoPesquisa.BancoExterno;
            OrdemSqlInicial = "";
            Sql = new StringBuilder();
        }


        /// <param name="nomeComando"></param>
        public ComandoFormulario(string nomeComando)
            :this()
        {
            NomeComando = nomeComando;
            // Replaces the builder made by the chained constructor with another empty one.
            Sql = new StringBuilder();
        }
        #endregion

        #region Classe -> ParametroComando
        public class ParametroComando : ParametroBase
        {
            public ParametroComando()
            {
            }

            /// <param name="comandoFormulario"></param>
            /// <param name="nomeParametro"></param>
            public ParametroComando(ComandoFormulario comandoFormulario, string nomeParametro)
                : this()
            {
                // Only stores the owning command; nothing here adds the parameter to that
                // command's ListaParametros.
                ComandoFormulario = comandoFormulario;
                this.NomeParametro = nomeParametro;
            }
            #region Propriedades

            #region ComandoFormulario
            private ComandoFormulario _comandoFormulario;
            public virtual ComandoFormulario ComandoFormulario
            {
                get { return _comandoFormulario; }
                set { _comandoFormulario = value; }
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
