using System.Collections.Generic;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Classes.ObjetoHtml;

namespace FrameworkMVC.Mapeamentos
{
    /// <summary>
    /// Mapeamentos dos formulários definidos no banco (fwFormulario e tabelas filhas) e dos tipos de objeto HTML.
    /// As linhas filhas têm chave numérica própria (gerada por increment); tudo é carregado junto com o formulário,
    /// que pode ficar em cache fora da sessão do NHibernate.
    /// </summary>
    public class TipoObjetoHtmlMap : ClassMap<TipoObjetoHtml>
    {
        public TipoObjetoHtmlMap()
        {
            Table("fwTipoObjetoHtml");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdTipoObjetoHtml").GeneratedBy.Assigned();
            Map(x => x.Descricao);
            // The length is above 4000, like the other large text columns, so HTML longer than
            // 4000 characters is not cut off.
            Map(x => x.Html).Length(4001);
            Map(x => x.TagHtml);
            Map(x => x.FlagObjetoSistema);
            Map(x => x.FlagSuportaCampos);
        }
    }

    public class FormularioMap : ClassMap<Formulario>
    {
        public FormularioMap()
        {
            Table("fwFormulario");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdFormulario").GeneratedBy.Assigned();
            Map(x => x.Titulo);
            Map(x => x.Helper);
            Map(x => x.TipoFormulario);
            Map(x => x.TipoPesquisa);
            Map(x => x.RenderizacaoDados);
            Map(x => x.ComandoSelect).Length(4001);
            Map(x => x.ComandoInsert).Length(4001);
            Map(x => x.ComandoUpdate).Length(4001);
            Map(x => x.ComandoDelete).Length(4001);
            Map(x => x.OrdemSelect);
            Map(x => x.ExibirTitulo);
            Map(x => x.ExibirTituloLista);
            Map(x => x.FlagUtilizaTransacao);
            Map(x => x.FlagCarregaGridAutomaticamente);
            Map(x => x.FlagCarregaDetailAutomaticamente);
            // Reveal.Member maps a non-public member by name, so renaming ListaCampos breaks only
            // at startup. Inverse means CampoFormulario.Formulario writes IdFormulario. Ordering
            // by the increment id keeps the fields in insertion order.
            HasMany(Reveal.Member<Formulario, IEnumerable<CampoFormulario>>("ListaCampos")).KeyColumn("IdFormulario").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad().OrderBy("IdCampoFormulario");
            // Key rows have no reference back to the form, so the form writes IdFormulario in
            // their INSERT because the key is not nullable. The same holds for the command
            // collection.
            HasMany(Reveal.Member<Formulario, IEnumerable<CampoChave>>("ListaCamposChave")).KeyColumn("IdFormulario").Not.KeyNullable().Cascade.AllDeleteOrphan().Not.LazyLoad();
            HasMany(Reveal.Member<Formulario, IEnumerable<ObjetoHtml>>("ListaObjetosHtml")).KeyColumn("IdFormulario").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad();
            HasMany(Reveal.Member<Formulario, IEnumerable<ComandoFormulario>>("ListaComandosFormulario")).KeyColumn("IdFormulario").Not.KeyNullable().Cascade.AllDeleteOrphan().Not.LazyLoad();
            HasMany(Reveal.Member<Formulario, IEnumerable<EventoObjeto>>("ListaEventosObjeto")).KeyColumn("IdFormulario").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad();
            // Master-detail links are values, not entities. They have no id and live and die with
            // the parent form, so a change to the list rewrites this parent's rows.
            // FormularioDetail loads eagerly, so a detail form brings its own details with it.
            HasMany(Reveal.Member<Formulario, IEnumerable<Formulario.FormularioMasterDetail>>("ListaFormulariosMasterDetail")).Table("fwFormularioMasterDetail").KeyColumn("IdFormularioPai").Not.LazyLoad()
                .Component(c =>
                {
                    // This is not a column; on load NHibernate sets FormularioPai to the owning
                    // form.
                    c.ParentReference(x => x.FormularioPai);
                    c.References(x => x.FormularioDetail).Column("IdFormularioDetail").Not.LazyLoad();
                    c.Map(x => x.ParametroPai);
                    c.Map(x => x.ParametroDetail);
                });
        }
    }

