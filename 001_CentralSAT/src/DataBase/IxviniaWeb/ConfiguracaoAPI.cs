/*
 * Fetches company configuration for the SAT service through the web API path. getConfiguracao
 * sends a ConfiguracaoSatBO with the company id, a name and the SAT access token through
 * gestor.gerAPI.executaConsulta, and gets the same type back. It then uses the returned Retorno to
 * decide between handing back the XML and writing a log entry. getConfiguracaoEmitenteSistema
 * instead runs SQL through gestor.ExecuteQuery on the entity and city tables to fill an
 * ObEmitenteSistema for the issuing company. Both methods log failures and return their empty
 * value rather than throwing.
 */
using CentralSAT.DataBase.Ixvinia2003;
using CentralSAT.Objetos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CentralSAT.DataBase.IxviniaWeb
{
    /// <summary>
    /// Outcome carried back by API calls; callers check Sucesso and log Mensagem when it is false.
    /// </summary>
    public class RetornoSatBO
    {
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
    }

    public class ConfiguracaoSatBO
    {
        public string Token { get; set; }
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
        public string xmlConfiguracao { get; set; }
        /// <summary>
        /// Initialised here so that a freshly built request object has a non-null Retorno whose
        /// Sucesso is false.
        /// </summary>
        public RetornoSatBO Retorno = new RetornoSatBO();
    }

    public class QuerySelectSatBO
    {
        public string Token { get; set; }
        public int IdEmpresa { get; set; }
        public string Query { get; set; }
        public Dictionary<string, object> Param { get; set; }
        public System.Data.DataTable dt { get; set; }
        public RetornoSatBO Retorno = new RetornoSatBO();
    }

    public class ConfiguracaoAPI : ConfiguracaoFactory
    {
        public ConfiguracaoAPI() { }

        public override string getConfiguracao(int IdEmpresa, string nome, ObGestor gestor)
        {
            string ret = "";
            try
            {
                ConfiguracaoSatBO xmlBO = new ConfiguracaoSatBO();
                xmlBO.IdEmpresa = IdEmpresa;
                xmlBO.Nome = nome;
                xmlBO.Token = Suporte.Parametros.TokenAcessoSAT;
                // The request object is replaced by the deserialised reply; executaConsulta can
                // also throw, and that lands in the catch below, which leaves ret as an empty
                // string.
                xmlBO = gestor.gerAPI.executaConsulta<ConfiguracaoSatBO>("GetConfiguracao", xmlBO);
                if (xmlBO.Retorno.Sucesso)
                    ret = xmlBO.xmlConfiguracao;
                else
                    gestor.log.write(xmlBO.Retorno.Mensagem);
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getConfiguracao", ex);
            }
            return ret;
        }



        public override ObEmitenteSistema getConfiguracaoEmitenteSistema(int IdEmpresa, ObGestor gestor)
        {
            ObEmitenteSistema obES = null;
            try
            {
                StringBuilder sql = new StringBuilder();
                // Entity ids are the letter M followed by the company id padded to six digits,
                // e.g. 42 gives 'M000042'.
                string paddedStr = Convert.ToString(IdEmpresa).PadLeft(6, '0');
                // ISNULL turns missing column values into empty strings, so the Field<string>
                // reads below return '' rather than null for them.
                sql.AppendLine(" SELECT ISNULL(RazaoSocial, '') RazaoSocial, ISNULL(NomeFantasia, '') NomeFantasia, ");
                sql.AppendLine(" ISNULL(NumCNPJ, '') NumCNPJ, ISNULL(NumInscricaoEstadual, '') NumInscricao, ISNULL(NumInscricaoMunicipal, '') NumInscricaoMunicipal, ");
                sql.AppendLine(" ISNULL(TelefoneRes, '') Telefone1, ISNULL(cid.Nome, '') NomeCidade, ISNULL(Endereco, '') Endereco");
                sql.AppendLine(" FROM tbEntidade ent ");
                sql.AppendLine(" LEFT JOIN tbCidade cid ON cid.IdCidade = ent.IdCidade ");
                sql.Append(" WHERE ent.IdEntidade = 'M").Append(paddedStr).AppendLine("'");


                System.Data.DataTable dtRetorno = gestor.ExecuteQuery(sql.ToString(), null);

                // Only the first row is read; with no row the method logs a message and returns
                // null.
                if (dtRetorno.Rows.Count > 0)
                {
                    obES = new ObEmitenteSistema();
                    obES.CNPJ_CLI = dtRetorno.Rows[0].Field<string>("NumCNPJ");
                    obES.RazaoSocial = dtRetorno.Rows[0].Field<string>("RazaoSocial");
                    obES.NomeFantasia = dtRetorno.Rows[0].Field<string>("NomeFantasia");
                    obES.IE = dtRetorno.Rows[0].Field<string>("NumInscricao");
                    obES.IM = dtRetorno.Rows[0].Field<string>("NumInscricaoMunicipal");
                    obES.Telefone = dtRetorno.Rows[0].Field<string>("Telefone1");
                    obES.Cidade = dtRetorno.Rows[0].Field<string>("NomeCidade");
                    obES.Endereco = dtRetorno.Rows[0].Field<string>("Endereco");
                    return obES;
                }

                else
                    gestor.log.write("NÃO ENCONTROU DADOS DA EMPRESA NO SISTEMA");
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getConfiguracao", ex);
            }
            return obES;
        }
    }
}
