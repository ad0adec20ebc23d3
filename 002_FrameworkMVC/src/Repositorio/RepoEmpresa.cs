/*
 * Reads the active companies from fwEmpresa and returns them as an id-to-name map, rewrapping any
 * failure in the framework exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using FrameworkMVC.Code;

namespace FrameworkMVC.Repositorio
{
    public class RepoEmpresa
    {
        public Dictionary<int, string> GetEmpresasSistema()
        {
            try
            {
                var executor = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);

                var sqlBuilder = new StringBuilder();
                sqlBuilder.Clear();
                sqlBuilder.AppendLine(" select IdEmpresa, Nome from fwEmpresa ");
                sqlBuilder.AppendLine(" where FlagAtiva = 1 ");

                // The query takes no parameters because the FlagAtiva = 1 filter is written into
                // it; an empty result yields an empty map.
                var empresas = executor.Executar(sqlBuilder.ToString(), null);

                var empresasDictionary = new Dictionary<int, string>();
                if (empresas.Rows.Count > 0)
                {
                    foreach (DataRow empresa in empresas.Rows)
                    {
                        // A repeated IdEmpresa makes Add throw, and the catch below turns that
                        // into the framework exception as well.
                        empresasDictionary.Add(Convert.ToInt32(empresa["IdEmpresa"]), Convert.ToString(empresa["Nome"]));
                    }
                }

                return empresasDictionary;
            }
            catch (Exception ex)
            {
                // The new message embeds ex.Message after a fixed prefix naming this method.
                throw new IxviniaWebException(
                    $"Erro ao buscar empresas para parâmetros de relatório. GetEmpresasSistema. Erro: {ex.Message}");
            }
        }
    }
}