    public class CampoFormularioMap : ClassMap<CampoFormulario>
    {
        public CampoFormularioMap()
        {
            Table("fwCampoFormulario");
            Not.LazyLoad();
            Id().Column("IdCampoFormulario").GeneratedBy.Increment();
            // Every field lives in fwCampoFormulario. TipoOrigem "Campo" loads CampoFormulario and
            // "Pesquisa" loads CampoFormularioPesquisa. The subclass columns must accept null for
            // plain fields, and a row with any other value cannot be loaded.
            DiscriminateSubClassesOnColumn("TipoOrigem", "Campo");
            References(x => x.Formulario).Column("IdFormulario").Not.LazyLoad();
            // The property Id holds IdCampo, not the row key; the key IdCampoFormulario is not on
            // the entity.
            Map(x => x.Id).Column("IdCampo");
            // This mapping is read-only, because the Formulario reference writes IdFormulario.
            Map(x => x.IdFormulario).Not.Insert().Not.Update();
            Map(x => x.CampoTabela);
            Map(x => x.CampoTabelaOriginal);
            Map(x => x.Label);
            Map(x => x.PosicaoLabel);
            Map(x => x.Tamanho);
            Map(x => x.PosicaoLinha);
            Map(x => x.PosicaoColuna);
            Map(x => x.TamanhoColuna);
            Map(x => x.ValorInicial);
            Map(x => x.ApenasLeitura);
            Map(x => x.ExibeGrid);
            Map(x => x.Visivel);
            Map(x => x.Requerido);
            Map(x => x.Mascara);
            Map(x => x.MascaraGrid);
            Map(x => x.Alias);
            Map(x => x.CasasDecimais);
            Map(x => x.GridPosicao);
            Map(x => x.GridTamanho);
            Map(x => x.FlagFiltro);
            Map(x => x.FlagSelecionadoPesquisaUnificada);
            Map(x => x.FlagMultiValue);
            Map(x => x.FlagParametro);
            Map(x => x.Link);
            Map(x => x.ImagemLink);
            Map(x => x.LocalRender);
            Map(x => x.Estilo);
            Map(x => x.MascaraEspecifica);
            Map(x => x.Tipo);
            Map(x => x.CampoHtml);
            Map(x => x.FlagChave);
        }
    }

    public class CampoFormularioPesquisaMap : SubclassMap<CampoFormularioPesquisa>
    {
        public CampoFormularioPesquisaMap()
        {
            DiscriminatorValue("Pesquisa");
            Not.LazyLoad();
            Map(x => x.IdFormularioPesquisa);
            Map(x => x.SelectPesquisa).Length(4001);
            Map(x => x.TipoPesquisa).Column("TipoPesquisaCampo");
            Map(x => x.CampoDescricaoPesquisa);
            Map(x => x.ParametrosPesquisa);
            // This value is loaded and saved through the field _ValoresPesquisa, bypassing the
            // property's accessors, so that field must keep its name.
            Map(x => x.ValoresPesquisa).Access.PascalCaseField(Prefix.Underscore);
        }
    }

    public class CampoChaveMap : ClassMap<CampoChave>
    {
        public CampoChaveMap()
        {
            Table("fwCampoChave");
            Not.LazyLoad();
            Id().Column("IdCampoChave").GeneratedBy.Increment();
            References(x => x.CampoFormulario).Column("IdCampoFormulario").Not.LazyLoad();
            Map(x => x.TipoChaveBanco);
            Map(x => x.SelectSequencia);
            Map(x => x.UpdateSequencia);
            Map(x => x.InsertSequencia);
        }
    }

