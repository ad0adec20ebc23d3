using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Login e permissões dos programas, no banco do framework. As permissões de cada programa ficam
    /// por grupo em fwPerfilGrupoPropriedade (Programa, IdPerfilGrupo, Propriedade, Valor) e as ações
    /// CRUD dos formulários em fwPerfilGrupoPropriedadeFormulario (Programa, IdPerfilGrupo,
    /// IdFormulario, Valor).
    /// </summary>
    public class RepoAcesso
    {
        private readonly ExecutorConsultaSimples _executor;

        public RepoAcesso()
        {
            _executor = new ExecutorConsultaSimples(NHibernateHelper.GetConnectionString(), false);
        }

        /// <summary>
        /// Propriedade -> Valor gravados para o programa e grupo.
        /// </summary>
        public Dictionary<string, object> BuscaTodasPropriedade(string programa, int idPerfilGrupo)
        {
            var sql = new StringBuilder();
            sql.AppendLine(" select Propriedade, Valor from fwPerfilGrupoPropriedade ");
            sql.AppendLine(" where Programa = @Programa and IdPerfilGrupo = @IdPerfilGrupo ");

            var dt = _executor.Executar(sql.ToString(), new Dictionary<string, object> { { "Programa", programa }, { "IdPerfilGrupo", idPerfilGrupo } });

            var retorno = new Dictionary<string, object>();
            foreach (DataRow row in dt.Rows)
                retorno[Convert.ToString(row["Propriedade"])] = row["Valor"] == DBNull.Value ? null : row["Valor"];
            return retorno;
        }

        /// <summary>
        /// Linhas com IdFormulario e Valor (ações CRUD, ex.: "101") do programa e grupo.
        /// </summary>
        public DataTable BuscaTodasPropriedadeFormulario(string programa, int idPerfilGrupo)
        {
            var sql = new StringBuilder();
            sql.AppendLine(" select IdFormulario, Valor from fwPerfilGrupoPropriedadeFormulario ");
            sql.AppendLine(" where Programa = @Programa and IdPerfilGrupo = @IdPerfilGrupo ");

            return _executor.Executar(sql.ToString(), new Dictionary<string, object> { { "Programa", programa }, { "IdPerfilGrupo", idPerfilGrupo } });
        }

        /// <summary>
        /// Valor da propriedade para os grupos do usuário logado; null quando não está gravado.
        /// </summary>
        public string BuscaValorPropriedade(string programa, string propriedade)
        {
            var sql = new StringBuilder();
            sql.AppendLine(" select top 1 p.Valor from fwPerfilGrupoPropriedade p ");
            sql.AppendLine(" inner join fwUsuarioPerfilGrupo upg on (upg.IdPerfilGrupo = p.IdPerfilGrupo) ");
            sql.AppendLine(" where upg.IdUsuario = @IdUsuario and p.Programa = @Programa and p.Propriedade = @Propriedade ");

            var dt = _executor.Executar(sql.ToString(), new Dictionary<string, object>
            {
                { "IdUsuario", ConfigurationApplication.UsuarioAtual.IdUsuario },
                { "Programa", programa },
                { "Propriedade", propriedade }
            });

            return dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToString(dt.Rows[0][0]) : null;
        }

        /// <summary>
        /// O grupo tem acesso ao programa quando o menu do programa está liberado para ele.
        /// </summary>
        public bool ExisteAcessoPrograma(int idPerfilGrupo, string programa)
        {
            var dt = _executor.Executar(" select count(*) from fwPerfilGrupoMenu where IdPerfilGrupo = @IdPerfilGrupo and IdMenu = @IdMenu ",
                new Dictionary<string, object> { { "IdPerfilGrupo", idPerfilGrupo }, { "IdMenu", programa } });

            return Convert.ToInt32(dt.Rows[0][0]) > 0;
        }

        /// <summary>
        /// Substitui, numa transação, as permissões gravadas do programa e grupo; false se a gravação falhar.
        /// </summary>
        public bool GravarPropriedadesBanco(string programa, int idPerfilGrupo, List<Permissao> permissoes, List<PermissaoCrud> permissoesCrud)
        {
            using (var conexao = new SqlConnection(_executor.ConnectionString))
            {
                conexao.Open();
                var transacao = conexao.BeginTransaction();
                try
                {
                    var chave = new Dictionary<string, object> { { "Programa", programa }, { "IdPerfilGrupo", idPerfilGrupo } };
                    Executar(conexao, transacao, " delete from fwPerfilGrupoPropriedade where Programa = @Programa and IdPerfilGrupo = @IdPerfilGrupo ", chave);
                    Executar(conexao, transacao, " delete from fwPerfilGrupoPropriedadeFormulario where Programa = @Programa and IdPerfilGrupo = @IdPerfilGrupo ", chave);

                    foreach (var permissao in permissoes ?? new List<Permissao>())
                    {
                        Executar(conexao, transacao,
                            " insert into fwPerfilGrupoPropriedade (Programa, IdPerfilGrupo, Propriedade, Valor) values (@Programa, @IdPerfilGrupo, @Propriedade, @Valor) ",
                            new Dictionary<string, object> { { "Programa", programa }, { "IdPerfilGrupo", idPerfilGrupo }, { "Propriedade", permissao.Nome }, { "Valor", Convert.ToString(permissao.ValorBanco) } });
                    }

                    foreach (var permissaoCrud in permissoesCrud ?? new List<PermissaoCrud>())
                    {
                        Executar(conexao, transacao,
                            " insert into fwPerfilGrupoPropriedadeFormulario (Programa, IdPerfilGrupo, IdFormulario, Valor) values (@Programa, @IdPerfilGrupo, @IdFormulario, @Valor) ",
                            new Dictionary<string, object> { { "Programa", programa }, { "IdPerfilGrupo", idPerfilGrupo }, { "IdFormulario", permissaoCrud.IdFormulario }, { "Valor", Convert.ToString(permissaoCrud.ValorBanco) } });
                    }

                    transacao.Commit();
                    return true;
                }
                catch (Exception)
                {
                    transacao.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Linhas com IdUsuario e IdEmpresa do usuário. Para o usuário de suporte (apelido
        /// "IXVINIA-nome") retorna o usuário IXVINIA sem conferir a senha, que é conferida com a
        /// senha dinâmica (GetSenhaDinamicaUsuario).
        /// </summary>
        public DataTable ValidarLogin(string apelido, string senha, string usuarioIxvinia)
        {
            if (!string.IsNullOrEmpty(usuarioIxvinia))
                return _executor.Executar(" select IdUsuario, IdEmpresa from fwUsuario where Apelido = @Apelido ",
                    new Dictionary<string, object> { { "Apelido", "IXVINIA" } });

            return _executor.Executar(" select IdUsuario, IdEmpresa from fwUsuario where Apelido = @Apelido and Senha = @Senha ",
                new Dictionary<string, object> { { "Apelido", apelido }, { "Senha", senha } });
        }

        /// <summary>
        /// Senha dinâmica vigente do colaborador de suporte (fwSenhaDinamica), ou "" se não houver.
        /// </summary>
        public string GetSenhaDinamicaUsuario(string usuario)
        {
            var sql = new StringBuilder();
            sql.AppendLine(" select top 1 Senha from fwSenhaDinamica ");
            sql.AppendLine(" where Usuario = @Usuario and DataValidade >= getdate() ");
            sql.AppendLine(" order by DataValidade desc ");

            var dt = _executor.Executar(sql.ToString(), new Dictionary<string, object> { { "Usuario", usuario } });
            return dt.Rows.Count > 0 ? Convert.ToString(dt.Rows[0][0]) : string.Empty;
        }

        /// <summary>
        /// Confere se o banco do framework está configurado e tem as tabelas do login.
        /// </summary>
        public bool ValidarSchemaBancoLogin(out string msgError)
        {
            msgError = string.Empty;

            if (string.IsNullOrEmpty(_executor.ConnectionString))
            {
                msgError = "Sessão expirada. O servidor necessita que a página seja atualizada. Por favor informe novamente os dados de login.";
                return false;
            }

            var dt = _executor.Executar(" select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_NAME in ('fwUsuario', 'fwEmpresa', 'fwUsuarioPerfilGrupo') ");
            if (Convert.ToInt32(dt.Rows[0][0]) < 3)
            {
                msgError = "O banco de dados do framework não possui as tabelas de login (fwUsuario, fwEmpresa, fwUsuarioPerfilGrupo).";
                return false;
            }

            return true;
        }

        private static void Executar(SqlConnection conexao, SqlTransaction transacao, string sql, Dictionary<string, object> parametros)
        {
            using (var cmd = new SqlCommand(sql, conexao, transacao))
            {
                foreach (var parametro in parametros)
                    cmd.Parameters.AddWithValue(parametro.Key, parametro.Value ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
