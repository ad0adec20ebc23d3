/*
 * Holds the fields every permission entry shares: identity, display texts, a registered default,
 * the value read back from storage, and the two enum kinds that tell how the entry is typed and
 * used.
 */
using System.Web;

namespace FrameworkMVC.Classes
{
    public class PermissaoBase
    {
        // ReSharper disable once InconsistentNaming
        private int _IdPermissaoPk;

        public int IdPermissaoPk
        {
            get { return _IdPermissaoPk; }
            set { _IdPermissaoPk = value; }
        }

        // ReSharper disable once InconsistentNaming
        private string _Nome;
        public string Nome
        {
            get { return _Nome; }
            set { _Nome = value; }
        }

        // ReSharper disable once InconsistentNaming
        private string _Descricao;
        public string Descricao
        {
            get { return _Descricao; }
            set { _Descricao = value; }
        }

        // ReSharper disable once InconsistentNaming
        private string _Help;
        public string Help
        {
            get { return _Help; }
            set { _Help = value; }
        }

        // ReSharper disable once InconsistentNaming
        private object _ValorPadrao;
        /// <summary>
        /// Typed as object because the Add methods in AcessoPrograma box a bool, int, double,
        /// DateTime or string default into it.
        /// </summary>
        public object ValorPadrao
        {
            get { return _ValorPadrao; }
            set { _ValorPadrao = value; }
        }

        // ReSharper disable once InconsistentNaming
        private object _ValorBanco;
        /// <summary>
        /// The GetValoresBanco methods fill this with the stored value, or with the default when
        /// nothing is stored, so its runtime type can differ from ValorPadrao's.
        /// </summary>
        public object ValorBanco
        {
            get { return _ValorBanco; }
            set { _ValorBanco = value; }
        }

        // ReSharper disable once InconsistentNaming
        private EnumTipoPermissao _TipoPermissao;
        public EnumTipoPermissao TipoPermissao
        {
            get { return _TipoPermissao; }
            set { _TipoPermissao = value; }
        }

        // ReSharper disable once InconsistentNaming
        private EnumTipoPropriedade _Tipo;
        public EnumTipoPropriedade Tipo
        {
            get { return _Tipo; }
            set { _Tipo = value; }
        }

        // ReSharper disable once InconsistentNaming
        private bool _FlagGravadoBanco;
        /// <summary>
        /// The GetValoresBanco methods set this only when the stored map holds a key equal to Nome.
        /// It separates stored values from defaults even when the two are equal.
        /// </summary>
        public bool FlagGravadoBanco
        {
            get { return _FlagGravadoBanco; }
            set { _FlagGravadoBanco = value; }
        }
    }
}
