using System.Collections.Generic;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using FrameworkMVC.Classes.Relatorio;

namespace FrameworkMVC.Mapeamentos
{
    /// <summary>
    /// Mapeamentos dos relatórios (fwRelatorio, fwRelatorioDinamico) e dos seus layouts (fwRelatorioLayout,
    /// fwRelatorioDinamicoLayout, chave relatório + layout). Parâmetros, comandos, regras e ligações ficam como XML nas
    /// colunas do relatório; o tipo do layout é gravado pelo nome ('Matricial', 'Grafico'), como o SQL de RepoRelatorio lê.
    /// </summary>
    public class RelatorioMap : ClassMap<Relatorio>
    {
        public RelatorioMap()
        {
            Table("fwRelatorio");
            Not.LazyLoad();
            MapearRelatorio(this);
            HasMany(Reveal.Member<Relatorio, IEnumerable<LayoutRelatorio>>("ListaLayoutsRelatorio")).KeyColumn("IdRelatorio").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad();
        }

        internal static void MapearRelatorio<T>(ClassMap<T> map) where T : RelatorioBase
        {
            map.Id(x => x.Id).Column("IdRelatorio").GeneratedBy.Assigned();
            map.Map(x => x.Titulo);
            map.Map(x => x.XmlParametros).Length(4001);
            map.Map(x => x.XmlRegras).Length(4001);
            map.Map(x => x.XmlComandos).Length(4001);
            map.Map(x => x.XmlRelacionamentos).Length(4001);
            map.Map(x => x.XsdComandos).Length(4001);
        }
    }

    public class RelatorioDinamicoMap : ClassMap<RelatorioDinamico>
    {
        public RelatorioDinamicoMap()
        {
            Table("fwRelatorioDinamico");
            Not.LazyLoad();
            RelatorioMap.MapearRelatorio(this);
            HasMany(Reveal.Member<RelatorioDinamico, IEnumerable<LayoutRelatorioDinamico>>("ListaLayoutsRelatorio")).KeyColumn("IdRelatorio").Inverse().Cascade.AllDeleteOrphan().Not.LazyLoad();
        }
    }

    public class LayoutRelatorioMap : ClassMap<LayoutRelatorio>
    {
        public LayoutRelatorioMap()
        {
            Table("fwRelatorioLayout");
            Not.LazyLoad();
            CompositeId().KeyReference(x => x.Relatorio, "IdRelatorio").KeyProperty(x => x.Id, "IdLayout");
            MapearLayout(this);
        }

        internal static void MapearLayout<T>(ClassMap<T> map) where T : LayoutRelatorioBase
        {
            map.Map(x => x.Titulo);
            map.Map(x => x.TipoRelatorio);
            map.Map(x => x.TipoSaidaRelatorio);
            map.Map(x => x.Xml).Length(4001);
            map.Map(x => x.XmlCompilado).Length(4001);
            map.Map(x => x.XmlFiltros).Length(4001);
            map.Map(x => x.Help).Length(4001);
            map.Map(x => x.QtdLinhas);
            map.Map(x => x.QtdColunas);
            map.Map(x => x.ModeloImpressoraPadrao);
            map.Map(x => x.CppPadrao);
            map.Map(x => x.LppPadrao);
        }
    }

    public class LayoutRelatorioDinamicoMap : ClassMap<LayoutRelatorioDinamico>
    {
        public LayoutRelatorioDinamicoMap()
        {
            Table("fwRelatorioDinamicoLayout");
            Not.LazyLoad();
            CompositeId().KeyReference(x => x.Relatorio, "IdRelatorio").KeyProperty(x => x.Id, "IdLayout");
            LayoutRelatorioMap.MapearLayout(this);
        }
    }
}
