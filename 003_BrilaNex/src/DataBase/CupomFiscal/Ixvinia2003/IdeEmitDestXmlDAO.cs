/*
 * Loads the issuer, recipient and delivery data for a SAT receipt from the database and copies it
 * into the inherited satModel, overriding three steps of IdeEmitDestXmlFactory. Each step builds a
 * SQL string, runs it through gestor.gerDB.executeQuery1, maps the first returned row onto a model
 * object, logs the table as XML and returns true; any exception is logged and the step returns
 * false. The steps share state: UfEmitente, set by GetDadosEmitente, goes into
 * GetDadosDestinatario's query, and rowDestino, set by GetDadosDestinatario, is read by
 * GetDadosEntrega whenever a delivery row exists, so the delivery step depends on the recipient
 * step having run first.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.SatFrame;
using System;
using System.Data;
using System.IO;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class IdeEmitDestXmlDAO : IdeEmitDestXmlFactory
    {
        /// <summary>
        /// Raw results of the last query of each step, kept so their TableName can be set and the
        /// whole table logged as XML.
        /// </summary>
        private DataTable dtEmitente;
        private DataTable dtDestinatario;
        private DataTable dtEntrega;
        /// <summary>
        /// Anonymous object built by GetDadosDestinatario with the recipient's city, UF and
        /// delivery address, typed dynamic so GetDadosEntrega can read its properties; if it is
        /// still null when a delivery row is found, reading it throws and that step returns false.
        /// </summary>
        private dynamic rowDestino;

        #region Construtor
        /// <summary>
        /// Passes gestor to the base constructor and also stores it in the inherited gestor field
        /// used by every query and log call below.
        /// </summary>
        public IdeEmitDestXmlDAO(ObGestor gestor) : base(gestor)
        {
            this.gestor = gestor;
        }
        #endregion

        #region TratarValorSql
        /// <summary>
        /// Turns the value into a string and doubles each single quote so it can sit inside a
        /// quoted SQL literal; for example O'Neil becomes O''Neil. It is applied to the entity
        /// codes and UfEmitente, not to the numeric obnf values concatenated into the queries.
        /// </summary>
        private static string TratarValorSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }
        #endregion

        #region GetDadosEmitente
        /// <summary>
        /// Reads the issuing company, identified by obnf.EmpresaMestre, and fills
        /// satModel.InfoEmitente; returns false when no row matches or the query fails.
        /// </summary>
        protected override bool GetDadosEmitente()
        {
            bool ret = false;
            try
            {
                StringBuilder str = new StringBuilder();
                str.Clear();
                str.AppendLine("Select");
                str.AppendLine("  Ent.Codigo,");
                str.AppendLine("  Ent.NumCNPJ,");
                str.AppendLine("  Ent.RazaoSocial,");
                str.AppendLine("  Ent.NumInscricao as IE,");
                str.AppendLine("  Ent.NomeFantasia,");
                str.AppendLine("  Ent.NumInscricaoMunicipal as IM,");
                str.AppendLine("  EntDestinatario.CodDescricaoProduto as CodDescricaoProduto,");
                str.AppendLine("  Ent.Logradouro as Endereco,");
                str.AppendLine("  Ent.NumeroEndereco,");
                str.AppendLine("  Ent.Complemento,");
                str.AppendLine("  Ent.Bairro,");
                str.AppendLine("  Ent.CEP,");
                str.AppendLine("  Ent.Telefone1,");
                // COALESCE gives a usable default when the issuer has no matching city, so UF and
                // city name come back as empty strings and the IBGE code as 0 instead of null.
                str.AppendLine("  COALESCE(Cid.DDD, '0') as DDD,");
                str.AppendLine("  COALESCE(Cid.CodEstado, '') as UF,");
                str.AppendLine("  COALESCE(Cid.CodIBGE, 0) as CodMunicipioIBGE,");
                str.AppendLine("  COALESCE(Cid.Nome, '') as NomeCidade");
                // IEST takes NumInscricaoSub from Estados for the pair (origin = issuer's state,
                // destination = recipient's state); when that is null or empty it falls back to
                // EstadosEmpresa for the recipient's state and this company; when both are empty
                // the Case yields null.
                str.AppendLine("  ,(Case When COALESCE((Select Est.NumInscricaoSub From Estados Est Where Est.CodDestino = CidDestinatario.CodEstado");
                str.AppendLine("              and Est.CodOrigem = Cid.CodEstado),'') <> '' then");
                str.AppendLine("     (Select Est.NumInscricaoSub From Estados Est Where");
                str.AppendLine("             Est.CodDestino = CidDestinatario.CodEstado");
                str.AppendLine("         and Est.CodOrigem = Cid.CodEstado)");
                str.AppendLine("   Else");
                str.AppendLine("      Case When COALESCE((Select EE.NumInscricaoSub From EstadosEmpresa EE Where");
                str.AppendLine("                       CodDestino = CidDestinatario.CodEstado");
                str.AppendLine("                   and EE.Empresa = " + obnf.IdEmpresa + "), '') <> '' then");
                str.AppendLine("                     (Select EE.NumInscricaoSub From EstadosEmpresa EE Where");
                str.AppendLine("                             EE.CodDestino = CidDestinatario.CodEstado");
                str.AppendLine("                         and EE.Empresa = " + obnf.IdEmpresa + ")");
                str.AppendLine("     End");
                str.AppendLine("   End) as IEST");
                str.AppendLine("From Entidades Ent");
                str.AppendLine("  Left Join Cidades Cid on Ent.CodCidade = Cid.Codigo");
                // The recipient entity is joined only to reach its city's state for the IEST
                // lookup and its CodDescricaoProduto; this join does not restrict the issuer row.
                str.AppendLine("  Left Join Entidades EntDestinatario on EntDestinatario.Codigo = '" + TratarValorSql(obnf.CodEntidade) + "'");
                str.AppendLine("  Left Join Cidades CidDestinatario on CidDestinatario.Codigo = EntDestinatario.CodCidade");        
                str.AppendLine("Where");
                str.AppendLine("  Ent.Codigo = '" + TratarValorSql(obnf.EmpresaMestre) + "'");

                dtEmitente = gestor.gerDB.executeQuery1(str.ToString());
                if (dtEmitente.Rows.Count > 0)
                {
                    gestor.log.write("UF EMITENTE: " + UfEmitente);
                    dtEmitente.TableName = "emit";
                    // Only the first row is used; the Where on Ent.Codigo is expected to match a
                    // single entity.
                    DataRow rowEmitente = dtEmitente.Rows[0];

                    satModel.InfoEmitente = new InfoEmitente();
                    satModel.InfoEmitente.NumCpfCnpj = Funcoes.GetValueString(rowEmitente["NumCNPJ"]);
                    satModel.InfoEmitente.RazaoSocial = Funcoes.GetValueString(rowEmitente["RazaoSocial"]);
                    satModel.InfoEmitente.NumInscricaoEstadual = Funcoes.GetValueString(rowEmitente["IE"]);
                    satModel.InfoEmitente.NomeFantasia = Funcoes.GetValueString(rowEmitente["NomeFantasia"]);
                    satModel.InfoEmitente.NumInscricaoMunicipal = Funcoes.GetValueString(rowEmitente["IM"]);
                    satModel.InfoEmitente.NomeMunicipio = Funcoes.GetValueString(rowEmitente["NomeCidade"]);
                    satModel.InfoEmitente.Logradouro = Funcoes.GetValueString(rowEmitente["Endereco"]);
                    satModel.InfoEmitente.Numero = Funcoes.GetValueString(rowEmitente["NumeroEndereco"]);
                    satModel.InfoEmitente.Complemento = Funcoes.GetValueString(rowEmitente["Complemento"]);
                    satModel.InfoEmitente.Bairro = Funcoes.GetValueString(rowEmitente["Bairro"]);
                    // CEP is read as an integer, so any formatting characters in the stored value
                    // are left to Funcoes.GetValueInt to handle.
                    satModel.InfoEmitente.Cep = Funcoes.GetValueInt(rowEmitente["CEP"]);
                    // UfEmitente is kept on the instance as well as in the model because the
                    // recipient query reads it later.
                    UfEmitente = Funcoes.GetValueString(rowEmitente["UF"]);
                    satModel.InfoEmitente.UF = UfEmitente;
                    // These two fields are fixed values here, not taken from the database row.
                    satModel.InfoEmitente.RateioDescontoIssqn = "N";
                    satModel.InfoEmitente.CodigoRegimeTributario = "3";

                    // Accents are stripped from the free-text names before they go into the SAT
                    // model.
                    satModel.InfoEmitente.RazaoSocial = Funcoes.RemoveAcentos(satModel.InfoEmitente.RazaoSocial);
                    satModel.InfoEmitente.NomeFantasia = Funcoes.RemoveAcentos(satModel.InfoEmitente.NomeFantasia);
                    satModel.InfoEmitente.NomeMunicipio = Funcoes.RemoveAcentos(satModel.InfoEmitente.NomeMunicipio);

                    // A non-blank CNPJ, IE or IM in the emitter configuration replaces the value
                    // read from the database; the untrimmed configuration value is the one stored.
                    if (!string.IsNullOrEmpty(gestor.ConfiguracaoEmitente.CNPJ_CLI.Trim()))
                    {
                        satModel.InfoEmitente.NumCpfCnpj = gestor.ConfiguracaoEmitente.CNPJ_CLI;
                    }

                    if (!string.IsNullOrEmpty(gestor.ConfiguracaoEmitente.IE.Trim()))
                    {
                        satModel.InfoEmitente.NumInscricaoEstadual = gestor.ConfiguracaoEmitente.IE;
                    }

                    if (!string.IsNullOrEmpty(gestor.ConfiguracaoEmitente.IM.Trim()))
                    {
                        satModel.InfoEmitente.NumInscricaoMunicipal = gestor.ConfiguracaoEmitente.IM;
                    }

                    using (StringWriter sw = new StringWriter())
                    {
                        // IEST and CodDescricaoProduto appear only in this logged XML; they are
                        // not copied into the model.
                        dtEmitente.WriteXml(sw);
                        gestor.log.write("EMITENTE: " + sw.ToString());
                    }

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return ret;
        }
        #endregion

        #region GetDadosDestinatario
        /// <summary>
        /// Reads the recipient entity obnf.CodEntidade, fills satModel.InfoDestinatario and builds
        /// rowDestino; the document and name may then be replaced by text from obnf.Observacao and
        /// obnf.ObservacaoEntidade.
        /// </summary>
        protected override bool GetDadosDestinatario()
        {
            bool ret = false;
            try
            {
                StringBuilder str = new StringBuilder();
                str.Clear();
                str.AppendLine("Select");
                str.AppendLine("  Ent.Codigo,");
                str.AppendLine("  Ent.NumCNPJ,");
                str.AppendLine("  Ent.RazaoSocial,");
                str.AppendLine("  Ent.NumInscricao as IE,");
                str.AppendLine("  Ent.Logradouro as Endereco,");
                str.AppendLine("  Ent.TipoPessoa as TipoPessoa,");
                str.AppendLine("  Ent.Endereco as EnderecoPrincipal,");
                str.AppendLine("  Ent.NumeroEndereco,");
                str.AppendLine("  Ent.Complemento,");
                str.AppendLine("  Ent.Bairro,");
                str.AppendLine("  Ent.CEP,");
                str.AppendLine("  Ent.Telefone1,");
                str.AppendLine("  Ent.TipoIndicadorIE,");
                str.AppendLine("  COALESCE(Cid.DDD, 0) as DDD,");
                str.AppendLine("  COALESCE(Cid.CodEstado, '') as UF,");
                str.AppendLine("  COALESCE(Cid.CodIBGE, 0) as CodMunicipioIBGE,");
                str.AppendLine("  COALESCE(Cid.Nome, '') as NomeCidade,");
                str.AppendLine("  COALESCE(Cid.CodPais, 0) as CodPais,");
                str.AppendLine("  Ent.EnderecoEntrega as EntEndEntrega,");
                str.AppendLine("  Ent.BairroEntrega as EntBairroEntrega,");
                str.AppendLine("  Ent.ComplementoEntrega EntComplementoEntrega,");
                str.AppendLine("  CidEntrega.Nome as NomeCidadeEntrega,");
                str.AppendLine("  CidEntrega.CodEstado as EstadoEntrega,");

                str.AppendLine("  Ent.EnderecoCob as EnderecoCobranca,");
                str.AppendLine("  Ent.BairroCob   as BairroCobranca,");
                str.AppendLine("  Ent.ComplementoCobranca,");
                str.AppendLine("  CidCobranca.Nome as NomeCidadeCobranca,");
                str.AppendLine("  Ent.CepCob as CepCobranca,");
                str.AppendLine("  CidCobranca.CodEstado as EstadoCobranca,");

                str.AppendLine("  COALESCE(Ent.NumSuframa, '') as NumeroSUFRAMA");

                str.AppendLine("From Entidades Ent");
                str.AppendLine("  Left Join Cidades Cid on Ent.CodCidade = Cid.Codigo");
                str.AppendLine("  Left Join Cidades CidEntrega on Ent.CodCidadeEntrega = CidEntrega.Codigo");
                // The Estados join depends on UfEmitente from GetDadosEmitente; none of its
                // columns are selected, so it does not change the values read below.
                str.AppendLine("  Left Join Estados Est on Est.CodOrigem = '" + TratarValorSql(UfEmitente) + "'");
                str.AppendLine("    and Est.CodDestino = Cid.CodEstado");

                str.AppendLine("  Left Join Cidades CidCobranca on Ent.CodCidadeCob = CidCobranca.Codigo");
                str.AppendLine("Where");
                str.AppendLine("  Ent.Codigo = '" + TratarValorSql(obnf.CodEntidade) + "'");

                dtDestinatario = gestor.gerDB.executeQuery1(str.ToString());
                if (dtDestinatario.Rows.Count > 0)
                {
                    DataRow rowDestinatario = dtDestinatario.Rows[0];

                    satModel.InfoDestinatario = new InfoDestinatario();
                    satModel.InfoDestinatario.NumCpfCnpj = Funcoes.GetValueString(rowDestinatario["NumCNPJ"]);
                    satModel.InfoDestinatario.RazaoSocial = Funcoes.GetValueString(rowDestinatario["RazaoSocial"]);
                    // Cedillas are replaced here and again after the name is taken from
                    // ObservacaoEntidade, before the final RemoveAcentos call.
                    satModel.InfoDestinatario.RazaoSocial = satModel.InfoDestinatario.RazaoSocial.Replace("ç", "c").Replace("Ç", "C");

                    rowDestino = new
                    {
                        NomeCidade = Funcoes.GetValueString(rowDestinatario["NomeCidade"]),
                        EntEndEntrega = Funcoes.GetValueString(rowDestinatario["EntEndEntrega"]).Length <= 1 ? "" : Funcoes.GetValueString(rowDestinatario["EntEndEntrega"]),
                        EntBairroEntrega = Funcoes.GetValueString(rowDestinatario["EntBairroEntrega"]),
                        UF = Funcoes.GetValueString(rowDestinatario["UF"]),
                        Logradouro = Funcoes.GetValueString(rowDestinatario["EntEndEntrega"]),
                        Complemento = Funcoes.GetValueString(rowDestinatario["EntComplementoEntrega"])
                    };

                    gestor.log.write("CPF/CNPJ DEST BASE >: " + satModel.InfoDestinatario.NumCpfCnpj);

                    // A non-empty observation overrides the entity's document: for example
                    // "CNPJ/CPF: 123.456.789-01" becomes 12345678901. The name is cleared so the
                    // receipt carries only the document unless ObservacaoEntidade supplies one.
                    if (obnf != null && obnf.Observacao != null && obnf.Observacao.Length > 0)
                    {
                        gestor.log.write("GERANDO CNPJ/CPF da Observacao: " + obnf.Observacao);

                        // An observation containing this run of zeros is emptied first, which
                        // leaves the recipient document as an empty string.
                        if (obnf.Observacao.Contains("0000000000000000000000"))
                        {
                            obnf.Observacao = "";
                        }

                        satModel.InfoDestinatario.NumCpfCnpj = obnf.Observacao.Replace("CNPJ/CPF:", "").Trim().Replace(".", "").Replace("-", "").Replace("/", "");
                        satModel.InfoDestinatario.RazaoSocial = null;
                    }
                    else if (satModel.InfoDestinatario.NumCpfCnpj.Length == 0 || (Convert.ToInt64(satModel.InfoDestinatario.NumCpfCnpj) == 0))
                    {
                        satModel.InfoDestinatario.NumCpfCnpj = "";
                        satModel.InfoDestinatario.RazaoSocial = null;
                    }

                    gestor.log.write("GERANDO ENTIDADE da Observacao 0: " + obnf.ObservacaoEntidade);

                    // A name in ObservacaoEntidade replaces whatever name is set at this point,
                    // after dropping the "Cliente:" prefix.
                    if (obnf != null && obnf.ObservacaoEntidade != null && obnf.ObservacaoEntidade.Length > 0)
                    {
                        gestor.log.write("GERANDO ENTIDADE da Observacao: " + obnf.ObservacaoEntidade);
                        satModel.InfoDestinatario.RazaoSocial = obnf.ObservacaoEntidade.Replace("Cliente:", "").Trim();
                        satModel.InfoDestinatario.RazaoSocial = satModel.InfoDestinatario.RazaoSocial.Replace("ç", "c").Replace("Ç", "C");
                    }

                    // More than 11 digits means a CNPJ, so the recipient is a legal entity;
                    // anything shorter, including an empty document, is marked as a natural
                    // person.
                    if (satModel.InfoDestinatario.NumCpfCnpj.Length > 11)
                    {
                        satModel.InfoDestinatario.TipoPessoa = "J"; //CNPJ
                    }
                    else
                    {
                        satModel.InfoDestinatario.TipoPessoa = "F"; //CPF
                    }

                    dtDestinatario.TableName = "dest";

                    using (StringWriter sw = new StringWriter())
                    {
                        dtDestinatario.WriteXml(sw);
                        gestor.log.write("DESTINATARIO: " + sw.ToString());
                    }

                    // Applied last so accents are removed from whichever name source won above.
                    satModel.InfoDestinatario.RazaoSocial = Funcoes.RemoveAcentos(satModel.InfoDestinatario.RazaoSocial);

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return ret;
        }
        #endregion

        #region GetDadosEntrega
        /// <summary>
        /// Looks up the delivery address stored on the order (obnf.CodControle, TipoControle,
        /// IdEmpresa) and fills satModel.InfoEntrega. Missing delivery data is not an error: both
        /// the found and not-found paths return true, and only an exception gives false.
        /// </summary>
        protected override bool GetDadosEntrega()
        {
            bool ret = false;

            try
            {
                // The row limit and string length function differ between SQL Server (TOP, LEN)
                // and the other supported database (FIRST, CHAR_LENGTH); both keep at most one
                // row.
                string tbTop = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first";
                string tbLen = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "LEN" : "CHAR_LENGTH";

                StringBuilder str = new StringBuilder();
                str.Clear();
                str.AppendLine("select " + tbTop + " 1");
                str.AppendLine("  p.EnderecoEntrega,");
                str.AppendLine("  p.BairroEntrega,");
                str.AppendLine("  c.Nome as CidadeEntrega,");
                str.AppendLine("  c.CodEstado as EstadoEntrega,");
                str.AppendLine("  " + tbLen + "(p.EnderecoEntrega)");
                str.AppendLine("from Pedidos p");
                str.AppendLine("left join Cidades c on c.Codigo = p.CodCidadeEntrega");
                str.AppendLine("where p.CodControle = " + obnf.CodControle);
                str.AppendLine("  and p.TipoControle = " + obnf.TipoControle);
                str.AppendLine("  and p.Empresa = " + obnf.IdEmpresa);
                // Only orders with a non-empty delivery address qualify, so rowEntrega always has
                // some EnderecoEntrega text.
                str.AppendLine("  and " + tbLen + "(p.EnderecoEntrega)>0");

                dtEntrega = gestor.gerDB.executeQuery1(str.ToString());
                if (dtEntrega.Rows.Count > 0)
                {
                    DataRow rowEntrega = dtEntrega.Rows[0];

                    satModel.InfoEntrega = new InfoEntrega();
                    // Values of zero or one character get "..." appended, so "" becomes "..." and
                    // "A" becomes "A..."; longer values pass unchanged.
                    satModel.InfoEntrega.Logradouro = Funcoes.GetValueString(rowEntrega["EnderecoEntrega"]).Length <= 1 ? Funcoes.GetValueString(rowEntrega["EnderecoEntrega"]) + "..." : Funcoes.GetValueString(rowEntrega["EnderecoEntrega"]);
                    satModel.InfoEntrega.Bairro = Funcoes.GetValueString(rowEntrega["BairroEntrega"]).Length <= 1 ? Funcoes.GetValueString(rowEntrega["BairroEntrega"]) + "..." : Funcoes.GetValueString(rowEntrega["BairroEntrega"]);
                    satModel.InfoEntrega.NomeMunicipio = Funcoes.GetValueString(rowEntrega["CidadeEntrega"]).Length <= 1 ? Funcoes.GetValueString(rowEntrega["CidadeEntrega"]) + "..." : Funcoes.GetValueString(rowEntrega["CidadeEntrega"]);
                    satModel.InfoEntrega.UF = Funcoes.GetValueString(rowEntrega["EstadoEntrega"]).Length <= 1 ? Funcoes.GetValueString(rowEntrega["EstadoEntrega"]) + "..." : Funcoes.GetValueString(rowEntrega["EstadoEntrega"]);
                    satModel.InfoEntrega.Complemento = " ";
                    satModel.InfoEntrega.Numero = " ";

                    // Because short values already got "...", these fallbacks to the recipient
                    // data in rowDestino only apply to values of two or more characters that are
                    // all whitespace.
                    if (satModel.InfoEntrega.Logradouro.Trim().Length == 0)
                        satModel.InfoEntrega.Logradouro = rowDestino.Logradouro;

                    if (satModel.InfoEntrega.Bairro.Trim().Length == 0)
                        satModel.InfoEntrega.Bairro = rowDestino.EntBairroEntrega;

                    if (satModel.InfoEntrega.NomeMunicipio.Trim().Length == 0)
                        satModel.InfoEntrega.NomeMunicipio = rowDestino.NomeCidade;

                    if (satModel.InfoEntrega.UF.Trim().Length == 0)
                        satModel.InfoEntrega.UF = rowDestino.UF;

                    // Complemento always comes from the recipient's delivery complement and Numero
                    // is fixed at "1", replacing the placeholders set above.
                    satModel.InfoEntrega.Complemento = rowDestino.Complemento;
                    satModel.InfoEntrega.Numero = "1";

                    dtEntrega.TableName = "entrega";

                    using (StringWriter sw = new StringWriter())
                    {
                        dtEntrega.WriteXml(sw);
                        gestor.log.write("ENTREGA: " + sw.ToString());
                    }

                    ret = true;
                }
                else
                {
                    // An order without a delivery address leaves satModel.InfoEntrega untouched
                    // and still counts as success.
                    gestor.log.write("NAO POSSUE ENTREGA");
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getDadosEmitente", ex);
            }

            return ret;
        }
        #endregion
    }
}