    public class ObjetoHtmlMap : ClassMap<ObjetoHtml>
    {
        public ObjetoHtmlMap()
        {
            Table("fwObjetoHtml");
            Not.LazyLoad();
            Id().Column("IdObjetoHtml").GeneratedBy.Increment();
            References(x => x.Formulario).Column("IdFormulario").Not.LazyLoad();
            // This is a read-only copy of IdFormulario, which the Formulario reference writes.
            Map(x => x.IdFormulario).Not.Insert().Not.Update();
            Map(x => x.IdObjeto);
            Map(x => x.IdHtml);
            Map(x => x.Label);
            Map(x => x.Visivel);
            Map(x => x.ApenasLeitura);
            Map(x => x.PosicaoLinha);
            Map(x => x.PosicaoColuna);
            Map(x => x.TamanhoColuna);
            Map(x => x.TamanhoLinha);
            Map(x => x.ClasseCss);
            References(x => x.TipoObjetoHtml).Column("IdTipoObjetoHtml").Not.LazyLoad();
            Map(x => x.IdFormularioRef);
            Map(x => x.IdConsultaRef);
            Map(x => x.ParametrosRef);
            Map(x => x.Estilo);
            Map(x => x.LocalRender);
            Map(x => x.FlagFormularioCshtml);
        }
    }

    public class EventoObjetoMap : ClassMap<EventoObjeto>
    {
        public EventoObjetoMap()
        {
            Table("fwEventoObjeto");
            Not.LazyLoad();
            Id(x => x.IdEvento).Column("IdEvento").GeneratedBy.Increment();
            References(x => x.FormularioPai).Column("IdFormulario").Not.LazyLoad();
            Map(x => x.TipoEvento);
            Map(x => x.NomeEvento);
            // An event may point at a field or at an HTML object, and both references load eagerly
            // with the event.
            References(x => x.CampoFormulario).Column("IdCampoFormulario").Not.LazyLoad();
            References(x => x.ObjetoHtml).Column("IdObjetoHtml").Not.LazyLoad();
            Map(x => x.MetodoSistema).Length(4001);
            Map(x => x.MetodoCliente).Length(4001);
        }
    }

    public class ComandoFormularioMap : ClassMap<ComandoFormulario>
    {
        public ComandoFormularioMap()
        {
            Table("fwComandoFormulario");
            Not.LazyLoad();
            Id().Column("IdComandoFormulario").GeneratedBy.Increment();
            Map(x => x.NomeComando);
            Map(x => x.ComandoSql).Length(4001);
            Map(x => x.DescricaoHelp);
            Map(x => x.TipoComando);
            Map(x => x.TipoPesquisa);
            Map(x => x.FlagUtilizaTransacao);
            Map(x => x.OrdemSqlInicial);
            // The key is nullable and not inverse, so each parameter row gets IdComandoFormulario
            // by an update after its insert, and IdComandoServer stays null.
            HasMany(x => x.ListaParametros).KeyColumn("IdComandoFormulario").Cascade.AllDeleteOrphan().Not.LazyLoad();
        }
    }

    /// <summary>
    /// One mapping serves the parameters of both command types. Only the filled key column tells
    /// which command owns a row.
    /// </summary>
    public class ParametroComandoMap : ClassMap<ComandoBase.ParametroBase>
    {
        public ParametroComandoMap()
        {
            Table("fwComandoParametro");
            Not.LazyLoad();
            Id().Column("IdComandoParametro").GeneratedBy.Increment();
            Map(x => x.NomeParametro);
            Map(x => x.TipoCampoBanco);
        }
    }

    public class TriggerFormularioMap : ClassMap<TriggerFormulario>
    {
        public TriggerFormularioMap()
        {
            Table("fwTriggerFormulario");
            Not.LazyLoad();
            // The id is assigned, so it must be set before saving. Formulario has no trigger
            // collection, so triggers are only read by querying this class.
            Id(x => x.IdTrigger).Column("IdTrigger").GeneratedBy.Assigned();
            References(x => x.Formulario).Column("IdFormulario").Not.LazyLoad();
            Map(x => x.Acao);
            Map(x => x.MomentoAcao);
            Map(x => x.ComandoSql).Length(4001);
            Map(x => x.Ordem);
            Map(x => x.TipoMensagem);
            Map(x => x.MensagemFormatada);
            Map(x => x.FlagAtiva);
        }
    }
}
