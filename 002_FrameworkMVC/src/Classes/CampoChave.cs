using System;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes {
	#region CampoChave

	public class CampoChave {

		#region Propriedades

		/// <summary>CampoFormulario</summary>
		private CampoFormulario _campoFormulario;
		public virtual CampoFormulario CampoFormulario { get { return this._campoFormulario; } set { this._campoFormulario = value; } }
		/// <summary>
		/// Each Set method assigns through the property and returns this, so calls can be chained
		/// during configuration.
		/// </summary>
		public CampoChave SetCampoFormulario(CampoFormulario value) { this.CampoFormulario = value; return this; }

		/// <summary>TipoChaveCampo</summary>
		private TipoChaveCampo _tipoChaveBanco = default(TipoChaveCampo);
		public virtual TipoChaveCampo TipoChaveBanco { get { return this._tipoChaveBanco; } set { this._tipoChaveBanco = value; } }
		public CampoChave SetTipoChaveBanco(TipoChaveCampo value) { this.TipoChaveBanco = value; return this; }

		/// <summary>SelectSequencia</summary>
		private string _selectSequencia = default(String);
		public virtual String SelectSequencia { get { return this._selectSequencia; } set { this._selectSequencia = value; } }
		public CampoChave SetSelectSequencia(String value) { this.SelectSequencia = value; return this; }

		/// <summary>UpdateSequencia</summary>
		private string _updateSequencia = default(String);
		public virtual String UpdateSequencia { get { return this._updateSequencia; } set { this._updateSequencia = value; } }
		public CampoChave SetUpdateSequencia(String value) { this.UpdateSequencia = value; return this; }

		/// <summary>InsertSequencia</summary>
		private string _insertSequencia = default(String);
		public virtual String InsertSequencia { get { return this._insertSequencia; } set { this._insertSequencia = value; } }
		public CampoChave SetInsertSequencia(String value) { this.InsertSequencia = value; return this; }

		/// <summary>ItemSalvo</summary>
		private bool _itemSalvo = default(Boolean);
		public virtual Boolean ItemSalvo { get { return this._itemSalvo; } set { this._itemSalvo = value; } }

		#endregion

		#region Métodos

		#region Equals

		/// <summary>
		/// Two instances count as equal only when they point to the very same CampoFormulario
		/// object. A different object with identical content does not match, and no other property
		/// is compared.
		/// </summary>
		public override bool Equals(Object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			var cast = obj as CampoChave;
			if (cast == null)					return false;
			if (!ReferenceEquals(cast.CampoFormulario, this.CampoFormulario))					return false;
			return true;
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this.CampoFormulario);
		}

		#endregion

		#region CampoChave (Construtor)

		/// <summary>
		/// The protected parameterless constructor and the virtual members let NHibernate create
		/// and proxy instances. Instances built this way keep the field default AutoIncremento (0),
		/// not Simples.
		/// </summary>
		protected CampoChave() { }

		public CampoChave(CampoFormulario campoFormulario) {
			this.CampoFormulario = campoFormulario;
			// Keys built through the public constructor default to Simples, so the field's own
			// value is used on insert until another type is set.
			this.TipoChaveBanco = TipoChaveCampo.Simples;
		}
		#endregion

		#endregion

		#region Subtipos

		#region TipoChaveCampo

		/// <summary>
		/// The XmlSerializer writes these members by name. Renaming a member breaks any XML already
		/// stored that uses the old name.
		/// </summary>
		public enum TipoChaveCampo {
			/// <summary>
			/// Valor que será recuperado é uma sequence que vai fazer incremento no banco no momento do insert.
			/// </summary>
			[XmlEnum]
			AutoIncremento = 0,
			/// <summary>
			/// Valor que será recuperado é uma sequence que vai retornar o ultimo valor + 1 do banco no momento do insert.
			/// </summary>
			[XmlEnum]
			Sequencia = 1,
			/// <summary>
			/// Tipo que vai utilizar o valor do campo que será recuperado no momento do insert.
			/// </summary>
			[XmlEnum]
			Simples = 2,
			/// <summary>
			/// Valor que será recuperado é uma procedure que vai retornar o próximo numero.
			/// </summary>
			[XmlEnum]
			SequenciaProcedure = 3
		}
		#endregion
		#endregion
	}
	#endregion
}
