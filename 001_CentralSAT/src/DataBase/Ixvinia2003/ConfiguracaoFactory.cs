/*
 * Reads and writes per-company configuration text for the SAT module, and loads the issuer's
 * registration data. The abstract ConfiguracaoFactory picks the backend through getInstancia from
 * gestor.IsWebApi. Callers then use the named helpers, which pass a fixed row name to the abstract
 * getConfiguracao. ConfiguracaoDAO runs SQL through gestor.gerDB: it returns the Configuracao
 * column of the matching SatConfiguracoes row, or builds an ObEmitenteSistema from the Entidades
 * table. The static update writes through gestor.ExecuteQuery1 and takes the company from
 * Parametros.IdEmpresa, not from an argument.
 */
using System;
using System.Text;
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System.Data;
using CentralSAT.DataBase.IxviniaWeb;

namespace CentralSAT.DataBase.Ixvinia2003
{
    public abstract class ConfiguracaoFactory
    {
        /// <summary>
        /// Implementations return the stored text of the row named nome for company IdEmpresa; the
        /// DAO version returns "" when no such row exists.
        /// </summary>
        public abstract string getConfiguracao(int IdEmpresa, string nome, ObGestor gestor);
        public abstract ObEmitenteSistema getConfiguracaoEmitenteSistema(int IdEmpresa, ObGestor gestor);

        /// <summary>
        /// A new backend object is returned on every call, chosen by gestor.IsWebApi.
        /// </summary>
        public static ConfiguracaoFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
                return new ConfiguracaoAPI();

            return new ConfiguracaoDAO();
        }

        /// <summary>
        /// Reads the row named "SAT" for the company.
        /// </summary>
        public string getConfiguracaoGeral(int IdEmpresa, ObGestor gestor)
        {
            return getConfiguracao(IdEmpresa, "SAT", gestor);
        }

        /// <summary>
        /// Reads the row named "EMITENTE", the same row that atualizaConfiguracaoEmitente
        /// overwrites.
        /// </summary>
        public string getConfiguracaoEmitente(int IdEmpresa, ObGestor gestor)
        {
            return getConfiguracao(IdEmpresa, "EMITENTE", gestor);
        }

        /// <summary>
        /// This is a plain UPDATE keyed on Parametros.IdEmpresa, so nothing is written when the
        /// company has no EMITENTE row yet.
        /// </summary>
        public static void atualizaConfiguracaoEmitente(string confEmitente, ObGestor gestor)
        {
            if (confEmitente != null)
            {
                // Doubling single quotes keeps the text inside the SQL literal, for example d'agua
                // becomes d''agua. A null value concatenates as nothing, which sets Configuracao
                // to ''.
                confEmitente = confEmitente.Replace("'", "''");
            }

            string sql = "UPDATE SatConfiguracoes SET Configuracao='" + confEmitente + "' WHERE Nome='EMITENTE' AND IdEmpresa=" + Parametros.IdEmpresa;

            gestor.ExecuteQuery1(sql);
        }
    }

    public class ConfiguracaoDAO : ConfiguracaoFactory
    {
        /// <summary>
        /// Failures are logged and rethrown, so callers see the error. A missing row only logs a
        /// line and yields "".
        /// </summary>
        public override string getConfiguracao(int IdEmpresa, string nome, ObGestor gestor)
        {
            string resposta = "";

            try
            {
                // A null name concatenates as nothing, which produces Nome=''.
                string nomeSql = nome == null ? null : nome.Replace("'", "''");
                string sql = "SELECT Configuracao FROM SatConfiguracoes WHERE Nome='" + nomeSql + "' AND IdEmpresa=" + IdEmpresa;

                DataTable dt = gestor.gerDB.executeQuery1(sql);
                if (dt.Rows.Count > 0)
                {
                    // Field<string> yields null for a DBNull cell, so an existing row with no text
                    // returns null rather than "".
                    resposta = dt.Rows[0].Field<string>(0);
                }
                else
                {
                    gestor.log.write("NÃO EXISTEM CONFIGURAÇÔES");
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getConfiguracao", ex);
                throw ex;
            }

            return resposta;
        }
        /// <summary>
        /// Returns null with a log line when the entity row is missing. The city comes from a LEFT
        /// JOIN, so a missing city still yields a row, with an empty city name.
        /// </summary>
        public override ObEmitenteSistema getConfiguracaoEmitenteSistema(int IdEmpresa, ObGestor gestor)
        {
            ObEmitenteSistema obEmit = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                // Pads the id to six digits, so company 12 becomes "000012" and the entity code
                // searched below is M000012.
                string IdEmpStr = Convert.ToString(IdEmpresa).PadLeft(6, '0');

                // COALESCE turns missing columns into '', so the Field<string> reads below get
                // text. This also keeps the Replace on NumInscricao from seeing null.
                sb.AppendLine(" SELECT COALESCE(RazaoSocial, '') RazaoSocial, COALESCE(NomeFantasia, '') NomeFantasia, ");
                sb.AppendLine(" COALESCE(cast(NumCNPJ as varchar(30)), '') NumCNPJ, COALESCE(NumInscricao, '') NumInscricao, COALESCE(NumInscricaoMunicipal, '') NumInscricaoMunicipal, ");
                sb.AppendLine(" COALESCE(Telefone1, '') Telefone1, COALESCE(cid.Nome, '') NomeCidade, COALESCE(Endereco, '') Endereco");
                sb.AppendLine(" FROM Entidades ent ");
                sb.AppendLine(" LEFT JOIN Cidades cid ON cid.Codigo = ent.CodCidade ");
                sb.Append(" WHERE ent.Codigo = 'M").Append(IdEmpStr).AppendLine("'");

                DataTable dt = gestor.gerDB.executeQuery1(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    obEmit = new ObEmitenteSistema();
                    obEmit.CNPJ_CLI = dt.Rows[0].Field<string>("NumCNPJ");
                    obEmit.RazaoSocial = dt.Rows[0].Field<string>("RazaoSocial");
                    obEmit.NomeFantasia = dt.Rows[0].Field<string>("NomeFantasia");
                    // Dots are removed and the result trimmed, so "123.456.789 " becomes
                    // "123456789".
                    obEmit.IE = dt.Rows[0].Field<string>("NumInscricao").Replace(".", "").Trim();
                    obEmit.IM = dt.Rows[0].Field<string>("NumInscricaoMunicipal");
                    obEmit.Telefone = dt.Rows[0].Field<string>("Telefone1");
                    obEmit.Cidade = dt.Rows[0].Field<string>("NomeCidade");
                    obEmit.Endereco = dt.Rows[0].Field<string>("Endereco");
                    return obEmit;
                }
                else
                {
                    gestor.log.write("NÃO ENCONTROU DADOS DA EMPRESA NO SISTEMA");
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getConfiguracao", ex);
                throw ex;
            }

            return obEmit;
        }
    }
}
