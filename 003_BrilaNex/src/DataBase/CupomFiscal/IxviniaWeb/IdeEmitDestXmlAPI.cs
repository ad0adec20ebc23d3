/*
 * Fills the emitter, recipient and delivery sections of a fiscal receipt model (satModel) from the
 * database, for the document identified by obnf. Each step builds a SQL query by hand, reads the
 * first returned row into a model object, and logs the row as XML. The steps share state and must
 * run in order. GetDadosEmitente sets UfEmitente, which the recipient query uses.
 * GetDadosDestinatario stores the delivery address in EnderecoEntrega, which GetDadosEntrega then
 * reads. Each method returns false when its query finds no row or throws, after logging any
 * exception through gestor.log.
 */
using BrilaNex.SatFrame;
using System;
using System.Data;
using System.IO;
using System.Text;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;

namespace BrilaNex.DataBase.CupomFiscal.IxviniaWeb
{
    public class IdeEmitDestXmlAPI : IdeEmitDestXmlFactory
    {

        /// <summary>
        /// dtEmitente and dtDestinatario keep the last query result of their methods. They are
        /// renamed "emit" and "dest" so the XML written to the log has those element names.
        /// </summary>
        DataTable dtEmitente, dtDestinatario, dtEntrega;
        /// <summary>
        /// Holds an anonymous object built in GetDadosDestinatario. It is dynamic so
        /// GetDadosEntrega can read its properties by name. It stays null until a recipient row has
        /// been read.
        /// </summary>
        dynamic EnderecoEntrega;

