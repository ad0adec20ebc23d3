/*
 * Holds the identifying fields of a company record, each a virtual property backed by a private
 * field, so a subclass can override any accessor; nothing is validated and FlagAtiva is false
 * until set.
 */
using System.Web;

namespace FrameworkMVC.Classes
{
    public class Empresa 
    {		
		#region Propriedades
		private int _IdEmpresa;
		private string _Nome;
		private string _Titulo;
		private string _ChaveIdentificacao;
		private bool _FlagAtiva;

		public virtual int IdEmpresa {
			get { return _IdEmpresa; }
			set { _IdEmpresa = value; }
		}

		public virtual string Nome {
			get { return _Nome; }
			set { _Nome = value; }
		}

		public virtual string Titulo {
			get { return _Titulo; }
			set { _Titulo = value; }
		}

		public virtual string ChaveIdentificacao {
			get { return _ChaveIdentificacao; }
			set { _ChaveIdentificacao = value; }
		}

		public virtual bool FlagAtiva {
			get { return _FlagAtiva; }
			set { _FlagAtiva = value; }
		}

		#endregion


	}
}
