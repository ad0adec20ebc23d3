using FluentNHibernate.Mapping;
using FrameworkMVC.Classes.ObjetoHtml;

namespace FrameworkMVC.Mapeamentos
{
    /// <summary>
    /// Mapeamento das funções javascript que o editor de formulários (Rib) oferece (fwFuncaoJavascript).
    /// </summary>
    public class FuncaoJavascriptMap : ClassMap<FuncaoJavascript>
    {
        public FuncaoJavascriptMap()
        {
            Table("fwFuncaoJavascript");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdFuncaoJavascript").GeneratedBy.Assigned();
            Map(x => x.Nome);
            Map(x => x.ChamadaSistema);
            Map(x => x.ChamadaCliente);
            Map(x => x.FuncaoSistema).Length(4001);
            Map(x => x.FuncaoCliente).Length(4001);
        }
    }
}
