/*
 * Builds button objects on top of ObjetoHtml. The protected constructor gives each instance its
 * own button TipoObjetoHtml. The public constructors then fill in the label, ids, CSS class and
 * column position, either from caller values or from a fixed table keyed by EnumTipoBotao.
 * ClasseCss joins the type's fixed class with any class assigned later, and OnClick attaches a
 * JavaScript command as a click event.
 */
using System;
using FrameworkMVC.Models.Rib;

namespace FrameworkMVC.Classes.ObjetoHtml
{
	public class FwBotao : ObjetoHtml
	{
		/// <summary>
		/// Class fixed by the button type in the typed constructors; the (id, label) constructor
		/// leaves it null, so it then adds nothing visible to ClasseCss.
		/// </summary>
		private string ClasseOriginal { get; set; }

		//Para aplicar classe em tempo de execução
		private string classeCss { get; set; }
		/// <summary>
		/// Reading always prefixes a space and joins both parts, so a Gravar button with "destaque"
		/// assigned yields " btnGravar destaque", and with neither part set it yields two spaces
		/// because null concatenates as empty. Setting replaces only the runtime part, so the
		/// type's class survives any assignment.
		/// </summary>
		public override string ClasseCss
		{
			get
			{
				return " " + this.ClasseOriginal + " " + this.classeCss;
			}
			set
			{
				this.classeCss = value;
			}
		}

		/// <summary>
		/// Each instance gets a fresh TipoObjetoHtml, so the public constructors can change
		/// FlagObjetoSistema on it without touching other buttons. Every public constructor chains
		/// here first, which is why TipoObjetoHtml is never null in their bodies.
		/// </summary>
		protected FwBotao()
		{
			var tipoObjetoHtmlBotao = new TipoObjetoHtml();
			tipoObjetoHtmlBotao.Id = "Botao";
			tipoObjetoHtmlBotao.Descricao = "Botao";
			// The markup is an input of type button even though TagHtml says "button"; its @class
			// token sits after two fixed classes.
			tipoObjetoHtmlBotao.Html = "<input class='btnPadrao update_btn @class' type='button' value='@label' id='@id' style='@estilo'/>";
			tipoObjetoHtmlBotao.TagHtml = "button";
			tipoObjetoHtmlBotao.FlagObjetoSistema = false;
			tipoObjetoHtmlBotao.FlagSuportaCampos = false;
			this.TipoObjetoHtml = tipoObjetoHtmlBotao;
		}

		/// <summary>
		/// Cria um ObjetoHtml do tipo Botao, do tipo de sistema e com ID fixo.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="label"></param>
		/// <param name="tipoBotao"></param>
		public FwBotao(string id, string label, EnumTipoBotao tipoBotao)
			: this()
		{
			this.Label = label;
			// The flag is false only for Submit and true for every other button type.
			this.TipoObjetoHtml.FlagObjetoSistema = tipoBotao == EnumTipoBotao.Submit ? false : true;
			// IdObjeto starts as the caller's id, but each case below overwrites it with a fixed
			// name while IdHtml keeps the caller's id. For example, ("meuBtn", "Ok", Gravar) ends
			// with IdObjeto "BtnGravar" and IdHtml "meuBtn".
			this.IdObjeto = id;
			this.IdHtml = id;
			// Each listed type sets a fixed CSS class, IdObjeto and PosicaoColuna. LocalRender is
			// not set here, unlike in the single-argument constructor, and any unlisted value
			// throws ArgumentOutOfRangeException.
			switch (tipoBotao)
			{
				case EnumTipoBotao.Novo:
					this.ClasseOriginal = "btnNovo";
                    this.IdObjeto = "BtnNovo";
                    this.PosicaoColuna = 0;
					break;
				case EnumTipoBotao.Cancelar:
					this.ClasseOriginal = "btnCancelar";
					this.IdObjeto = "BtnCancelar";
                    this.PosicaoColuna = 4;
					break;
				case EnumTipoBotao.Gravar:
					this.ClasseOriginal = "btnGravar";
					this.IdObjeto = "BtnGravar";
					this.PosicaoColuna = 1;
					break;
				case EnumTipoBotao.Excluir:
                    this.ClasseOriginal = "btnExcluir";
                    this.IdObjeto = "BtnExcluir";
                    this.PosicaoColuna = 2;
					break;
                case EnumTipoBotao.Selecionar:
                    this.ClasseOriginal = "btnSelecionar";
                    this.IdObjeto = "BtnSelecionar";
                    this.PosicaoColuna = 1;
                    break;
				// GravarDuplicar and GravarNovo reuse the btnGravar class, so only IdObjeto and
				// position tell them apart from Gravar.
				case EnumTipoBotao.GravarDuplicar:
                    this.ClasseOriginal = "btnGravar";
                    this.IdObjeto = "BtnGravarDuplicar";
                    this.PosicaoColuna = 2;
					break;
				case EnumTipoBotao.GravarNovo:
					this.ClasseOriginal = "btnGravar";
					this.IdObjeto = "BtnGravarNovo";
                    this.PosicaoColuna = 3;
					break;
				default:
					throw new ArgumentOutOfRangeException("tipoBotao");
			}
		}

