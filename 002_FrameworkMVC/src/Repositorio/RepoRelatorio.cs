/*
 * Reads and writes report definitions, their layouts, the access grants that tie layouts to user
 * profile groups, and saved grid settings for each layout. The _dinamico flag fixed at
 * construction picks one of two parallel table sets throughout: the fwRelatorioDinamico family or
 * the fwRelatorio family. Entity reads and saves go through the NHibernate session, while the
 * listing and grant queries are raw SQL run on that same session. The grid methods use a separate
 * ExecutorConsultaSimples built from the connection string instead of _session, so they take no
 * part in any session transaction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Code;
using FrameworkMVC.Repositorio;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.Repositorio {
    /// <summary>
    /// Queries are scoped to the current user through ConfigurationApplication.UsuarioAtual, which
    /// must be set before any method that filters by user is called.
    /// </summary>
    public class RepoRelatorio {
        private readonly ISession _session;
        /// <summary>
        /// True selects the dynamic report tables and entities, false the standard ones, for every
        /// method except RemoveLayout and the grid methods.
        /// </summary>
        private readonly bool _dinamico;

        public RepoRelatorio(ISession session, bool dinamico) {
            _session = session;
            _dinamico = dinamico;
        }

        /// <summary>
        /// Loads every standard report regardless of _dinamico, with query caching turned off.
        /// </summary>
        public IList<Relatorio> ObterListaRelatorios() {
            var c = _session.CreateCriteria(typeof(Relatorio)).SetCacheable(false);

            var lista = c.List<Relatorio>();
            return lista;
        }

        /// <summary>
        /// Loads every dynamic report regardless of _dinamico.
        /// </summary>
        public IList<RelatorioDinamico> ObterListaRelatoriosDinamicos()
        {
            var c = _session.CreateCriteria(typeof(RelatorioDinamico)).SetCacheable(false);

            var lista = c.List<RelatorioDinamico>();
            return lista;
        }

        /// <summary>
        /// UniqueResult gives null when no report has this id, so callers get null for an unknown
        /// id, and it throws if more than one row matches.
        /// </summary>
        public RelatorioBase GetRelatorio(string id) {
            ICriteria c;
            if (_dinamico) {
                c = _session.CreateCriteria(typeof(RelatorioDinamico)).SetCacheable(false);
                c.Add(Restrictions.Eq("Id", id));
                var ret = (RelatorioDinamico)c.UniqueResult();
                return ret;
            }
            else
            {
                c = _session.CreateCriteria(typeof(Relatorio)).SetCacheable(false);
                c.Add(Restrictions.Eq("Id", id));
                var ret = (Relatorio)c.UniqueResult();
                return ret;
            }
        }

        /// <summary>
        /// Builds a flat tree list for the current user. Report rows get an id prefixed "R|" and an
        /// empty parent, and layout rows get "L|" plus the layout id, with "R|" plus the report id
        /// as parent. For example, report VENDAS with layout L1 gives a report row ('R|VENDAS', '',
        /// IdNode 'VENDAS|') and a layout row ('L|L1', 'R|VENDAS', IdNode 'VENDAS|L1'). Each row
        /// returned by List() is an object array in select order.
        /// </summary>
        public IList GetRelatorios()
        {
            StringBuilder sql = new StringBuilder();            

            sql.AppendLine("   select 'R|' + a.IdRelatorio IdRelatorio, cast('' as varchar(100)) as IdRelatorioPai,   ");
            sql.AppendLine("          a.Titulo,   ");
            // The report rows carry an empty icon. The cast width of 17 matches the length of
            // 'document_text.png', the longer icon name.
            sql.AppendLine("          cast('' as varchar(17)) Icone,  ");
            sql.AppendLine("          cast(a.IdRelatorio + '|' as varchar(255)) IdNode  ");
            // The constant Dinamico column tells the caller which table set the row came from,
            // since the ids alone do not.
            if (_dinamico) {
                sql.AppendLine("      ,1 Dinamico  ");
                sql.AppendLine("   from fwRelatorioDinamico a ");
            }
            else {
                sql.AppendLine("      ,0 Dinamico  ");
                sql.AppendLine("   from fwRelatorio a ");
            }
            // The WHERE and join below belong only to the layout select, so report rows are listed
            // without a user filter. Only layout rows need a grant for the current user.
            sql.AppendLine("   union  ");
            sql.AppendLine("   select 'L|' + a.IdLayout as IdRelatorio, 'R|' + a.IdRelatorio as IdRelatorioPai,  ");
            sql.AppendLine("   \t   a.Titulo,  ");
            sql.AppendLine("          cast(case when a.TipoRelatorio = 'Matricial' then 'document_text.png'   ");
            sql.AppendLine("          else 'document_new.png' end as varchar(17)) Icone,   ");
            sql.AppendLine("          cast(a.IdRelatorio + '|' + isnull(a.IdLayout,'')  as varchar(255)) IdNode  ");
            if (_dinamico) {
                sql.AppendLine("      ,1 Dinamico  ");
                // This join matches grants on IdRelatorio and IdLayout, so only layouts granted to
                // one of the user's groups are shown. The union drops the repeated layout rows that
                // several matching grants would produce.
                sql.AppendLine("   from fwRelatorioDinamicoLayout a left join fwPerfilGrupoRelatorioDinamico b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) left join fwUsuarioPerfilGrupo c on (b.IdPerfilGrupo = c.IdPerfilGrupo) ");
            }
            else {
                sql.AppendLine("      ,0 Dinamico  ");
                sql.AppendLine("   from fwRelatorioLayout a left join fwPerfilGrupoRelatorio b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) left join fwUsuarioPerfilGrupo c on (b.IdPerfilGrupo = c.IdPerfilGrupo) ");
            }
            // Requiring c.IdUsuario to equal the user drops layouts that have no grant, because
            // their left-joined columns are null.
            sql.AppendLine("   Where c.IdUsuario = " + ConfigurationApplication.UsuarioAtual.IdUsuario);
            // The report rows have an empty IdRelatorioPai, so they sort ahead of all layout rows,
            // and each group is then ordered by title.
            sql.AppendLine("   order by IdRelatorioPai, Titulo ");

            var query = _session.CreateSQLQuery(sql.ToString());
            return query.List();
        }

        /// <summary>
        /// Lists id and title of every report in the selected table set, ordered by title, with no
        /// user filter.
        /// </summary>
        public IList GetRelatoriosBase() {
            StringBuilder sql = new StringBuilder();
            
            sql.AppendLine("   select a.IdRelatorio,   ");
            sql.AppendLine("          a.Titulo   ");
            if (_dinamico)
                sql.AppendLine("   from fwRelatorioDinamico a ");
            else
                sql.AppendLine("   from fwRelatorio a ");
            sql.AppendLine("   order by a.Titulo ");

            var query = _session.CreateSQLQuery(sql.ToString());
            return query.List();
        }

        /// <summary>
        /// Copies every profile group's grant on the source report and layout to the destination
        /// report and new layout. The NOT EXISTS checks the destination pair as a whole, not per
        /// group, so nothing is copied once the destination has any grant. For example, with the
        /// source granted to groups 3 and 5 and no destination grants, two rows are inserted and
        /// true is returned, and a second call inserts none and returns false.
        /// </summary>
        public bool ReplicarDireitosUsuario(string idRelatorio, string idLayout, string idRelatorioDestino, string idNovoLayout) {
            StringBuilder sql = new StringBuilder();
            if (_dinamico) {
                sql.AppendLine("   insert into fwPerfilGrupoRelatorioDinamico (IdPerfilGrupo, IdRelatorio, IdLayout) ");
                sql.AppendLine("   select IdPerfilGrupo, :idRelatorioDestino, :idNovoLayout from fwPerfilGrupoRelatorioDinamico");
            }
            else {
                sql.AppendLine("   insert into fwPerfilGrupoRelatorio (IdPerfilGrupo, IdRelatorio, IdLayout) ");
                sql.AppendLine("   select IdPerfilGrupo, :idRelatorioDestino, :idNovoLayout from fwPerfilGrupoRelatorio");
            }
            sql.AppendLine("   where IdRelatorio = :idRelatorio");
            sql.AppendLine("   and IdLayout = :idLayout");
            if (_dinamico) {
                sql.AppendLine("      and not exists (select IdLayout from fwPerfilGrupoRelatorioDinamico");
            }
            else {
                sql.AppendLine("      and not exists (select IdLayout from fwPerfilGrupoRelatorio");
            }
            sql.AppendLine("                      where IdRelatorio = :idRelatorioDestino ");
            sql.AppendLine("   \t\t\t\t     and IdLayout = :idNovoLayout) ");
            var query = _session.CreateSQLQuery(sql.ToString());
            query.SetString("idRelatorio", idRelatorio);
            query.SetString("idLayout", idLayout);
            query.SetString("idRelatorioDestino", idRelatorioDestino);
            query.SetString("idNovoLayout", idNovoLayout);
            // ExecuteUpdate returns the number of inserted rows, so false means nothing was
            // copied.
            return query.ExecuteUpdate() > 0;
        }

        /// <summary>
        /// Grants the given report layout to each profile group of the logged-in user in a single
        /// insert-select. The NOT EXISTS block stops the insert when a grant row for this report
        /// and layout already matches the current user id.
        /// </summary>
        public void InsereDireitoUsuarioLogadoLayout(string idRelatorio, string idLayout) {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(_dinamico?
                " Insert into fwPerfilGrupoRelatorioDinamico (IdPerfilGrupo,IdRelatorio,IdLayout) " :
                " Insert into fwPerfilGrupoRelatorio (IdPerfilGrupo,IdRelatorio,IdLayout) ");
            sql.AppendLine(" select IdPerfilGrupo, :idRelatorio, :idLayout from fwUsuarioPerfilGrupo ");
            sql.AppendLine(string.Format(" where IdUsuario = {0} ", ConfigurationApplication.UsuarioAtual.IdUsuario));
            sql.AppendLine("   and not exists ( ");
            sql.AppendLine(_dinamico ? 
                " \tSelect Top 1 IdUsuario From fwPerfilGrupoRelatorioDinamico " : 
                " \tSelect Top 1 IdUsuario From fwPerfilGrupoRelatorio ");
            sql.AppendLine(string.Format(" \t  where IdUsuario = {0} ", ConfigurationApplication.UsuarioAtual.IdUsuario));
            sql.AppendLine(" \t  And IdRelatorio = :idRelatorio ");
            sql.AppendLine(" \t  And IdLayout = :idLayout ");
            sql.AppendLine("   ) ");

            var query = _session.CreateSQLQuery(sql.ToString());
            query.SetString("idRelatorio", idRelatorio);
            query.SetString("idLayout", idLayout);
            // The affected row count is discarded, so the caller cannot tell whether any grant was
            // added.
            query.ExecuteUpdate();
        }

        /// <summary>
        /// Returns the layouts of one report that the current user can reach through a group grant.
        /// Each row is an object array of IdLayout, Titulo and the numeric TipoRelatorio.
        /// </summary>
        public IList GetLayoutRelatorioBase(string idRelatorio) {
            StringBuilder sql = new StringBuilder();

            // Maps the stored type text to a number: Matricial 0, Grafico 1, GraficoReportBuilder
            // 2, anything else -1. Distinct lists a layout once when several of the user's groups
            // are granted it.
            sql.AppendLine("   select distinct a.IdLayout, a.Titulo, Case When a.TipoRelatorio = 'Matricial' Then 0 When a.TipoRelatorio = 'Grafico' Then 1 When a.TipoRelatorio = 'GraficoReportBuilder' Then 2 else -1 end TipoRelatorio ");
            if (_dinamico)
                sql.AppendLine("   from fwRelatorioDinamicoLayout a left join fwPerfilGrupoRelatorioDinamico b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) left join fwUsuarioPerfilGrupo c on (b.IdPerfilGrupo = c.IdPerfilGrupo) ");
            else
                sql.AppendLine("   from fwRelatorioLayout a left join fwPerfilGrupoRelatorio b on (a.IdRelatorio = b.IdRelatorio and a.IdLayout = b.IdLayout) left join fwUsuarioPerfilGrupo c on (b.IdPerfilGrupo = c.IdPerfilGrupo) ");
            sql.AppendLine("   Where c.IdUsuario = " + ConfigurationApplication.UsuarioAtual.IdUsuario);
            sql.AppendLine("   and a.IdRelatorio = :idRelatorio");
            sql.AppendLine("   order by a.Titulo ");

            var query = _session.CreateSQLQuery(sql.ToString());
            query.SetString("idRelatorio", idRelatorio);
            return query.List();
        }

        /// <summary>
        /// Inserts or updates the report in its own transaction. If BeginTransaction itself fails,
        /// transaction stays null and there is nothing to roll back. A bare throw rethrows the
        /// original exception with its stack.
        /// </summary>
        public void SaveRelatorio(RelatorioBase relatorio) {
            ITransaction transaction = null;
            try {
                transaction = _session.BeginTransaction();
                _session.SaveOrUpdate(relatorio);
                transaction.Commit();
            }
            catch (Exception) {
                if (transaction != null)
                    transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Deletes the report's grant rows and then the report entity inside one transaction, so a
        /// failure in either step rolls back both.
        /// </summary>
        public void RemoveRelatorio(RelatorioBase relatorio)
        {
            ITransaction transaction = null;
            try
            {
                transaction = _session.BeginTransaction();
                IQuery query;
                if (_dinamico)
                    query = _session.CreateSQLQuery("Delete from fwPerfilGrupoRelatorioDinamico Where IdRelatorio = :idRelatorio");
                else
                    query = _session.CreateSQLQuery("Delete from fwPerfilGrupoRelatorio Where IdRelatorio = :idRelatorio");
                // The grant delete is raw SQL on the same session, so it runs inside the
                // transaction begun above.
                query.SetString("idRelatorio", relatorio.Id);
                query.ExecuteUpdate();

                _session.Delete(relatorio);
                transaction.Commit();
            }
            catch (Exception) {
                if (transaction != null)
                    transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Deletes the grant rows for one layout inside a transaction. The table is chosen from the
        /// layout's runtime type, not from _dinamico.
        /// </summary>
        public void RemoveLayout(LayoutRelatorioBase layout)
        {
            ITransaction transaction = null;
            try
            {
                transaction = _session.BeginTransaction();
                IQuery query;
                // Only the exact type LayoutRelatorio takes this branch. Any other type, including
                // a subclass, goes to the dynamic grant table and is cast with as.
                if (layout.GetType() == typeof(LayoutRelatorio))
                {
                    query = _session.CreateSQLQuery("Delete from fwPerfilGrupoRelatorio Where IdRelatorio = :idRelatorio And IdLayout = :idLayout");
                    query.SetString("idRelatorio", ((LayoutRelatorio)layout).Relatorio.Id);
                }
                else
                {
                    query = _session.CreateSQLQuery("Delete from fwPerfilGrupoRelatorioDinamico Where IdRelatorio = :idRelatorio And IdLayout = :idLayout");
                    query.SetString("idRelatorio", (layout as LayoutRelatorioDinamico).Relatorio.Id);
                }
                query.SetString("idLayout", layout.Id);
                query.ExecuteUpdate();                
                transaction.Commit();
            }
            catch (Exception)
            {
                if (transaction != null)
                    transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns the saved grids for a report, layout and table as id-to-title pairs, filtered by
        /// view type. The dinamico argument, not the _dinamico field, picks the TipoRelatorio value
        /// stored on the grid row. With no match the dictionary is empty. Dictionary.Add throws if
        /// two rows share an IdSequencia.
        /// </summary>
        public Dictionary<int, string> GetListaGridsLayout(string idRelatorio, string idLayout, string tabela, bool dinamico, ETipoVisualizacaoRelatorio tipoVisualizacao) 
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Clear();
            strSQL.Append("select IdSequencia, Titulo from fwRelatorioLayoutGrid ");
            strSQL.Append("where IdRelatorio = @IdRelatorio ");
            strSQL.Append("  and IdLayout = @IdLayout ");
            strSQL.Append("  and Tabela = @Tabela ");
            strSQL.Append("  and TipoVisualizacao = @TipoVisualizacao ");
            strSQL.Append("  and TipoRelatorio = @TipoRelatorio ");
            var comando = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
            Dictionary<string, object> parametros = new Dictionary<string, object>();
            parametros.Add("IdRelatorio", idRelatorio);
            parametros.Add("IdLayout", idLayout);
            parametros.Add("Tabela", tabela);
            if (dinamico)
                parametros.Add("TipoRelatorio", (int)ETipoRelatorioCubo.Dinamico);
            else
                parametros.Add("TipoRelatorio", (int)ETipoRelatorioCubo.Sistema);
            parametros.Add("TipoVisualizacao", (int)tipoVisualizacao);
            DataTable dtGrid = comando.Executar(strSQL.ToString(), parametros);
            Dictionary<int, string> lista = new Dictionary<int, string>();
            if (dtGrid.Rows.Count > 0) {
                foreach (DataRow item in dtGrid.Rows) {
                    lista.Add(Convert.ToInt32(item["IdSequencia"]), Convert.ToString(item["Titulo"]));
                }
            }
            return lista;
        }

        /// <summary>
        /// Loads one grid by id. When no row matches, a new GridRelatorio with default values is
        /// returned instead of null. Convert.ToString turns a database null into an empty string,
        /// while a null numeric column would make Convert.ToInt32 throw.
        /// </summary>
        public GridRelatorio GetGrid(int idSequencia)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Clear();
            strSQL.Append("select IdSequencia, TipoRelatorio, TipoVisualizacao, Titulo, IdRelatorio, IdLayout, Tabela, XmlConfiguracao,XmlCampos from fwRelatorioLayoutGrid ");
            strSQL.Append("where IdSequencia = @IdSequencia ");
            var comando = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
            Dictionary<string, object> parametros = new Dictionary<string, object>();
            parametros.Add("IdSequencia", idSequencia);
            DataTable dtGrid = comando.Executar(strSQL.ToString(), parametros);
            GridRelatorio grid = new GridRelatorio();
            if (dtGrid.Rows.Count > 0) {
                grid.IdSequencia = Convert.ToInt32(dtGrid.Rows[0]["IdSequencia"]);
                grid.TipoRelatorio = (ETipoRelatorioCubo)Convert.ToInt32(dtGrid.Rows[0]["TipoRelatorio"]);
                grid.TipoVisualizacao = (ETipoVisualizacaoRelatorio)Convert.ToInt32(dtGrid.Rows[0]["TipoVisualizacao"]);
                grid.Titulo = Convert.ToString(dtGrid.Rows[0]["Titulo"]);
                grid.IdRelatorio = Convert.ToString(dtGrid.Rows[0]["IdRelatorio"]);
                grid.IdLayout = Convert.ToString(dtGrid.Rows[0]["IdLayout"]);
                grid.Tabela = Convert.ToString(dtGrid.Rows[0]["Tabela"]);
                grid.XmlConfiguracao = Convert.ToString(dtGrid.Rows[0]["XmlConfiguracao"]);
                // State receives the same XmlConfiguracao column as the line above.
                grid.State = Convert.ToString(dtGrid.Rows[0]["XmlConfiguracao"]);
                grid.XmlCampos = Convert.ToString(dtGrid.Rows[0]["XmlCampos"]);
            }
            return grid;
        }

        /// <summary>
        /// Updates the grid when IdSequencia is positive, otherwise inserts it, and returns the id
        /// that was written, or -1 if the batch yields no row.
        /// </summary>
        public int SaveGrid(GridRelatorio grid)
        {
            // These calls run before the parameters are read, so what they store on the grid is
            // what gets written.
            if (grid.TipoVisualizacao == ETipoVisualizacaoRelatorio.PivotGrid)
            {
                // The same serialization AddCampo and SetConfiguracao do, with their serializers.
                grid.AddCampo(grid.ListaCamposRelatorio);
                grid.SetConfiguracao(grid.ConfiguracaoPivotGrid);
            }
            StringBuilder strSQL = new StringBuilder();
            var comando = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
            Dictionary<string, object> parametros = new Dictionary<string, object>();
            // The update leaves TipoVisualizacao, IdRelatorio and IdLayout unchanged. Its trailing
            // select echoes back the passed id even when no row had that id.
            if (grid.IdSequencia > 0) {
                strSQL.Clear();
                strSQL.AppendLine(" Update fwRelatorioLayoutGrid set TipoRelatorio = @TipoRelatorio, Titulo = @Titulo, ");
                strSQL.AppendLine(" Tabela = @Tabela, XmlConfiguracao = @XmlConfiguracao, XmlCampos = @XmlCampos ");
                strSQL.AppendLine(" Where IdSequencia = @IdSequencia ");
                strSQL.AppendLine(" Select @IdSequencia IdSequencia");
                parametros.Add("IdSequencia", grid.IdSequencia);
                parametros.Add("TipoRelatorio", (int)grid.TipoRelatorio);
                parametros.Add("Titulo", grid.Titulo);
                parametros.Add("Tabela", grid.Tabela);
                parametros.Add("XmlConfiguracao", grid.XmlConfiguracao);
                parametros.Add("XmlCampos", grid.XmlCampos);
            }
            else {
                strSQL.Clear();
                strSQL.AppendLine(" Declare @IdSequencia int ");
                // The new id is one above the current maximum, and 1 for an empty table, because
                // Max returns null there and IsNull supplies 1. A table whose highest id is 7 gets
                // 8.
                strSQL.AppendLine(" Select @IdSequencia = IsNull(Max(IdSequencia) + 1,1) from fwRelatorioLayoutGrid ");
                strSQL.AppendLine(" Insert into fwRelatorioLayoutGrid(IdSequencia, TipoRelatorio, TipoVisualizacao, Titulo, ");
                strSQL.AppendLine(" IdRelatorio, IdLayout, Tabela, XmlConfiguracao, XmlCampos)             ");
                strSQL.AppendLine(" Values (@IdSequencia, @TipoRelatorio, @TipoVisualizacao, @Titulo, ");
                strSQL.AppendLine(" @IdRelatorio, @IdLayout, @Tabela, @XmlConfiguracao, @XmlCampos) ");
                // The final select returns the new id as a one-row result, which Executar brings
                // back as the DataTable read below.
                strSQL.AppendLine(" Select @IdSequencia IdSequencia");
                parametros.Add("TipoRelatorio", (int)grid.TipoRelatorio);
                parametros.Add("TipoVisualizacao", (int)grid.TipoVisualizacao);
                parametros.Add("Titulo", grid.Titulo);
                parametros.Add("IdRelatorio", grid.IdRelatorio);
                parametros.Add("IdLayout", grid.IdLayout);
                parametros.Add("Tabela", grid.Tabela);
                parametros.Add("XmlConfiguracao", grid.XmlConfiguracao);
                parametros.Add("XmlCampos", grid.XmlCampos);
            }
            DataTable dt = comando.Executar(strSQL.ToString(), parametros);
            if (dt.Rows.Count > 0)
                return Convert.ToInt32(dt.Rows[0]["IdSequencia"]);
            else
                return -1; 
        }

        /// <summary>
        /// Deletes one saved grid by id. An id with no row deletes nothing, and the executor's
        /// result is ignored.
        /// </summary>
        public void ExcluirGrid(int idSequencia)
        {
            StringBuilder strSQL = new StringBuilder();
            var comando = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
            Dictionary<string, object> parametros = new Dictionary<string, object>();
            strSQL.Clear();
            strSQL.AppendLine(" Delete from fwRelatorioLayoutGrid ");
            strSQL.AppendLine(" Where IdSequencia = @IdSequencia ");
            parametros.Add("IdSequencia", idSequencia);
            comando.Executar(strSQL.ToString(),parametros);
        }
    }
}
