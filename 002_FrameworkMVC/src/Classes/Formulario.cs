/*
 * Holds one form definition (fields, key fields, HTML objects, events, layout references,
 * validations, triggers and dependencies) and keeps it both editable in memory and round-trippable
 * through XmlSerializer. The working collections are protected IList properties marked XmlIgnore,
 * while the XML reads and writes a parallel set of private List fields through the *Exportacao
 * properties. PrepararDadosExportacao copies the working lists into those fields and walks form
 * dependencies recursively. ImportarDados runs after deserialization: it moves the fields back
 * into the working lists, restores back-references to this form and zeroes numeric ids through
 * LimparIds. Most Add* methods return an existing entry instead of adding a duplicate, and the
 * Adicionar* methods and AddDependencia set ItemSalvo so that the Remover* methods can later drop
 * or hide whatever was not marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Controllers;
using FrameworkMVC.Models;
using FrameworkMVC.Models.Rib;
using Validacao = FrameworkMVC.Classes.ObjetoHtml.Validacao;

namespace FrameworkMVC.Classes
{
	/// <summary>
	/// Serialized as the XML root. Members marked XmlIgnore are not written, so a deserialized
	/// instance keeps the values its parameterless constructor gives them.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute()]
	public class Formulario : ObjetoBase, IFormulario, FrameworkMVC.Classes.ObjetoHtml.IObjetoContainer
	{

		[System.Xml.Serialization.XmlIgnore]
		public virtual Eventos Eventos { get; set; }
		public virtual string Id { get; set; }
		public virtual TipoFormulario TipoFormulario { get; set; }
		public virtual string ComandoSelect { get; set; }
		public virtual string ComandoInsert { get; set; }
		public virtual string ComandoUpdate { get; set; }
		public virtual string ComandoDelete { get; set; }
		public virtual string Titulo { get; set; }
		public virtual string Helper { get; set; }
		[System.Xml.Serialization.XmlIgnore]
		public virtual Layout Layout { get; set; }

		/// <summary>
		/// Defaults to Grid in the constructor.
		/// </summary>
		public virtual EFormaRenderizacaoDados RenderizacaoDados { get; set; }

		public virtual bool ExibirTitulo { get; set; }

		public virtual bool ExibirTituloLista { get; set; }

		public virtual Posicionamento Posicionamento { get; set; }

		public virtual ETipoPesquisa TipoPesquisa { get; set; }


		/// <summary>
		/// Not serialized. A deserialized form always comes back with Unificada from the
		/// constructor, whatever the exported form had.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual EFormaPesquisa FormaPesquisa { get; set; }

		/// <summary>
		/// Not serialized and null by default, so null means the form never chose either value. A
		/// deserialized form always has null here.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual EExibePesquisa? ExibePesquisa { get; set; }


		/// <summary>
		/// Not serialized; the constructor sets it to string.Empty rather than null.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string TabelaLog { get; set; }

		public virtual bool FlagUtilizaTransacao { get; set; }

		/// <summary>
		/// Both flags start as true in the constructor and are serialized, so an imported form
		/// keeps the exported values.
		/// </summary>
		public virtual bool FlagCarregaGridAutomaticamente { get; set; }
		public virtual bool FlagCarregaDetailAutomaticamente { get; set; }

		public virtual string OrdemSelect { get; set; }


		/// <summary>
		/// Snapshot fields read and written by the XML through the *Exportacao properties. The
		/// constructor never initializes them, so they are null until PrepararDadosExportacao or
		/// deserialization fills them. ImportarDados then hands them to the working lists.
		/// </summary>
		private System.Collections.Generic.List<CampoFormulario> _campoFormularios;
		private System.Collections.Generic.List<CampoChave> _camposChave;
		private System.Collections.Generic.List<ObjetoHtml.ObjetoHtml> _objetosHtml;
		private System.Collections.Generic.List<ObjetoHtml.EventoObjeto> _eventosObjeto;
		private System.Collections.Generic.List<ObjetoHtml.ObjetoReferenciado> _arvoreObjetos;
		private System.Collections.Generic.List<ObjetoHtml.Validacao> _validacoes;
		/// <summary>
		/// Working list of fields. Callers outside the class see only copies through
		/// CamposFormulario and change it through the AddCampo family.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<CampoFormulario> ListaCampos { get; set; }
		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<CampoChave> ListaCamposChave { get; set; }
		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<ObjetoHtml.ObjetoHtml> ListaObjetosHtml { get; set; }

		/// <summary>
		/// Commands and master-detail links have no *Exportacao counterpart in this class, so
		/// neither appears in the XML.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<ComandoFormulario> ListaComandosFormulario { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<FormularioMasterDetail> ListaFormulariosMasterDetail { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<ObjetoHtml.EventoObjeto> ListaEventosObjeto { get; set; }


		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<ObjetoHtml.ObjetoReferenciado> ListaArvoreObjetos { get; set; }


		[System.Xml.Serialization.XmlIgnore]
		protected virtual IList<ObjetoHtml.Validacao> ListaValidacao { get; set; }

		/// <summary>
		/// Ids of the forms this one depends on. PrepararDadosExportacao rebuilds it on every call,
		/// and form dependencies survive the XML only in this form, as ids.
		/// </summary>
		public virtual List<string> ListaDependenciasFormulario { get; set; }

		/// <summary>
		/// Fills the snapshot fields for XML and recurses into dependent forms.
		/// listaObjetosExportacao is shared across the whole recursion and is what stops a form
		/// from being processed twice or looping on a cycle.
		/// </summary>
		public virtual void PrepararDadosExportacao(List<ObjetoBase> listaObjetosExportacao)
		{
			ListaDependenciasFormulario = new List<string>();
			// Search fields store the Id of their linked search form, because only the Id goes
			// into the XML. A field without a linked form gets null.
			_campoFormularios = ListaCampos.ToList();
			foreach(CampoFormulario c in _campoFormularios)
			{
				if(c is CampoFormularioPesquisa)
				{
					((CampoFormularioPesquisa)c).IdFormularioPesquisa = ((CampoFormularioPesquisa)c).FormularioPesquisa != null ? ((CampoFormularioPesquisa)c).FormularioPesquisa.Id : null;
				}
			}
			// CamposChave, ObjetosHtml and EventosObjeto already return copies; ToList copies once
			// more, so the snapshots share the element objects with the working lists but not the
			// list instances.
			_camposChave = CamposChave.ToList();
			_objetosHtml = ObjetosHtml.ToList();
			_eventosObjeto = EventosObjeto.ToList();
			// Writes into each child object or field the Id of the form it belongs to.
			// ImportarDados compares that Id with this form's Id and relinks only the children
			// that are its own.
			foreach(ObjetoReferenciado c in ListaArvoreObjetos)
			{
				if(c.ObjetoFilho != null)
				{
					if(c.ObjetoFilho.Formulario != null)
						c.ObjetoFilho.IdFormulario = c.ObjetoFilho.Formulario.Id;
				}
				if(c.CampoFilho != null)
					if(c.CampoFilho.Formulario != null)
						c.CampoFilho.IdFormulario = c.CampoFilho.Formulario.Id;
			}
			_arvoreObjetos = ListaArvoreObjetos.ToList();
			_validacoes = Validacoes.ToList();
			// Each validation's object list is copied into the property that the XML serializes.
			foreach(ObjetoHtml.Validacao c in _validacoes)
			{
				c.ListaValidacaoObjetoExportacao = c.ListaValidacaoObjeto.ToList();
			}
			// Starts as a copy of all dependencies. The loop below removes every dependency of
			// form type, so only Consulta, ComandoServer and any other non-form dependencies stay
			// in the XML.
			ListaDependenciasExportacao = ListaDependencias.ToList();
			// Enumerates a separate copy because the body removes items from
			// ListaDependenciasExportacao; removing from the list being enumerated would throw
			// InvalidOperationException.
			foreach(DependenciaFormulario c in ListaDependenciasExportacao.ToList())
			{

				switch(c.TipoObjetoDependencia)
				{
					case DependenciaFormulario.TipoObjetoEnum.Formulario:
						// The dependent form has not been exported yet. This form is added to the
						// list before recursing, so a dependent that points back at it takes the
						// else branch instead of recursing again. Example: A depends on B and B on
						// A: A adds itself, B finds A already present and only records A's Id. A
						// form with no form dependencies is never added by itself here.
						if(!listaObjetosExportacao.Any(x => x is Formulario && ((Formulario)x).Id == c.FormularioDependente.Id))
						{
							if(!listaObjetosExportacao.Any(x=>x is Formulario && ((Formulario)x).Id == Id))
							{
								listaObjetosExportacao.Add(this);
							}
							c.FormularioDependente.PrepararDadosExportacao(listaObjetosExportacao);
							// The recursive call may already have added the dependent, since it
							// adds itself before handling its own form dependencies, hence this
							// second check.
							if(!listaObjetosExportacao.Any(x => x is Formulario && ((Formulario)x).Id == c.FormularioDependente.Id))
								listaObjetosExportacao.Add(c.FormularioDependente);
							ListaDependenciasExportacao.Remove(c);
							if (!ListaDependenciasFormulario.Any(x => x == c.FormularioDependente.Id))
								ListaDependenciasFormulario.Add(c.FormularioDependente.Id);
						}
						else
						{
							// The dependent is already in the export list: only its Id is recorded
							// and there is no recursion.
							ListaDependenciasExportacao.Remove(c);
							if (!ListaDependenciasFormulario.Any(x => x == c.FormularioDependente.Id))
								ListaDependenciasFormulario.Add(c.FormularioDependente.Id);
							break;
						}
						break;
					// Non-form dependencies prepare their own data and stay in
					// ListaDependenciasExportacao.
					case DependenciaFormulario.TipoObjetoEnum.Consulta:
						c.ConsultaDependente.PrepararDadosExportacao();
						break;
					case DependenciaFormulario.TipoObjetoEnum.ComandoServer:
						c.ComandoServerDependente.PrepararDadosExportacao();
						break;
				}
			}
		}

		/// <summary>
		/// Sets to zero the numeric ids of validations, validation objects and events, including
		/// the events held by child objects and fields of the object tree. The loops change the
		/// shared element objects, so working copies from the getters are enough.
		/// </summary>
		public virtual void LimparIds()
		{
			foreach(Validacao c in Validacoes)
			{
				c.IdSequenciaValidacao = 0;
				foreach(ValidacaoObjeto vobj in c.ValidacoesObjeto)
				{
					vobj.IdSequencia = 0;
				}
			}
			foreach(EventoObjeto c in EventosObjeto)
			{
				c.IdEvento = 0;
			}
			foreach(ObjetoReferenciado c in ListaArvoreObjetos)
			{
				if(c.ObjetoFilho != null)
				{
					foreach(EventoObjeto c1 in c.ObjetoFilho.EventosObjeto)
					{
						c1.IdEvento = 0;
					}
				}
				if(c.CampoFilho != null)
				{
					foreach(EventoObjeto c1 in c.CampoFilho.EventosObjeto)
					{
						c1.IdEvento = 0;
					}
				}
			}
		}
		/// <summary>
		/// Call after XML deserialization has filled the *Exportacao properties. The snapshot lists
		/// become the working lists by reference, not as copies. Every element then gets its
		/// back-reference to this form, tree and dependency ids are zeroed, and LimparIds runs
		/// last. Each snapshot field must be non-null, since the loops enumerate them directly.
		/// </summary>
		public virtual void ImportarDados()
		{
			// From here ListaCampos and CamposFormularioExportacao are the same List instance, so
			// a later change through either one shows in both.
			ListaCampos = _campoFormularios;
			foreach(CampoFormulario c in ListaCampos)
			{
				c.Formulario = this;
			}
			CamposChave = _camposChave;
			foreach(CampoChave c in ListaCamposChave)
			{
				(c.CampoFormulario).Formulario = this;
				// the XML holds a copy of the key's field: the key points at the form's own field of that Id
				c.CampoFormulario = ListaCampos.FirstOrDefault(x => x.Id == c.CampoFormulario.Id) ?? c.CampoFormulario;
			}
			ObjetosHtml = _objetosHtml;
			foreach(ObjetoHtml.ObjetoHtml c in ListaObjetosHtml)
			{
				c.Formulario = this;
			}
			EventosObjeto = _eventosObjeto;
			foreach(EventoObjeto c in ListaEventosObjeto)
			{
				c.FormularioPai = this;
			}
			ArvoreObjetos = _arvoreObjetos;

			// IdReferencia is zeroed on every tree reference. Parent objects always point back at
			// this form, but child objects and fields are relinked only when the Id recorded at
			// export matches this form's Id; others keep what deserialization gave them.
			foreach (ObjetoReferenciado c in ListaArvoreObjetos)
			{
				c.IdReferencia = 0;
				if (c.ObjetoHtmlPai != null)
				{
					c.ObjetoHtmlPai.Formulario = this;
				}

				if(c.ObjetoFilho != null)
				{
					if(c.ObjetoFilho.IdFormulario == Id)
						c.ObjetoFilho.Formulario = this;
				}
				if(c.CampoFilho != null)
					if(c.CampoFilho.IdFormulario == Id)
						c.CampoFilho.Formulario = this;
			}
			Validacoes = _validacoes;
			ListaValidacao = ValidacoesExportacao;

			foreach (Validacao c in ListaValidacao)
			{
				c.Formulario = this;
				// Restores each validation's object list from its serialized copy and points every
				// object back at its validation.
				c.ListaValidacaoObjeto = c.ListaValidacaoObjetoExportacao;
				foreach (ValidacaoObjeto vobj in c.ListaValidacaoObjeto)
				{
					vobj.Validacao = c;
				}
			}

			// Only the dependencies that stayed in the export list come back, so form-type
			// dependencies are absent after import and exist only as ids in
			// ListaDependenciasFormulario.
			ListaDependencias = ListaDependenciasExportacao;
			foreach(DependenciaFormulario c in ListaDependencias)
			{
				c.FormularioPai = this;
				c.IdDependencia = 0;
			}
			// Must run after the working lists are in place, because LimparIds reads them and not
			// the snapshot fields.
			LimparIds();
		}

		/// <summary>
		/// Triggers are serialized straight from the working list. No snapshot step is involved.
		/// </summary>
		[System.Xml.Serialization.XmlElement]
		public virtual List<TriggerFormulario> ListaTriggers { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public virtual IList<DependenciaFormulario> ListaDependencias { get; set; }

		[System.Xml.Serialization.XmlElement]
		public virtual List<DependenciaFormulario> ListaDependenciasExportacao { get; set; }


		/// <summary>
		/// Exposes the snapshot field, not ListaCampos. Reading it before PrepararDadosExportacao
		/// or deserialization gives null.
		/// </summary>
		[System.Xml.Serialization.XmlElement]
		public virtual List<CampoFormulario> CamposFormularioExportacao
		{
			get
			{
				return _campoFormularios;
			}
			set
			{
				_campoFormularios = value;
			}
		}

		[System.Xml.Serialization.XmlElement]
		public virtual List<CampoChave> CamposChaveExportacao
		{
			get
			{
				return _camposChave;
			}
			set
			{
				_camposChave = value;
			}
		}
		[System.Xml.Serialization.XmlElement]
		public virtual List<ObjetoHtml.ObjetoHtml> ObjetosHtmlExportacao
		{
			get
			{
				return _objetosHtml;
			}
			set
			{
				_objetosHtml = value;
			}
		}
		[System.Xml.Serialization.XmlElement]
		public virtual List<ObjetoHtml.EventoObjeto> EventosObjetoExportacao
		{
			get
			{
				return _eventosObjeto;
			}
			set
			{
				_eventosObjeto = value;
			}
		}


		[System.Xml.Serialization.XmlElement]
		public virtual List<ObjetoHtml.ObjetoReferenciado> ArvoreObjetosExportacao
		{
			get
			{
				return _arvoreObjetos;
			}
			set
			{
				_arvoreObjetos = value;
			}
		}

		[System.Xml.Serialization.XmlElement]
		public virtual List<ObjetoHtml.Validacao> ValidacoesExportacao
		{
			get
			{
				return _validacoes;
			}
			set
			{
				_validacoes = value;
			}
		}


		/// <summary>
		/// Read-only, and returns a new list on every call. Adding to the result does not change
		/// the form; use the AddCampo overloads instead.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual List<CampoFormulario> CamposFormulario
		{
			get { return ListaCampos != null ? ListaCampos.ToList() : new List<CampoFormulario>(); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual List<CampoChave> CamposChave
		{
			// The getter returns a copy, while the setter stores the given list itself as the
			// working list. The same pattern holds for the properties below.
			get { return ListaCamposChave != null ? ListaCamposChave.ToList() : new List<CampoChave>(); }
			set { ListaCamposChave = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual List<ObjetoHtml.ObjetoHtml> ObjetosHtml
		{
			get { return ListaObjetosHtml != null ? ListaObjetosHtml.ToList() : new List<ObjetoHtml.ObjetoHtml>(); }
			set { ListaObjetosHtml = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual List<ComandoFormulario> ComandosFormulario
		{
			get { return ListaComandosFormulario != null ? ListaComandosFormulario.ToList() : new List<ComandoFormulario>(); }
			set { ListaComandosFormulario = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual List<EventoObjeto> EventosObjeto
		{
			get { return ListaEventosObjeto != null ? ListaEventosObjeto.ToList() : new List<EventoObjeto>(); }
			set { ListaEventosObjeto = value; }
		}


		[System.Xml.Serialization.XmlIgnore]
		public virtual List<ObjetoReferenciado> ArvoreObjetos
		{
			get { return ListaArvoreObjetos != null ? ListaArvoreObjetos.ToList() : new List<ObjetoReferenciado>(); }
			set { ListaArvoreObjetos = value; }
		}


		[System.Xml.Serialization.XmlIgnore]
		public virtual List<ObjetoHtml.Validacao> Validacoes
		{
			get { return ListaValidacao != null ? ListaValidacao.ToList() : new List<Validacao>(); }
			set { ListaValidacao = value; }
		}


		/// <summary>
		/// Set together with EtapaAtual through SetEtapaFormulario. It is not serialized.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual List<string> EtapasFormulario { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public virtual int EtapaAtual { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public virtual ConfiguracaoAdicionalFormulario ConfiguracaoAdicional { get; set; }




		#region Construtores

		/// <summary>
		/// Creates every working list empty, so the getters and Add methods never meet a null list
		/// on a new form. The snapshot fields stay null.
		/// </summary>
		public Formulario()
		{
			ListaFormulariosMasterDetail = new List<FormularioMasterDetail>();
			ListaCampos = new List<CampoFormulario>();
			ListaCamposChave = new List<CampoChave>();
			ListaObjetosHtml = new List<ObjetoHtml.ObjetoHtml>();
			ListaComandosFormulario = new List<ComandoFormulario>();
			ListaEventosObjeto = new List<EventoObjeto>();
			ListaArvoreObjetos = new List<ObjetoReferenciado>();
			ListaValidacao = new List<ObjetoHtml.Validacao>();
			ListaTriggers = new List<TriggerFormulario>();
			ListaDependencias = new List<DependenciaFormulario>();
			ListaDependenciasExportacao = new List<DependenciaFormulario>();
			
			this.Layout = new Layout();
			// The layout keeps a back-reference to its form.
			this.Layout.Formulario = this;
			this.Posicionamento = new Posicionamento();
			ConfiguracaoAdicional = new ConfiguracaoAdicionalFormulario();

			FormaPesquisa = EFormaPesquisa.Unificada;
			ExibePesquisa = null;
			TabelaLog = string.Empty;
			this.Eventos = new Eventos();
			FlagCarregaGridAutomaticamente = true;
			FlagCarregaDetailAutomaticamente = true;

			EtapasFormulario = new List<string>();
			EtapaAtual = 0;
			ExibirTitulo = true;
			ExibirTituloLista = false;
			RenderizacaoDados = EFormaRenderizacaoDados.Grid;
		}

		#endregion

		#region Metodos

		/// <summary>
		/// A null argument becomes a new empty field. The argument's Formulario is set to this form
		/// even when a field with the same Id already exists, is returned, and the argument is not
		/// added.
		/// </summary>
		public virtual CampoFormulario AddCampo(CampoFormulario campoFormulario)
		{
			if (campoFormulario == null)
				campoFormulario = new CampoFormulario();
			campoFormulario.Formulario = this;
			var campoExistente = ListaCampos.FirstOrDefault(x => x.Id == campoFormulario.Id);
			if (campoExistente != null)
			{
				return campoExistente;
			}
			else
			{
				ListaCampos.Add(campoFormulario);
				return campoFormulario;
			}
		}

		/// <summary>
		/// On an existing Id the found field is returned unchanged; campoTabela and label are
		/// ignored.
		/// </summary>
		public virtual CampoFormulario AddCampo(string id, string campoTabela , string label)
		{
			var campoExistente = ListaCampos.FirstOrDefault(x => x.Id == id);
			if (campoExistente != null)
			{
				return campoExistente;
			}
			else
			{
				var campoFormulario = new CampoFormulario();
				campoFormulario.Formulario = this;
				campoFormulario.Id = id;
				campoFormulario.CampoTabela = campoTabela;
				campoFormulario.Label = label;
				ListaCampos.Add(campoFormulario);
				return campoFormulario;
			}
		}

		/// <summary>
		/// The id doubles as the column name. AddCampo("Nome", "Name") gives CampoTabela "Nome".
		/// </summary>
		public virtual CampoFormulario AddCampo(string id, string label)
		{
			return AddCampo(id,id,label);
		}

		/// <summary>
		/// Copies the template through Clone, then overwrites Id, CampoTabela and Label. A template
		/// shown in the grid puts the copy right after it: GridPosicao 3 gives 4. A null template
		/// gives a plain new field.
		/// </summary>
		public virtual CampoFormulario AddCampoClone(CampoFormulario campoFormulario, string id, string campoTabela, string label)
		{
			
			var campoExistente = ListaCampos.FirstOrDefault(x => x.Id == id);
			if (campoExistente != null)
			{
				return campoExistente;
			}
			else
			{
				var campoNovo = new CampoFormulario();
				if (campoFormulario != null)
				{
					campoNovo = (CampoFormulario)(campoFormulario).Clone();
					if (campoFormulario.ExibeGrid)
					{
						campoNovo.GridPosicao = campoFormulario.GridPosicao + 1;
					}
				}
				
				campoNovo.Formulario = this;
				campoNovo.Id = id;
				campoNovo.CampoTabela = campoTabela;
				campoNovo.Label = label;
				ListaCampos.Add(campoNovo);
				return campoNovo;
			}
		}

		public virtual CampoFormulario AddCampoClone(CampoFormulario campoFormulario, string id, string label)
		{
			return AddCampoClone(campoFormulario, id, id, label);
		}


		/// <summary>
		/// Shared by the AddCampoPesquisa* overloads. Lookup is by Id only, regardless of the
		/// field's type.
		/// </summary>
		protected virtual CampoFormularioPesquisa AddCampoPesquisaBase(string id, string campoTabela, string label)
		{

			var campoExistente = ListaCampos.FirstOrDefault(x => x.Id == id);
			if (campoExistente != null)
			{
				// The cast uses as, so the result is null when the existing field with that Id is
				// a plain CampoFormulario.
				return campoExistente as CampoFormularioPesquisa;
			}
			else
			{
				var campoFormulario = new CampoFormularioPesquisa();
				campoFormulario.Formulario = this;
				campoFormulario.Id = id;
				campoFormulario.CampoTabela = campoTabela;
				campoFormulario.Label = label;
				ListaCampos.Add(campoFormulario);
				return campoFormulario;
			}
		}
		/// <summary>
		/// Unlike the plain AddCampo, this overwrites SelectPesquisa even when the field already
		/// existed.
		/// </summary>
		public virtual CampoFormularioPesquisa AddCampoPesquisaSql(string id, string campoTabela, string label, string selectPesquisa)
		{

			CampoFormularioPesquisa campoFormulario = AddCampoPesquisaBase(id,campoTabela,label);
			campoFormulario.SelectPesquisa = selectPesquisa;
			return campoFormulario;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaSql(string id, string label, string selectPesquisa)
		{
			return AddCampoPesquisaSql(id, id, label,selectPesquisa);
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaSql(string id, string campoTabela, string label, CampoFormulario.TipoCampoHtml tipoCampoHtml, string selectPesquisa)
		{
			var campo =AddCampoPesquisaSql(id, campoTabela, label, selectPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaSql(string id, string label, CampoFormulario.TipoCampoHtml tipoCampoHtml,  string selectPesquisa)
		{
			var campo = AddCampoPesquisaSql(id, id, label, selectPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}


		/// <summary>
		/// Calls AddValorPesquisa for each dictionary pair, also when the field already existed. A
		/// null dictionary throws when the foreach starts.
		/// </summary>
		public virtual CampoFormularioPesquisa AddCampoPesquisaLista(string id, string campoTabela, string label, Dictionary<string, string> listaPesquisa)
		{

			CampoFormularioPesquisa campoFormulario = AddCampoPesquisaBase(id, campoTabela, label);
			foreach(KeyValuePair<string, string> chave in listaPesquisa)
			{
				campoFormulario.AddValorPesquisa(chave.Key, chave.Value);
			}
			return campoFormulario;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaLista(string id, string label, Dictionary<string, string> listaPesquisa)
		{
			return AddCampoPesquisaLista(id, id, label, listaPesquisa);
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaLista(string id, string campoTabela, string label,  CampoFormulario.TipoCampoHtml tipoCampoHtml, Dictionary<string, string> listaPesquisa)
		{
			var campo = AddCampoPesquisaLista(id, campoTabela, label, listaPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisaLista(string id, string label,  CampoFormulario.TipoCampoHtml tipoCampoHtml, Dictionary<string, string> listaPesquisa)
		{
			var campo = AddCampoPesquisaLista(id, id, label, listaPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}


		/// <summary>
		/// Stores only the Id of the search form. The linked Formulario object is not set here.
		/// </summary>
		public virtual CampoFormularioPesquisa AddCampoPesquisa(string id, string campoTabela, string label, string idFormularioPesquisa)
		{

			CampoFormularioPesquisa campoFormulario = AddCampoPesquisaBase(id, campoTabela, label);
			campoFormulario.IdFormularioPesquisa = idFormularioPesquisa;
			return campoFormulario;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisa(string id, string label, string idFormularioPesquisa)
		{
			return AddCampoPesquisa(id, id, label, idFormularioPesquisa);
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisa(string id, string campoTabela, string label, CampoFormulario.TipoCampoHtml tipoCampoHtml, string idFormularioPesquisa)
		{
			var campo = AddCampoPesquisa(id, campoTabela, label, idFormularioPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}

		public virtual CampoFormularioPesquisa AddCampoPesquisa(string id, string label,  CampoFormulario.TipoCampoHtml tipoCampoHtml, string idFormularioPesquisa)
		{
			var campo = AddCampoPesquisa(id, id, label, idFormularioPesquisa);
			campo.CampoHtml = tipoCampoHtml;
			return campo;
		}

		/// <summary>
		/// Throws when the field is null. Keys are unique per field Id; an existing key is returned
		/// with its TipoChaveBanco unchanged, even if tipoChaveCampo differs. The field itself is
		/// not added to ListaCampos.
		/// </summary>
		public virtual CampoChave AddCampoChave(CampoFormulario campoFormulario, CampoChave.TipoChaveCampo tipoChaveCampo)
		{
		    if (campoFormulario == null)
				throw new IxviniaWebException(string.Format("Atenção. O campo Chave especificado para o formulário não existe. Método: AddCampoChave"));
			var campoChaveExistente = ListaCamposChave.FirstOrDefault(x => x.CampoFormulario.Id == campoFormulario.Id);

			if (campoChaveExistente != null) 
				return campoChaveExistente;

			var campoChave = new CampoChave(campoFormulario);
			campoChave.TipoChaveBanco = tipoChaveCampo;
				
			ListaCamposChave.Add(campoChave);

			return campoChave;
		}
		/// <summary>
		/// Same logic as the overload above. It is chosen when the argument's static type is
		/// CampoFormularioPesquisa.
		/// </summary>
		public virtual CampoChave AddCampoChave(CampoFormularioPesquisa campoFormulario, CampoChave.TipoChaveCampo tipoChaveCampo)
		{
			if (campoFormulario == null)
				throw new IxviniaWebException(string.Format("Atenção. O campo Chave especificado para o formulário não existe. Método: AddCampoChave"));
			var campoChaveExistente = ListaCamposChave.FirstOrDefault(x => x.CampoFormulario.Id == campoFormulario.Id);

			if (campoChaveExistente != null)
				return campoChaveExistente;

			var campoChave = new CampoChave(campoFormulario);
			campoChave.TipoChaveBanco = tipoChaveCampo;

			ListaCamposChave.Add(campoChave);

			return campoChave;
		}

		/// <summary>
		/// Deduplicates by CampoTabela instead of Id. Two fields with different Ids but the same
		/// column give back the first one.
		/// </summary>
		public virtual CampoFormulario AddCampoPorCampoTabela(CampoFormulario campoFormulario)
		{
			if (campoFormulario == null)
				campoFormulario = new CampoFormulario();
			campoFormulario.Formulario = this;
			var campoExistente = ListaCampos.FirstOrDefault(x => x.CampoTabela == campoFormulario.CampoTabela);
			if (campoExistente != null)
			{
				return campoExistente;
			}
			else
			{
				ListaCampos.Add(campoFormulario);
				return campoFormulario;
			}
		}

		/// <summary>
		/// Dedupes by the field Id of the given key. It has no null check, so a null key or key
		/// field throws.
		/// </summary>
		public virtual CampoChave AddCampoChave(CampoChave campoChave)
		{

			if(ListaCamposChave.Any(x => x.CampoFormulario.Id == campoChave.CampoFormulario.Id))
			{
				var campoExistente = ListaCamposChave.FirstOrDefault(x => x.CampoFormulario.Id == campoChave.CampoFormulario.Id);
				return campoExistente;
			}
			else
			{
				ListaCamposChave.Add(campoChave);
				return campoChave;
			}

		}

		/// <summary>
		/// A match needs both the same Id and the search-field type. A plain field with the same Id
		/// does not block the add, so both can end up in ListaCampos.
		/// </summary>
		public virtual CampoFormularioPesquisa AddCampoPesquisa(CampoFormularioPesquisa campoFormularioPesquisa)
		{
			if (campoFormularioPesquisa == null)
				campoFormularioPesquisa = new CampoFormularioPesquisa();
			campoFormularioPesquisa.Formulario = this;
			var campoExistente = ListaCampos.FirstOrDefault(x => x.Id == campoFormularioPesquisa.Id && x is CampoFormularioPesquisa);

			if (campoExistente != null)
			{
				return (CampoFormularioPesquisa)campoExistente;
			}
			else
			{
				ListaCampos.Add(campoFormularioPesquisa);
				return campoFormularioPesquisa;
			}
		}

		/// <summary>
		/// Dedupes by IdObjeto. On the first add of a container it walks its Posicionamento rows
		/// and registers nested HTML objects recursively, and nested fields through AddCampo or
		/// AddCampoPesquisa. An existing object is returned without walking its contents.
		/// </summary>
		public virtual ObjetoHtml.ObjetoHtml AddObjetoHtml(ObjetoHtml.ObjetoHtml objetoHtml)
		{
			if (objetoHtml == null)
				objetoHtml = new ObjetoHtml.ObjetoHtml();
			objetoHtml.Formulario = this;
			var objeto = ListaObjetosHtml.FirstOrDefault(x => x.IdObjeto == objetoHtml.IdObjeto);
			if (objeto != null)
				return objeto;
			else
			{
				ListaObjetosHtml.Add(objetoHtml);
				if(objetoHtml is ObjetoHtml.IObjetoContainer)
				{
					foreach(List<object> linha in ((objetoHtml) as ObjetoHtml.IObjetoContainer).Posicionamento.Linhas)
					{
						foreach(object objetoContainer in linha)
						{
							// Compares exact runtime types, not is, so only these two field types
							// take the field path.
							if(objetoContainer.GetType() != typeof(CampoFormulario) && objetoContainer.GetType() != typeof(CampoFormularioPesquisa))
								AddObjetoHtml((ObjetoHtml.ObjetoHtml)objetoContainer);
							else
							{
								if(objetoContainer.GetType() == typeof(CampoFormulario))
									AddCampo((CampoFormulario)objetoContainer);
								else if(objetoContainer.GetType() == typeof(CampoFormularioPesquisa))
									AddCampoPesquisa((CampoFormularioPesquisa)objetoContainer);
							}
						}
					}
				}
				return objetoHtml;
			}
		}


		/// <summary>
		/// Commands are unique by NomeComando; a duplicate name returns the stored command.
		/// </summary>
		public virtual ComandoFormulario AddComandoFormulario(ComandoFormulario comandoFormulario)
		{
			if (comandoFormulario == null)
				comandoFormulario = new ComandoFormulario();

			var comando = ListaComandosFormulario.FirstOrDefault(x => x.NomeComando == comandoFormulario.NomeComando);
			if (comando != null)
				return comando;
			else
			{
				ListaComandosFormulario.Add(comandoFormulario);
				return comandoFormulario;
			}
		}


		public virtual void SetEtapaFormulario(List<string> etapasFormulario, int etapaAtual)
		{
			EtapasFormulario = etapasFormulario;
			EtapaAtual = etapaAtual;
		}

		/// <summary>
		/// IdTrigger counts from 1 while Ordem counts from 0. Example: form Id "Cli" with two
		/// triggers gives IdTrigger "tgCli3" and Ordem 2. Nothing is deduplicated, and every new
		/// trigger starts active.
		/// </summary>
		public virtual TriggerFormulario AddTrigger(string sql, string msg, TriggerFormulario.ETipoAcao tipoAcao, TriggerFormulario.EAcao acao, TriggerFormulario.EMensagem tipoMensagem)
		{
			TriggerFormulario trigger = new TriggerFormulario();
			trigger.Acao = acao;
			trigger.FlagAtiva = true;
			trigger.Formulario = this;
			trigger.IdTrigger = "tg" + Id + Convert.ToString(ListaTriggers.Count + 1);
			trigger.MomentoAcao = tipoAcao;
			trigger.ComandoSql = sql;
			trigger.Ordem = ListaTriggers.Count;
			trigger.TipoMensagem = tipoMensagem;
			trigger.MensagemFormatada = msg;

			ListaTriggers.Add(trigger);
			return trigger;
		}

		/// <summary>
		/// Same as AddTrigger with the message type fixed to Aviso.
		/// </summary>
		public virtual TriggerFormulario AddTriggerAviso(string sql, string msg, TriggerFormulario.ETipoAcao tipoAcao, TriggerFormulario.EAcao acao)
		{
			TriggerFormulario trigger = new TriggerFormulario();
			trigger.Acao = acao;
			trigger.FlagAtiva = true;
			trigger.Formulario = this;
			trigger.IdTrigger = "tg" + Id + Convert.ToString(ListaTriggers.Count + 1);
			trigger.MomentoAcao = tipoAcao;
			trigger.ComandoSql = sql;
			trigger.Ordem = ListaTriggers.Count;
			trigger.TipoMensagem = TriggerFormulario.EMensagem.Aviso;
			trigger.MensagemFormatada = msg;

			ListaTriggers.Add(trigger);
			return trigger;
		}

		/// <summary>
		/// Same as AddTrigger with the message type fixed to Erro.
		/// </summary>
		public virtual TriggerFormulario AddTriggerErro(string sql, string msg, TriggerFormulario.ETipoAcao tipoAcao, TriggerFormulario.EAcao acao)
		{
			TriggerFormulario trigger = new TriggerFormulario();
			trigger.Acao = acao;
			trigger.FlagAtiva = true;
			trigger.Formulario = this;
			trigger.IdTrigger = "tg" + Id + Convert.ToString(ListaTriggers.Count + 1);
			trigger.MomentoAcao = tipoAcao;
			trigger.ComandoSql = sql;
			trigger.Ordem = ListaTriggers.Count;
			trigger.TipoMensagem = TriggerFormulario.EMensagem.Erro;
			trigger.MensagemFormatada = msg;

			ListaTriggers.Add(trigger);
			return trigger;
		}

		/// <summary>
		/// Links a parent form to a detail form. ParametroPai and ParametroDetail are not set by
		/// AddMasterDetail.
		/// </summary>
		public class FormularioMasterDetail
		{
			public virtual Formulario FormularioPai { get; set; }
			public virtual Formulario FormularioDetail { get; set; }

			public virtual string ParametroPai { get; set; }
			public virtual string ParametroDetail { get; set; }

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				FormularioMasterDetail md = obj as FormularioMasterDetail;
				if (md == null) return false;
				// Compares all four members with ==, the same members GetHashCode combines, so
				// equal links hash alike.
				if (md.FormularioPai == FormularioPai && md.FormularioDetail == FormularioDetail && md.ParametroPai == ParametroPai && md.ParametroDetail == ParametroDetail)
					return true;
				else
					return false;

			}

			public override int GetHashCode()
			{
				// Folds each member's hash as h = h * 7 + hash, starting from 13. The arithmetic
				// wraps on overflow in the default unchecked context.
				int hashing=13;
				hashing = hashing * 7 + FormularioPai.GetHashCode();
				hashing = hashing * 7 + FormularioDetail.GetHashCode();
				hashing = hashing * 7 + ParametroPai.GetHashCode();
				hashing = hashing * 7 + ParametroDetail.GetHashCode();
				return hashing;
			}
		}

		public enum EExibePesquisa
		{
			NaoExibir,
			Exibir
		}

		public enum EFormaPesquisa
		{
			Unificada,
			Comum,
			Chave
		}

		public enum EFormaRenderizacaoDados
		{
			Grid,
			Lista
		}

		public enum ELocalRender
		{
			naodefinido,
			PesquisaCabecalho,
			PesquisaConteudo,
			PesquisaRodape,
			CadastroConteudo,
			CadastroRodape
		}

		public enum ETipoChave
		{
			Nenhum,
			Empresa,
			Usuario,
			DataServer,
			DataHoraServer
		}

		public enum ETipoPesquisa
		{
			BancoExterno,
			BancoFramework
		}

		public enum TipoCampo
		{
			Campo,
			Pesquisa
		}

		/// <summary>
		/// Throws on null. The existing entry is found by == on FormularioDetail, and finding it
		/// only reassigns the same detail and this form as parent.
		/// </summary>
		public virtual FormularioMasterDetail AddMasterDetail(Formulario formularioFilho)
		{
			if (formularioFilho == null)
				throw new System.ApplicationException("deve ser informado o parametro formularioFilho Formulario.AddDetail()");
			var detalheExistente = ListaFormulariosMasterDetail.FirstOrDefault(x => x.FormularioDetail == formularioFilho);
			if (detalheExistente != null)
			{
				detalheExistente.FormularioDetail = formularioFilho;
				detalheExistente.FormularioPai = this;
				return detalheExistente;
			}
			else
			{
				var detalhe = new FormularioMasterDetail();
				detalhe.FormularioPai = this;
				detalhe.FormularioDetail = formularioFilho;
				ListaFormulariosMasterDetail.Add(detalhe);
				return detalhe;
			}
		}

		/// <summary>
		/// Walks the rows with 1-based row and column counters, and only fields and HTML objects
		/// advance the column. Example: row 2 holding [fieldA, panelB] gives fieldA (2,1) and
		/// panelB (2,2), each with width 50 if it had none. Every component is marked ItemSalvo and
		/// gets a tree reference whose parent is objetoPai.
		/// </summary>
		public virtual void AdicionarObjetosReferenciados(ObjetoHtml.ObjetoHtml objetoPai, Posicionamento posicionamento)
		{
			int linha = 1;
			foreach (var cLinha in posicionamento.Linhas)
			{
				int coluna = 1;
				
				// Integer share of 100 per component in the row. For example, 3 components give 33
				// each and 7 give 14. An empty row gets no share and its loop does nothing.
				int tamanhoColuna = cLinha.Count > 0 ? Convert.ToInt32(100 / cLinha.Count) : 0;

				foreach (object componente in cLinha)
				{
					if (componente is CampoFormulario)
					{
						(componente as CampoFormulario).PosicaoLinha = linha;
						(componente as CampoFormulario).PosicaoColuna = coluna;
						if ((componente as CampoFormulario).TamanhoColuna == 0)
							(componente as CampoFormulario).TamanhoColuna = tamanhoColuna;
						// An existing reference for the field's Id is only re-parented. Otherwise
						// a new one is added.
						var referencia = ListaArvoreObjetos.FirstOrDefault(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && x.CampoFilho.Id == ((CampoFormulario) componente).Id);
						if (referencia != null)
						{
							(componente as CampoFormulario).ItemSalvo= true;
							referencia.ObjetoHtmlPai = objetoPai;
						}
						else
						{
							(componente as CampoFormulario).ItemSalvo = true;
							var n = new ObjetoReferenciado(this,objetoPai);
							n.SetCampoFormulario((componente as CampoFormulario));
							ListaArvoreObjetos.Add(n);
						}
						coluna++;
					}
					else if (componente is ObjetoHtml.ObjetoHtml)
					{
						// A container's own children are processed first, with the container
						// itself as their parent. Its position is set afterwards.
						if (componente is IObjetoContainer)
						{
							
							if ((componente as IObjetoContainer).Posicionamento != null && (componente as IObjetoContainer).Posicionamento.Linhas.Count > 0)
								AdicionarObjetosReferenciados((componente as ObjetoHtml.ObjetoHtml),
									(componente as IObjetoContainer).Posicionamento);
						}
						(componente as ObjetoHtml.ObjetoHtml).PosicaoLinha = linha;
						(componente as ObjetoHtml.ObjetoHtml).PosicaoColuna = coluna;
						if ((componente as ObjetoHtml.ObjetoHtml).TamanhoColuna == 0)
							(componente as ObjetoHtml.ObjetoHtml).TamanhoColuna = tamanhoColuna;
						var referencia = ListaArvoreObjetos.FirstOrDefault(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && x.ObjetoFilho.IdObjeto == ((ObjetoHtml.ObjetoHtml) componente).IdObjeto);
						if (referencia != null)
						{
							(componente as ObjetoHtml.ObjetoHtml).ItemSalvo = true;
							referencia.ObjetoHtmlPai = objetoPai;
						}
						else
						{
							(componente as ObjetoHtml.ObjetoHtml).ItemSalvo = true;
							var n = new ObjetoReferenciado(this,objetoPai);
							n.SetObjeto((componente as ObjetoHtml.ObjetoHtml));
							ListaArvoreObjetos.Add(n);
						}
						coluna++;
					}
				}
				linha++;
			}
		}
		/// <summary>
		/// An unknown field Id does nothing. An unknown object Id leaves objeto null, so the
		/// reference is stored with no parent object.
		/// </summary>
		public virtual void AdicionarCampoReferenciado(string idObjeto, string idCampo)
		{
			var campo = CamposFormulario.FirstOrDefault(x => x.Id == idCampo);
			var objeto = ObjetosHtml.FirstOrDefault(x => x.IdObjeto == idObjeto);
			if (campo != null)
			{
				var referencia = ListaArvoreObjetos.FirstOrDefault(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && x.CampoFilho.Id == campo.Id);
				if (referencia != null)
				{
					campo.ItemSalvo = true;
					referencia.ObjetoHtmlPai = objeto;
				}
				else
				{
					campo.ItemSalvo = true;
					var n = new ObjetoReferenciado(this,objeto);
					n.SetCampoFormulario(campo);
					ListaArvoreObjetos.Add(n);
				}
			}
		}

		/// <summary>
		/// Drops the tree references whose field has ItemSalvo false. Every field reference must
		/// match a field still in the form, since First throws otherwise, so run this before
		/// RemoverCamposExcluidos.
		/// </summary>
		public virtual void RemoverCamposEnvolvidosNaoSalvos()
		{
			var listaItensNaoSalvos = ListaArvoreObjetos.Where(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario && !CamposFormulario.First(campo => campo.Id == x.CampoFilho.Id).ItemSalvo).ToList();
			
			foreach (var obj in listaItensNaoSalvos)
				ListaArvoreObjetos.Remove(obj);
		}

		/// <summary>
		/// An unknown child Id does nothing. An unknown parent Id stores the reference with a null
		/// parent.
		/// </summary>
		public virtual void AdicionarObjetoEnvolvido(string idObjetoPai, string idObjetoFilho)
		{
			var pai = ObjetosHtml.FirstOrDefault(x => x.IdObjeto == idObjetoPai);
			var filho = ObjetosHtml.FirstOrDefault(x => x.IdObjeto == idObjetoFilho);
			if (filho != null)
			{
				var referencia = ListaArvoreObjetos.FirstOrDefault(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && x.ObjetoFilho.IdObjeto == idObjetoFilho);
				if (referencia != null)
				{
					filho.ItemSalvo = true;
					referencia.ObjetoHtmlPai = pai;
				}
				else
				{
					filho.ItemSalvo = true;
					var n = new ObjetoReferenciado(this,pai);
					n.SetObjeto(filho);
					ListaArvoreObjetos.Add(n);
				}
			}
		}
		

		/// <summary>
		/// Every object reference must match an object still in the form, since First throws
		/// otherwise. Run this before RemoverObjetosNaoSalvos, which removes unsaved objects but
		/// leaves references where they are the child.
		/// </summary>
		public virtual void RemoverObjetosEnvolvidosNaoSalvos()
		{
			var listaItensNaoSalvos = ListaArvoreObjetos.Where(x => x.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml && !ObjetosHtml.First(obj => obj.IdObjeto == x.ObjetoFilho.IdObjeto).ItemSalvo).ToList();

			foreach (var obj in listaItensNaoSalvos)
				ListaArvoreObjetos.Remove(obj);
			
		}
		/// <summary>
		/// For each object not marked ItemSalvo, removes its events and the references that have it
		/// as parent, then the object itself.
		/// </summary>
		public virtual void RemoverObjetosNaoSalvos()
		{
			var listaItensNaoSalvos =ObjetosHtml.Where(x => !x.ItemSalvo).ToList();
			foreach (ObjetoHtml.ObjetoHtml obj in listaItensNaoSalvos)
			{
				// Enumerates a copy because matching events are removed from the same list.
				foreach(EventoObjeto evento in ListaEventosObjeto.ToList())
				{
					if(evento.ObjetoHtml == obj)
					{
						ListaEventosObjeto.Remove(evento);
					}
				}
				var listaRefExcluir = ListaArvoreObjetos.Where(x => x.ObjetoHtmlPai.IdObjeto == obj.IdObjeto).ToList();
				foreach (ObjetoReferenciado objReferenciado in listaRefExcluir)
					ListaArvoreObjetos.Remove(objReferenciado);
				
				ListaObjetosHtml.Remove(obj);
			}
		}

		/// <summary>
		/// Keeps unsaved fields but hides them: position zero, no render location and not visible.
		/// RemoverCamposExcluidos is the variant that deletes them.
		/// </summary>
		public virtual void RemoverCamposNaoSalvos()
		{
			var listaItensNaoSalvos = ListaCampos.Where(x => !x.ItemSalvo).ToList();

			foreach (CampoFormulario obj in listaItensNaoSalvos)
			{
				obj.PosicaoLinha = 0;
				obj.PosicaoColuna = 0;
				obj.LocalRender = ELocalRender.naodefinido;
				obj.Visivel = false;
			}
		}

		public virtual void RemoverDependenciasNaoSalvos()
		{
			var listaItensNaoSalvos = ListaDependencias.Where(x => !x.ItemSalvo).ToList();

			foreach (DependenciaFormulario obj in listaItensNaoSalvos)
			{
				ListaDependencias.Remove(obj);
			}
		}

		/// <summary>
		/// Deletes unsaved fields together with their key entries. Tree references to them are left
		/// for RemoverCamposEnvolvidosNaoSalvos.
		/// </summary>
		public virtual void RemoverCamposExcluidos()
		{
			var listaItensNaoSalvos = ListaCampos.Where(x => !x.ItemSalvo).ToList();

			foreach (CampoFormulario obj in listaItensNaoSalvos)
			{
				var campoChave = ListaCamposChave.FirstOrDefault(x => x.CampoFormulario.Id == obj.Id);
				if(campoChave != null)
				{ 
					ListaCamposChave.Remove(campoChave);
				}
				ListaCampos.Remove(obj);
			}
		}

		/// <summary>
		/// Updates the form-level event with this name, or creates it. The decoding replaces
		/// &amp;amp; first, so double-encoded text is decoded twice: "&amp;amp;lt;" becomes
		/// "&amp;lt;" and then "&lt;". A null function becomes string.Empty.
		/// </summary>
		public virtual EventoObjeto AdicionarEventoDeFormulario(string nomeEvento, ParametrosEventosSave evento )
		{
			var evt = ListaEventosObjeto.FirstOrDefault(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.Formulario && x.NomeEvento == nomeEvento);
			if(evt == null)
            {
				evt = new EventoObjeto(this);
				ListaEventosObjeto.Add(evt);
			}
			evt.SetEventoFormulario();
			evt.ItemSalvo = true;
			evt.NomeEvento = nomeEvento;
			evt.MetodoCliente = evento.FuncaoJavascriptCliente != null ? evento.FuncaoJavascriptCliente.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">") : string.Empty;
			evt.MetodoSistema = evento.FuncaoJavascriptSistema != null ? evento.FuncaoJavascriptSistema.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">") : string.Empty;


			return evt;
		}

		/// <summary>
		/// Copies the client and system methods as they are, without any entity decoding.
		/// </summary>
		public virtual EventoObjeto AdicionarEventoDeFormulario(EventoObjeto evento)
		{
			var evt = ListaEventosObjeto.FirstOrDefault(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.Formulario && x.NomeEvento == evento.NomeEvento);
			if (evt == null)
			{
				evt = new EventoObjeto(this);
				ListaEventosObjeto.Add(evt);
			}
			evt.SetEventoFormulario();
			evt.ItemSalvo = true;
			evt.NomeEvento = evento.NomeEvento;
			evt.MetodoCliente = evento.MetodoCliente;
			evt.MetodoSistema = evento.MetodoSistema;


			return evt;
		}

		public virtual void RemoverEventosNaoSalvos()
		{
			var listaItensNaoSalvos = EventosObjeto.Where(x => !x.ItemSalvo).ToList();

			foreach (EventoObjeto obj in listaItensNaoSalvos)
			{
				ListaEventosObjeto.Remove(obj);
			}
		}


		/// <summary>
		/// When no matching event exists, appends a bare new event with no type, object or name set
		/// here. The caller must fill those in, or the next identical call will not find it and
		/// will add another one.
		/// </summary>
		public virtual EventoObjeto GetEventoDeObjeto(ObjetoHtml.ObjetoHtml objetoHtml, string nomeEvento)
		{
			var evt = ListaEventosObjeto.FirstOrDefault(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.ObjetoHtml && x.ObjetoHtml.IdObjeto == objetoHtml.IdObjeto && x.NomeEvento == nomeEvento);
			if (evt == null)
			{
				evt = new EventoObjeto(this);
				ListaEventosObjeto.Add(evt);
			}
			
			return evt;
		}

		public virtual EventoObjeto GetEventoDeCampo(CampoFormulario campo, string nomeEvento)
		{
			var evt = ListaEventosObjeto.FirstOrDefault(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.CampoFormulario && x.CampoFormulario.Id == campo.Id && x.NomeEvento == nomeEvento);
			if (evt == null)
			{
				evt = new EventoObjeto(this);
				ListaEventosObjeto.Add(evt);
			}

			return evt;
		}

		/// <summary>
		/// Matches an existing validation by IdSequenciaValidacao only when the DTO's value is
		/// nonzero, so 0 always creates a new one. A new validation joins the form's list only
		/// after all fields and objects are filled.
		/// </summary>
		public virtual Validacao AdicionarValidacao(ValidacaoDto validacaoDto)
		{

			var validacao =  Validacoes.FirstOrDefault(x => x.IdSequenciaValidacao == validacaoDto.IdSequenciaValidacao && validacaoDto.IdSequenciaValidacao != 0);
			bool novoItem = false;
			if(validacao == null)
			{
				novoItem = true;
				validacao = new ObjetoHtml.Validacao(this);
			}
			validacao.ItemSalvo = true;
			validacao.FlagAtivaCliente = validacaoDto.FlagAtivaCliente;
			validacao.FlagAtivaSistema = validacaoDto.FlagAtivaSistema;
			validacao.Help = validacaoDto.Help;
			validacao.IdValidacao = validacaoDto.IdValidacao;
			validacao.MetodoValidacao = validacaoDto.MetodoValidacao != null ? validacaoDto.MetodoValidacao.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">") : string.Empty;
            foreach (var vobj in validacaoDto.ListaValidacaoObjeto)
            {
                var validacaoObjeto = ValidacaoObjetoDto.ConvertDtoToDomain(vobj);
                validacao.AddValidacaoObjeto(validacaoObjeto);
            }

			if (novoItem)
				ListaValidacao.Add(validacao);
			return validacao;
		}

		/// <summary>
		/// Matches by IdValidacao. FlagAtivaCliente is copied only onto a new validation; an
		/// existing one keeps its own client flag while every other value is overwritten.
		/// </summary>
		public virtual Validacao AdicionarValidacao(Validacao validacaoNova)
		{

			var validacao = Validacoes.FirstOrDefault(x => x.IdValidacao == validacaoNova.IdValidacao);
			bool novoItem = false;
			if (validacao == null)
			{
				novoItem = true;
				validacao = new ObjetoHtml.Validacao(this);
				validacao.IdValidacao = validacaoNova.IdValidacao;
			}
			validacao.ItemSalvo = true;
			
			if(novoItem){
				validacao.FlagAtivaCliente = validacaoNova.FlagAtivaCliente;
			
			}
				
			validacao.FlagAtivaSistema = validacaoNova.FlagAtivaSistema;
			validacao.Help = validacaoNova.Help;
			validacao.MetodoValidacao = validacaoNova.MetodoValidacao;
			foreach (ValidacaoObjeto vobj in validacaoNova.ListaValidacaoObjeto.ToList())
			{
				var validacaoObjeto = validacao.AddValidacaoObjeto(vobj);
				validacaoObjeto.FlagAtiva = vobj.FlagAtiva;
				validacaoObjeto.NomeEvento = vobj.NomeEvento;
				validacaoObjeto.IdObjeto = vobj.IdObjeto;
			}
			if (novoItem)
				ListaValidacao.Add(validacao);
			return validacao;
		}

		/// <summary>
		/// Removes unsaved validations, then the unsaved objects inside each remaining one.
		/// </summary>
		public virtual void RemoverValidacaoNaoSalva()
		{
			var listaItensNaoSalvos = ListaValidacao.Where(x => !x.ItemSalvo).ToList();

			foreach (Validacao obj in listaItensNaoSalvos)
			{
				ListaValidacao.Remove(obj);
			}

			foreach (var val in ListaValidacao)
			{
					var listaValidacaoObjeto = val.ListaValidacaoObjeto.Where(x => !x.ItemSalvo).ToList();
					foreach (ValidacaoObjeto v in listaValidacaoObjeto)
					{
						val.ListaValidacaoObjeto.Remove(v);
					}
			}
		}

		public virtual void RemoverValidacaoNaoSalvaSomenteSistema()
		{
			// An unsaved validation survives only when it is client-only. FlagAtivaCliente true
			// with FlagAtivaSistema false is kept; every other combination of the two flags is
			// removed.
			var listaItensNaoSalvos = ListaValidacao.Where(x => !x.ItemSalvo && (x.FlagAtivaSistema || !x.FlagAtivaCliente)).ToList();

			foreach (Validacao obj in listaItensNaoSalvos)
			{
				ListaValidacao.Remove(obj);
			}

			foreach (var val in ListaValidacao)
			{
				var listaValidacaoObjeto = val.ListaValidacaoObjeto.Where(x => !x.ItemSalvo).ToList();
				foreach (ValidacaoObjeto v in listaValidacaoObjeto)
				{
					val.ListaValidacaoObjeto.Remove(v);
				}
			}
		}


		/// <summary>
		/// Extra options. Permitting offline grid editing starts off.
		/// </summary>
		public class ConfiguracaoAdicionalFormulario
		{
			public virtual bool FlagPermiteEdicaoGridOffline { get; set; }

			public ConfiguracaoAdicionalFormulario()
			{
				FlagPermiteEdicaoGridOffline = false;
			}
		}
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Needs the exact runtime type Formulario, so an instance of a derived type is never
			// equal, even with the same Id.
			if (obj.GetType() != typeof(Formulario)) return false;
			return Equals((Formulario)obj);
		}

		public virtual bool Equals(Formulario other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Identity is the Id alone, and the static Equals handles null, so two forms with null
			// Id are equal.
			return   Equals(other.Id, Id);
		}

		public override int GetHashCode()
		{
			// Kept consistent with Equals: the hash comes from Id alone, and a null Id gives 0.
			return Id != null ? Id.GetHashCode() : 0;
		}

		#endregion

		/// <summary>
		/// Registers each non-null component that is not one of the two field types as an HTML
		/// object. Fields are not added to ListaCampos here.
		/// </summary>
		public virtual void AddObjetoLinha(object[] colunas)
		{
			foreach (var componente in colunas)
			{
				if (componente != null && componente.GetType() != typeof(CampoFormulario) && componente.GetType() != typeof(CampoFormularioPesquisa))
					AddObjetoHtml((ObjetoHtml.ObjetoHtml)componente);
			}
		}

		/// <summary>
		/// Registers the row's HTML objects first, then appends the row to this form's own
		/// Posicionamento.
		/// </summary>
		public virtual Posicionamento AddLinha(params object[] componentes)
		{
			AddObjetoLinha(componentes);
			return this.Posicionamento.AddLinha(componentes);
		}

		public virtual void AddDependencia(DependenciaFormulario dependencia)
		{
			// Contains uses the dependency's own equality. In both branches it marks the passed
			// instance, which on a match may not be the stored one.
			var jaExistente = ListaDependencias.Contains(dependencia);
			if (jaExistente)
			{ 
				dependencia.ItemSalvo = true; ;
			}
			else
			{
				dependencia.ItemSalvo = true;
				ListaDependencias.Add(dependencia);
			}
		}

		public virtual CampoFormulario GetCampo(string id)
		{
			var campo = ListaCampos.FirstOrDefault(x => x.Id == id);
			// Throws when no field has this Id, instead of returning null.
			if (campo == null)
				throw new IxviniaWebException(string.Format("Atenção. O campo {0} não existe. Método: GetCampo",id));
			return campo;
		}
		/// <summary>
		/// Checks every id before returning anything, so the call either throws for the first
		/// missing id or yields all fields in the order asked. No ids gives an empty array.
		/// </summary>
		public virtual CampoFormulario[] GetCampo(params string[] ids)
		{
			foreach (var id in ids)
			{
				var campo = ListaCampos.FirstOrDefault(x => x.Id == id);
				if (campo == null)
					throw new IxviniaWebException(string.Format("Atenção. O campo {0} não existe. Método: GetCampo", id));
			}
			return ids.Select(id => ListaCampos.FirstOrDefault(x => x.Id == id)).ToArray();
		}
	}
}