        public IdeEmitDestXmlAPI(ObGestor gestor) : base(gestor)
        {
            // Keeps the manager that every method uses for queries, configuration and logging.
            this.gestor = gestor;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal. For example,
        /// O'Brien becomes O''Brien. A null value gives an empty string.
        /// </summary>
        private static string EscapeSql(object valor)
        {
            string texto = Convert.ToString(valor);
            return texto == null ? "" : texto.Replace("'", "''");
        }

        /// <summary>
        /// Loads the emitter row for obnf.EmpresaMestre into satModel.InfoEmitente and sets
        /// UfEmitente. It returns true only when a row was found and mapped without an exception.
        /// </summary>
        protected override Boolean GetDadosEmitente()
        {
            Boolean retorno = false;
            try
            {
                StringBuilder strSql = new StringBuilder();

                strSql.Clear();
                strSql.AppendLine("Select");
                strSql.AppendLine("  Ent.IdEntidade,");
                strSql.AppendLine("  Ent.NumCNPJ,");
                strSql.AppendLine("  Ent.RazaoSocial,");
                strSql.AppendLine("  Ent.NumInscricaoEstadual as IE,");
                strSql.AppendLine("  Ent.NomeFantasia,");
                strSql.AppendLine("  Ent.NumInscricaoMunicipal as IM,");
                strSql.AppendLine("  Ent.Logradouro as Endereco,");
                strSql.AppendLine("  Ent.Numero,");
                strSql.AppendLine("  Ent.Complemento,");
                strSql.AppendLine("  Ent.Bairro,");
                strSql.AppendLine("  Ent.CEP,");
                strSql.AppendLine("  Ent.TelefoneCom1, ");
                // ISNULL gives empty or zero defaults when the left join finds no city, so the UF
                // and city columns are never null.
                strSql.AppendLine("  ISNULL(Cid.IdEstado, '') as UF,");
                strSql.AppendLine("  ISNULL(Cid.CodigoIBGE, 0) as CodMunicipioIBGE,");
                strSql.AppendLine("  ISNULL(Cid.Nome, '') as NomeCidade");
                strSql.AppendLine("  From tbEntidade Ent");
                strSql.AppendLine("  Left Join tbCidade Cid on Ent.IdCidade = Cid.IdCidade");
                // Joins the recipient entity and its city by obnf.CodEntidade. None of their
                // columns are selected, so these joins do not change the mapped fields.
                strSql.AppendLine("  Left Join tbEntidade EntDestinatario on EntDestinatario.IdEntidade = '" + EscapeSql(obnf.CodEntidade) + "'");
                strSql.AppendLine("  Left Join tbCidade CidDestinatario on CidDestinatario.IdCidade = EntDestinatario.IdCidade");
                strSql.AppendLine("  WHERE Ent.IdEntidade='" + EscapeSql(obnf.EmpresaMestre) + "'");

                dtEmitente = gestor.ExecuteQuery1(strSql.ToString());

                if (dtEmitente.Rows.Count > 0)
                {
                    // This runs before UfEmitente is assigned below, so it logs whatever value the
                    // field already held.
                    gestor.log.write("UF EMITENTE: " + this.UfEmitente);

                    dtEmitente.TableName = "emit";

                    // Only the first row is used, even if the WHERE clause matches more than one.
                    DataRow row = dtEmitente.Rows[0];

                    satModel.InfoEmitente = new InfoEmitente();
                    satModel.InfoEmitente.NumCpfCnpj = Funcoes.GetValueString(row["NumCNPJ"]);
                    satModel.InfoEmitente.RazaoSocial = Funcoes.GetValueString(row["RazaoSocial"]);
                    satModel.InfoEmitente.NumInscricaoEstadual = Funcoes.GetValueString(row["IE"]);
                    satModel.InfoEmitente.NomeFantasia = Funcoes.GetValueString(row["NomeFantasia"]);
                    satModel.InfoEmitente.NumInscricaoMunicipal = Funcoes.GetValueString(row["IM"]);
                    satModel.InfoEmitente.NomeMunicipio = Funcoes.GetValueString(row["NomeCidade"]);
                    satModel.InfoEmitente.Logradouro = Funcoes.GetValueString(row["Endereco"]);
                    satModel.InfoEmitente.Numero = Funcoes.GetValueString(row["Numero"]);
                    satModel.InfoEmitente.Complemento = Funcoes.GetValueString(row["Complemento"]);
                    satModel.InfoEmitente.Bairro = Funcoes.GetValueString(row["Bairro"]);
                    // The hyphen is removed before the integer conversion. For example,
                    // "12345-678" becomes 12345678.
                    satModel.InfoEmitente.Cep = Funcoes.GetValueInt(Convert.ToString(row["CEP"]).Replace("-", ""));
                    // Stored on the instance because GetDadosDestinatario puts this UF into its
                    // tbEstado join.
                    this.UfEmitente = Funcoes.GetValueString(row["UF"]);
                    satModel.InfoEmitente.UF = UfEmitente;
                    // These two values are fixed and do not depend on the database row.
                    satModel.InfoEmitente.RateioDescontoIssqn = "N";
                    satModel.InfoEmitente.CodigoRegimeTributario = "3";

                    // The CNPJ, IE and IM read from the row above are replaced by the values in
                    // gestor.ConfiguracaoEmitente, so the configuration wins.
                    satModel.InfoEmitente.NumCpfCnpj = gestor.ConfiguracaoEmitente.CNPJ_CLI;
                    satModel.InfoEmitente.NumInscricaoEstadual = gestor.ConfiguracaoEmitente.IE;
                    satModel.InfoEmitente.NumInscricaoMunicipal = gestor.ConfiguracaoEmitente.IM;

                    using (StringWriter wr = new StringWriter())
                    {
                        dtEmitente.WriteXml(wr);
                        gestor.log.write("EMITENTE: " + wr.ToString());
                    }

                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return retorno;
        }

        /// <summary>
        /// Loads the recipient entity obnf.CodEntidade with its billing and delivery addresses. It
        /// maps the identity into satModel.InfoDestinatario and keeps the delivery address for
        /// GetDadosEntrega.
        /// </summary>
        protected override Boolean GetDadosDestinatario()
        {
            Boolean retorno = false;
            try
            {
                StringBuilder strSql = new StringBuilder();
                strSql.Clear();
                strSql.AppendLine("Select ");
                strSql.AppendLine("Ent.IdEntidade as Codigo, ");
                strSql.AppendLine("Ent.NumCNPJ, ");
                strSql.AppendLine("Ent.RazaoSocial,  ");
                strSql.AppendLine("Ent.NumInscricaoEstadual as IE, ");
                strSql.AppendLine("Ent.Logradouro as Endereco, ");
                strSql.AppendLine(" ");
                strSql.AppendLine("Ent.TipoPessoa as TipoPessoa, ");
                strSql.AppendLine("Ent.Endereco as EnderecoPrincipal, ");
                strSql.AppendLine("Ent.Numero as NumeroEndereco, ");
                strSql.AppendLine("Ent.Complemento, ");
                strSql.AppendLine("Ent.Bairro, ");
                strSql.AppendLine("Ent.CEP, ");
                strSql.AppendLine("Ent.TelefoneCom1 as Telefone1, ");
                strSql.AppendLine("Ent.TipoIndicadorIE, ");
                strSql.AppendLine("ISNULL(Cid.IdEstado, '') as UF, ");
                strSql.AppendLine("ISNULL(Cid.CodigoIBGE, 0) as CodMunicipioIBGE, ");
                strSql.AppendLine("ISNULL(Cid.Nome, '') as NomeCidade, ");
                strSql.AppendLine(" ");
                strSql.AppendLine("EntEntrega.Endereco as EntEndEntrega, ");
                strSql.AppendLine("EntEntrega.Bairro as EntBairroEntrega, ");
                strSql.AppendLine("EntEntrega.Complemento EntComplementoEntrega, ");
                strSql.AppendLine("CidEntrega.Nome as NomeCidadeEntrega, ");
                strSql.AppendLine("CidEntrega.IdEstado as EstadoEntrega, ");
                strSql.AppendLine(" ");
                strSql.AppendLine("EntCobranca.Endereco as EnderecoCobranca, ");
                strSql.AppendLine("EntCobranca.Bairro   as BairroCobranca, ");
                strSql.AppendLine("Ent.Complemento, ");
                strSql.AppendLine("CidCobranca.Nome as NomeCidadeCobranca, ");
                strSql.AppendLine(" ");
                strSql.AppendLine("EntCobranca.Cep as CepCobranca, ");
                strSql.AppendLine("CidCobranca.IdEstado as EstadoCobranca, ");
                strSql.AppendLine(" ");
                strSql.AppendLine("ISNULL(Ent.NumSuframa, '') as NumeroSUFRAMA ");
                strSql.AppendLine("From tbEntidade Ent ");
                strSql.AppendLine("Left Join tbCidade Cid on Ent.IdCidade = Cid.IdCidade ");
                // IdTipoEndereco 1 is joined as the billing address and 2 as the delivery address.
                // If an entity has several addresses of one type, one recipient can return several
                // rows, and only the first is used.
                strSql.AppendLine("Left Join tbEnderecoEntidade as EntCobranca ON EntCobranca.IdEntidade=Ent.IdEntidade AND EntCobranca.IdTipoEndereco=1 ");
                strSql.AppendLine("Left Join tbEnderecoEntidade as EntEntrega ON EntEntrega.IdEntidade=Ent.IdEntidade AND EntEntrega.IdTipoEndereco=2 ");
                strSql.AppendLine("   ");
                strSql.AppendLine("Left Join tbCidade CidCobranca on EntCobranca.IdCidade = CidCobranca.IdCidade ");
                strSql.AppendLine("Left Join tbCidade CidEntrega on EntEntrega.IdCidade = CidEntrega.IdCidade ");
                // The emitter's UF comes from GetDadosEmitente, so that method has to run first
                // for this join to match.
                strSql.AppendLine("Left Join tbEstado Est on Est.IdEstado = '" + EscapeSql(UfEmitente) + "' ");
                strSql.AppendLine("and Est.IdEstado = Cid.IdEstado ");
                strSql.AppendLine("Where ");
                strSql.AppendLine("Ent.IdEntidade =  '" + EscapeSql(obnf.CodEntidade) + "' ");



                dtDestinatario = gestor.ExecuteQuery1(strSql.ToString());

                if (dtDestinatario.Rows.Count > 0)
                {
                    DataRow row = dtDestinatario.Rows[0];

                    satModel.InfoDestinatario = new InfoDestinatario();
                    satModel.InfoDestinatario.NumCpfCnpj = Funcoes.GetValueString(row["NumCNPJ"]);
                    satModel.InfoDestinatario.RazaoSocial = Funcoes.GetValueString(row["RazaoSocial"]);
                    // A delivery street of one character or less is stored as empty. For example,
                    // "." becomes "", and GetDadosEntrega then skips the delivery section.
                    EnderecoEntrega = new {
                        Municipio = Funcoes.GetValueString(row["NomeCidadeEntrega"]),
                        Logradouro = Funcoes.GetValueString(row["EntEndEntrega"]).Length <= 1 ? "" : Funcoes.GetValueString(row["EntEndEntrega"]),
                        Bairro = Funcoes.GetValueString(row["EntBairroEntrega"]),
                        UF = Funcoes.GetValueString(row["EstadoEntrega"]),
                        EntEndEntrega = Funcoes.GetValueString(row["EntEndEntrega"]),
                        EntComplementoEntrega = Funcoes.GetValueString(row["EntComplementoEntrega"])
                    };

                    gestor.log.write("CPF/CNPJ DEST BASE >: " + satModel.InfoDestinatario.NumCpfCnpj);

                    // A non-empty Observacao overrides the database CNPJ/CPF and clears the
                    // company name. For example, "CNPJ/CPF: 12.345.678/0001-90" becomes
                    // "12345678000190".
                    if (obnf != null && obnf.Observacao != null && obnf.Observacao.Length > 0)
                    {
                        gestor.log.write("GERANDO CNPJ/CPF da Observacao: " + obnf.Observacao);
                        satModel.InfoDestinatario.NumCpfCnpj = obnf.Observacao.Replace("CNPJ/CPF:", "").Trim().Replace(".", "").Replace("-", "").Replace("/", "");
                        satModel.InfoDestinatario.RazaoSocial = null;
                    }
                    else if (satModel.InfoDestinatario.NumCpfCnpj.Length == 0 || Convert.ToInt64(satModel.InfoDestinatario.NumCpfCnpj) == 0)
                    {
                        satModel.InfoDestinatario.NumCpfCnpj = "";
                        satModel.InfoDestinatario.RazaoSocial = null;
                    }



                    // The person type is chosen by length alone. A 14-digit CNPJ gives "J", while
                    // an 11-digit CPF or an empty value gives "F".
                    if (satModel.InfoDestinatario.NumCpfCnpj.Length > 11)
                    {
                        satModel.InfoDestinatario.TipoPessoa = "J";
                    }
                    else
                    {
                        satModel.InfoDestinatario.TipoPessoa = "F";
                    }

                    dtDestinatario.TableName = "dest";

                    using (StringWriter wr = new StringWriter())
                    {
                        dtDestinatario.WriteXml(wr);
                        gestor.log.write("DESTINATARIO: " + wr.ToString());
                    }

                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return retorno;
        }

        /// <summary>
        /// Copies the delivery address kept by GetDadosDestinatario into satModel.InfoEntrega, but
        /// only when a street is present.
        /// </summary>
        protected override Boolean GetDadosEntrega()
        {
            Boolean retorno = false;
            try
            {
                // EnderecoEntrega is null when no recipient row was read, and Logradouro is empty
                // after the one-character rule. In both cases no InfoEntrega is created.
                if (EnderecoEntrega != null && !String.IsNullOrEmpty(EnderecoEntrega.Logradouro))
                {
                    satModel.InfoEntrega = new InfoEntrega();
                    // Each field is filled only if blank; new InfoEntrega() leaves them null.
                    if (String.IsNullOrWhiteSpace(satModel.InfoEntrega.Logradouro))
                    {
                        satModel.InfoEntrega.Logradouro = EnderecoEntrega.Logradouro;
                    }
                    if (String.IsNullOrWhiteSpace(satModel.InfoEntrega.Bairro))
                    {
                        satModel.InfoEntrega.Bairro = EnderecoEntrega.Bairro;
                    }
                    if (String.IsNullOrWhiteSpace(satModel.InfoEntrega.NomeMunicipio))
                    {
                        satModel.InfoEntrega.NomeMunicipio = EnderecoEntrega.Municipio;
                    }
                    if (String.IsNullOrWhiteSpace(satModel.InfoEntrega.UF))
                    {
                        satModel.InfoEntrega.UF = EnderecoEntrega.UF;
                    }
                    // Unlike the fields above, Complemento is assigned without checking whether it
                    // is blank.
                    satModel.InfoEntrega.Complemento = EnderecoEntrega.EntComplementoEntrega;
                    // The street number is always set to the fixed value "1" and is not taken from
                    // the database.
                    satModel.InfoEntrega.Numero = "1";
                }
                gestor.log.write("NAO POSSUE ENTREGA");
                // Returns true whether or not a delivery section was set. Only an exception leads
                // to the false return below.
                return true;
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return retorno;
        }
    }
}