		/// <summary>
		/// Cria um ObjetoHtml do tipo Botao, do tipo Normal e com ID diferenciado.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="label"></param>
		public FwBotao(string id, string label)
			: this()
		{
			this.Label = label;
			// ClasseOriginal stays null here, so this button's class comes only from what is later
			// assigned to ClasseCss.
			this.TipoObjetoHtml.FlagObjetoSistema = false;
			this.IdObjeto = id;
			this.IdHtml = id;
		}

		/// <summary>
		/// Cria um ObjetoHtml do tipo Botao, do tipo de sistema e com ID fixo.
		/// </summary>
		/// <param name="tipoBotao"></param>
		public FwBotao(EnumTipoBotao tipoBotao)
			: this()
		{
			this.TipoObjetoHtml.FlagObjetoSistema = (tipoBotao == EnumTipoBotao.Submit ? false : true);
			// Label, both ids, class, render area and column position all come from the type. Novo
			// and Selecionar go to PesquisaRodape with positions 0 and 1. The rest go to
			// CadastroRodape with Gravar at 1, Excluir and GravarDuplicar at 2, GravarNovo at 3
			// and Cancelar at 4.
			switch (tipoBotao)
			{
				case EnumTipoBotao.Novo:
					this.Label = "Novo";
					this.ClasseOriginal = "btnNovo";
					this.IdObjeto = "BtnNovo";
					this.IdHtml = "BtnNovo";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.PesquisaRodape;
                    this.PosicaoColuna = 0;
					break;
				case EnumTipoBotao.Cancelar:
					this.Label = "Cancelar";
					this.ClasseOriginal = "btnCancelar";
					this.IdObjeto = "BtnCancelar";
					this.IdHtml = "BtnCancelar";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.CadastroRodape;
                    this.PosicaoColuna = 4;
					break;
				case EnumTipoBotao.Gravar:
					this.Label = "Gravar";
					this.ClasseOriginal = "btnGravar";
					this.IdObjeto = "BtnGravar";
					this.IdHtml = "BtnGravar";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.CadastroRodape;
					this.PosicaoColuna = 1;
					break;
				case EnumTipoBotao.Excluir:
					this.Label = "Excluir";
					this.ClasseOriginal = "btnExcluir";
					this.IdObjeto = "BtnExcluir";
					this.IdHtml = "BtnExcluir";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.CadastroRodape;
                    this.PosicaoColuna = 2;
					break;
                case EnumTipoBotao.Selecionar:
                    this.Label = "Selecionar";
                    this.ClasseOriginal = "btnSelecionar";
                    this.IdObjeto = "BtnSelecionar";
                    this.IdHtml = "BtnSelecionar";
                    this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.PesquisaRodape;
                    this.PosicaoColuna = 1;
                    break;
				case EnumTipoBotao.GravarDuplicar:
					this.Label = "Gravar e Duplicar";
					this.ClasseOriginal = "btnGravar";
					this.IdObjeto = "BtnGravarDuplicar";
					this.IdHtml = "BtnGravarDuplicar";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.CadastroRodape;
                    this.PosicaoColuna = 2;
					break;
				case EnumTipoBotao.GravarNovo:
					this.Label = "Gravar e Novo";
					this.ClasseOriginal = "btnGravar";
					this.IdObjeto = "BtnGravarNovo";
					this.IdHtml = "BtnGravarNovo";
					this.LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.CadastroRodape;
                    this.PosicaoColuna = 3;
					break;
				default:
					throw new ArgumentOutOfRangeException("tipoBotao");
			}
		}

		/// <summary>
		/// Recebe uma mensagem Javascript ou uma função javascript nativa do sistema para atribuir uma funcionalidade ao botão.
		/// </summary>
		public void OnClick(string comandoJavascript)
		{
			// The command is stored as FuncaoJavascriptSistema on a new parameters object and
			// registered under the "click" event name through AdicionarEvento; each call builds a
			// separate object.
			ParametrosEventosSave parametrosEventosSave = new ParametrosEventosSave();
			parametrosEventosSave.FuncaoJavascriptSistema = comandoJavascript;
			this.AdicionarEvento("click", parametrosEventosSave);
		}
	}
}
