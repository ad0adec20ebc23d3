using FluentNHibernate.Mapping;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.Mapeamentos
{
    /// <summary>
    /// Mapeamentos das consultas simples (fwConsultaSimples: campos da grid, chaves e parâmetros) e dos comandos
    /// server (fwComandoServer, com os parâmetros em fwComandoParametro). Tudo é carregado junto com a consulta ou o
    /// comando; os valores informados na tela (Valor1, Valor2, ValorCondicao, ValoresSelecionados) não são gravados.
    /// </summary>
    public class ConsultaSimplesMap : ClassMap<ConsultaSimples>
    {
        public ConsultaSimplesMap()
        {
            Table("fwConsultaSimples");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdConsulta").GeneratedBy.Assigned();
            Map(x => x.Titulo);
            Map(x => x.TipoPesquisa);
            Map(x => x.ComandoSelect).Length(4001);
            Map(x => x.ComandoSelectPorId).Length(4001);
            Map(x => x.OrdemSelect);
            Map(x => x.IdCampoDescricao);
            Map(x => x.IdFormulario);
            Map(x => x.IdFormularioManutencao);
            Map(x => x.FlagCarregaGridAutomaticamente);
            HasMany(x => x.CamposGrid).KeyColumn("IdConsulta").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad().OrderBy("PosicaoColuna");
            HasMany(x => x.CamposChave).KeyColumn("IdConsulta").Cascade.AllDeleteOrphan().Not.LazyLoad();
            HasMany(x => x.Parametros).KeyColumn("IdConsulta").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad().OrderBy("IdParametroConsulta");
        }
    }

    public class CampoConsultaMap : ClassMap<CampoConsulta>
    {
        public CampoConsultaMap()
        {
            Table("fwCampoConsulta");
            Not.LazyLoad();
            Id().Column("IdCampoConsulta").GeneratedBy.Increment();
            References(x => x.Consulta).Column("IdConsulta").Not.LazyLoad();
            Map(x => x.IdCampo);
            Map(x => x.CampoTabela);
            Map(x => x.CampoTabelaOriginal);
            Map(x => x.Label);
            Map(x => x.Tamanho);
            Map(x => x.PosicaoColuna);
            Map(x => x.Visivel);
            Map(x => x.Mascara);
            Map(x => x.Tipo);
            Map(x => x.Alias);
            Map(x => x.CampoDescricaoPesquisa);
            Map(x => x.FlagFiltro);
            Map(x => x.FlagSelecionadoPesquisaUnificada);
        }
    }

    public class CampoConsultaChaveMap : ClassMap<CampoConsultaChave>
    {
        public CampoConsultaChaveMap()
        {
            Table("fwCampoConsultaChave");
            Not.LazyLoad();
            Id().Column("IdCampoConsultaChave").GeneratedBy.Increment();
            References(x => x.CampoConsulta).Column("IdCampoConsulta").Not.LazyLoad();
            Map(x => x.TipoChaveBanco);
        }
    }

    public class ParametroConsultaMap : ClassMap<ParametroConsulta>
    {
        public ParametroConsultaMap()
        {
            Table("fwParametroConsulta");
            Not.LazyLoad();
            Id().Column("IdParametroConsulta").GeneratedBy.Increment();
            References(x => x.Consulta).Column("IdConsulta").Not.LazyLoad();
            Map(x => x.IdParametro);
            Map(x => x.NomeParametro);
            Map(x => x.Label);
            Map(x => x.TipoParametro);
            Map(x => x.TipoComplexo);
            Map(x => x.EhBetween);
            Map(x => x.Condicoes);
            Map(x => x.TamanhoColuna);
            Map(x => x.Estilo);
            Map(x => x.OpcoesTipoComplexo).Length(4001);
            Map(x => x.ComandoSelect).Length(4001);
        }
    }

    public class ComandoServerMap : ClassMap<ComandoServer>
    {
        public ComandoServerMap()
        {
            Table("fwComandoServer");
            Not.LazyLoad();
            Id().Column("IdComandoServer").GeneratedBy.Increment();
            Map(x => x.GrupoComando);
            Map(x => x.NomeComando);
            Map(x => x.ComandoSql).Length(4001);
            Map(x => x.DescricaoHelp);
            Map(x => x.TipoComando);
            Map(x => x.TipoPesquisa);
            Map(x => x.FlagUtilizaTransacao);
            Map(x => x.OrdemSqlInicial);
            HasMany(x => x.ListaParametros).KeyColumn("IdComandoServer").Cascade.AllDeleteOrphan().Not.LazyLoad();
        }
    }
}
