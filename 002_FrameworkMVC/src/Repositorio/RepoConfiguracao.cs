/*
 * RepoConfiguracao keeps one state string per object of a form in tbConfigObjetoUsuario, scoped to
 * the current user and company taken from ConfigurationApplication, and can save, delete, read one
 * or read all of them; RepoCriptografia.ChavePublica returns a constant literal. Every
 * RepoConfiguracao method builds a new ExecutorConsultaSimples on the NHibernate connection
 * string, runs parameterized SQL and rethrows any failure as IxviniaWebException. UsuarioAtual and
 * EmpresaAtual must be set before any call, since each method dereferences both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using FrameworkMVC.Code;
using FrameworkMVC.Classes;
using Utils;

namespace FrameworkMVC.Repositorio
{
    public class RepoCriptografia
    {
        public string ChavePublica() {
            return "CHAVE_CRIPTOGRAFIA_PLACEHOLDER";
        }
    }

    public class RepoConfiguracao
    {
        public void GravarEstadoObjeto(string idFormulario, string idObjeto, string estado) {
            try {
                // A fresh executor per call; nothing is held between calls.
                ExecutorConsultaSimples exec = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
                var sb = new System.Text.StringBuilder();
                sb.Clear();
                // One batch: updates Estado where the four key columns match, otherwise inserts a
                // row, so saving the same ids again overwrites rather than adds a row.
                sb.AppendLine(" if exists (select top 1 1 from tbConfigObjetoUsuario ");
                sb.AppendLine(" where IdUsuario = @IdUsuario ");
                sb.AppendLine(" and IdEmpresa = @IdEmpresa ");
                sb.AppendLine(" and IdFormulario = @IdFormulario ");
                sb.AppendLine(" and IdObjeto = @IdObjeto) ");
                sb.AppendLine(" Begin ");
                sb.AppendLine("    Update tbConfigObjetoUsuario ");
                sb.AppendLine("    Set Estado = @Estado ");
                sb.AppendLine("    where IdUsuario = @IdUsuario ");
                sb.AppendLine("      and IdEmpresa = @IdEmpresa ");
                sb.AppendLine("      and IdFormulario = @IdFormulario ");
                sb.AppendLine("      and IdObjeto = @IdObjeto ");
                sb.AppendLine(" End ");
                sb.AppendLine(" Else ");
                sb.AppendLine(" Begin ");
                sb.AppendLine("    Insert into tbConfigObjetoUsuario ");
                sb.AppendLine("    (IdUsuario, IdEmpresa, IdFormulario, IdObjeto, Estado) ");
                sb.AppendLine("    Values ");
                sb.AppendLine("    (@IdUsuario, @IdEmpresa, @IdFormulario, @IdObjeto, @Estado) ");
                sb.AppendLine(" End ");

                // Keys are the SQL placeholders without the @ sign; the form and object ids are
                // passed as strings.
                var pars = new Dictionary<string, object>();
                // A null current user or company throws here and is rewrapped by the catch below.
                pars.Add("IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario);
                pars.Add("IdEmpresa", ConfigurationApplication.EmpresaAtual.IdEmpresa);
                pars.Add("IdFormulario", idFormulario);
                pars.Add("IdObjeto", idObjeto);
                pars.Add("Estado", estado);

                exec.Executar(sb.ToString(), pars);
            } catch (Exception ex) {
                // Only the caught exception's message is carried into the new exception.
                throw new IxviniaWebException("Erro ao gravar estado do objeto. GravarEstadoObjeto. Erro: " + ex.Message);
            }
		}

		/// <summary>
		/// Removes the saved state for this form object; when no row matches, nothing is deleted,
		/// and GetEstadoObjeto then returns an empty string.
		/// </summary>
		public void ExcluirEstadoObjeto(string idFormulario, string idObjeto) {
			try {
				ExecutorConsultaSimples exec = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
				var sb = new System.Text.StringBuilder();
				sb.Clear();
				sb.AppendLine(" Delete from tbConfigObjetoUsuario ");
				sb.AppendLine(" where IdUsuario = @IdUsuario ");
				sb.AppendLine("   and IdEmpresa = @IdEmpresa ");
				sb.AppendLine("   and IdFormulario = @IdFormulario ");
				sb.AppendLine("   and IdObjeto = @IdObjeto ");

				var pars = new Dictionary<string, object>();
				pars.Add("IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario);
				pars.Add("IdEmpresa", ConfigurationApplication.EmpresaAtual.IdEmpresa);
				pars.Add("IdFormulario", idFormulario);
				pars.Add("IdObjeto", idObjeto);

				exec.Executar(sb.ToString(), pars);
			} catch (Exception ex) {
				throw new IxviniaWebException("Erro ao excluir estado do objeto. ExcluirEstadoObjeto. Erro: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns Estado from the first matching row, or an empty string when none exists.
		/// </summary>
		public string GetEstadoObjeto(string idFormulario, string idObjeto) {
            try {
                ExecutorConsultaSimples exec = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
                var sb = new System.Text.StringBuilder();
                sb.Clear();
                sb.AppendLine(" Select Estado from tbConfigObjetoUsuario ");
                sb.AppendLine(" Where IdUsuario = @IdUsuario ");
                sb.AppendLine("   And IdEmpresa = @IdEmpresa ");
                sb.AppendLine("   And IdFormulario = @IdFormulario ");
                sb.AppendLine("   And IdObjeto = @IdObjeto ");

                var pars = new Dictionary<string, object>();
                pars.Add("IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario);
                pars.Add("IdEmpresa", ConfigurationApplication.EmpresaAtual.IdEmpresa);
                pars.Add("IdFormulario", idFormulario);
                pars.Add("IdObjeto", idObjeto); 

                DataTable dt = exec.Executar(sb.ToString(), pars);
                // Convert.ToString turns a database NULL into an empty string as well, so callers
                // cannot tell a missing row from a NULL Estado.
                return (dt.Rows.Count > 0) ? Convert.ToString(dt.Rows[0]["Estado"]) : string.Empty;
            } catch (Exception ex) {
                // Same message text as GetEstadoObjetosFormulario, so the text alone does not show
                // which read failed.
                throw new IxviniaWebException("Erro ao acessar estado do objeto. RepoConfiguracao. Erro: " + ex.Message);
            }
        }

		/// <summary>
		/// Returns the raw table with IdObjeto and Estado columns, one row per object saved for
		/// this form under the current user and company; callers map the rows themselves.
		/// </summary>
		public DataTable GetEstadoObjetosFormulario(string idFormulario) {
			try {
				ExecutorConsultaSimples exec = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
				var sb = new System.Text.StringBuilder();
				sb.Clear();
				sb.AppendLine(" Select IdObjeto, Estado from tbConfigObjetoUsuario ");
				sb.AppendLine(" Where IdUsuario = @IdUsuario ");
				sb.AppendLine("   And IdEmpresa = @IdEmpresa ");
				sb.AppendLine("   And IdFormulario = @IdFormulario ");

				var pars = new Dictionary<string, object>();
				pars.Add("IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario);
				pars.Add("IdEmpresa", ConfigurationApplication.EmpresaAtual.IdEmpresa);
				pars.Add("IdFormulario", idFormulario);

				DataTable dt = exec.Executar(sb.ToString(), pars);
				return dt;
			} catch (Exception ex) {
				throw new IxviniaWebException("Erro ao acessar estado do objeto. RepoConfiguracao. Erro: " + ex.Message);
			}
		}

	}
}
