/*
 * Answers questions about SAT transactions for the request flow by querying the database through
 * gestor.gerDB, which applies the data layer's retry rules. Each method builds parameterized SQL
 * from the request objects and, in most cases, the company in Parametros.IdEmpresa. It reads only
 * the first result row and maps it to a return value, or, for payment conditions, into the object
 * passed in. Where MSSQL and Firebird syntax differ, the SQL text switches on
 * Parametros.TipoBanco. Every method logs any exception through gestor.log and rethrows it.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace CentralSAT.DataBase.Ixvinia2003
{
    public class RequisicaoDAO : RequisicaoFactory
    {
        public RequisicaoDAO(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Finds the printer assigned to the user who billed the coupon found in
        /// gestor.obRequisicao's response XML. Returns null when the SatImpressao table does not
        /// exist or when no row matches.
        /// </summary>
        public override string VerificaImpressoraUsuario()
        {
            try
            {
                Cortes c = new Cortes(gestor.obRequisicao.XmlResposta);
                String identificador = c.ExtraiDado2("Id=\"", "\"", false);
                String numeroCupom = c.ExtraiDado2("<nCFe>", "</nCFe>", false);

                // Checks that the SatImpressao table exists before querying it. MSSQL looks in
                // SYSOBJECTS for a user table, and Firebird looks in RDB$RELATIONS, where unquoted
                // names are stored in upper case. The count must be exactly 1.
                String sqlTodos = "SELECT count(*) QTDE FROM dbo.SYSOBJECTS WHERE XTYPE = 'U' AND NAME = 'SatImpressao'";
                if (Parametros.TipoBanco != (int)DataBaseEnum.TipoBancoDados.MSSQL)
                {
                    sqlTodos = "SELECT COUNT(*) QTDE FROM RDB$RELATIONS WHERE RDB$FLAGS=1 and RDB$RELATION_NAME='SATIMPRESSAO'";
                }
                
                // The existence check has no parameters, so it goes through executeQuery1.
                DataTable dt = gestor.gerDB.executeQuery1(sqlTodos);

                if (dt != null && dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0]["QTDE"]) == 1)
                {
                    StringBuilder sql = new StringBuilder();

                    // The joins link the transaction to its invoice of TipoControle 2, and the
                    // invoice's billing user to a printer of the same company. Sorting by
                    // Identificador descending makes the first row the most recent transaction for
                    // that coupon number.
                    sql.AppendLine(" SELECT Impressora FROM SatTransacoes st ")
                         .AppendLine(" JOIN NotasFiscais nf ON st.CodControle = nf.CodControle AND st.IdEmpresa = nf.Empresa AND nf.TipoControle = 2 ")
                         .AppendLine(" JOIN SatImpressao si ON si.CodUsuario = nf.CodUsuarioFat AND si.Empresa = nf.Empresa ")
                         .Append(" WHERE st.NumeroCupom = ").AppendLine("@NumeroCupom")
                         .Append(" AND st.IdEmpresa =").Append("@IdEmpresa").Append(" ORDER BY Identificador DESC ");

                    Dictionary<string, object> parametros = new Dictionary<string, object>();
                    parametros.Add("@NumeroCupom", numeroCupom);
                    parametros.Add("@IdEmpresa", Parametros.IdEmpresa);

                    dt = gestor.gerDB.executeQuery(sql.ToString(), parametros);

                    if (dt.Rows.Count > 0)
                    {
                        return Convert.ToString(dt.Rows[0]["Impressora"]);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaImpressoraUsuario", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the payment condition and customer data of the latest completed transaction
        /// (Status 2) for ocpr.NumCupom into ocpr. Returns true when FlagAVista is 0, and COALESCE
        /// turns a missing flag into 0, so a transaction without a payment condition also returns
        /// true. With no row, ocpr is left unchanged and false is returned.
        /// </summary>
        public override bool VerificaCondPagamento(ObCondPagamentoRelatorio ocpr)
        {
            bool aPrazo = false;

            try
            {
                // MSSQL limits rows with TOP and Firebird with FIRST, both placed right after
                // SELECT, so only the newest row by DataHoraResposta comes back.
                string top = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first");

                String consulta = "SELECT " + top + " 1 cp.Nome, COALESCE(FlagAVista, 0) FlagAVista, NF.CodEntidade, et.RazaoSocial, et.NumCNPJ, et.Endereco, et.Bairro, cd.Nome NomeCidade, cd.CodEstado FROM SatTransacoes ST LEFT JOIN NotasFiscais NF ON NF.CodControle=ST.CodControle AND NF.Empresa=ST.IdEmpresa LEFT JOIN CondPagto as cp ON cp.Codigo=NF.CodCondPagto LEFT JOIN Entidades as et ON et.Codigo=NF.CodEntidade LEFT JOIN Cidades as cd ON cd.Codigo=et.CodCidade WHERE ST.NumeroCupom=@NumCupom AND ST.IdEmpresa=@IdEmpresa AND ST.Status=2 AND NF.StatusImpCupom=1 ORDER BY ST.DataHoraResposta DESC";

                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("@NumCupom", ocpr.NumCupom);
                parametros.Add("@IdEmpresa", Parametros.IdEmpresa);

                DataTable dt = gestor.gerDB.executeQuery(consulta, parametros);

                if (dt.Rows.Count > 0)
                {
                    ocpr.NomeCondPagamento = Convert.ToString(dt.Rows[0]["Nome"]);
                    ocpr.isAVista = Convert.ToInt32(dt.Rows[0]["FlagAVista"]);
                    ocpr.CodEntidade = Convert.ToString(dt.Rows[0]["CodEntidade"]);
                    ocpr.NomeEntidade = Convert.ToString(dt.Rows[0]["RazaoSocial"]);
                    ocpr.NumCNPJ = Convert.ToString(dt.Rows[0]["NumCNPJ"]);
                    ocpr.Endereco = Convert.ToString(dt.Rows[0]["Endereco"]);
                    ocpr.Bairro = Convert.ToString(dt.Rows[0]["Bairro"]);
                    ocpr.NomeCidade = Convert.ToString(dt.Rows[0]["NomeCidade"]);
                    ocpr.CodEstado = Convert.ToString(dt.Rows[0]["CodEstado"]);
                    if (ocpr.isAVista == 0)
                    {
                        aPrazo = true;
                    }
                }
                else
                {
                    gestor.log.write("CONDICAO DE PAGAMENTO NAO ENCONTRADA");
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaCondPagamento", ex);
                throw ex;
            }

            return aPrazo;
        }

        /// <summary>
        /// Returns true only when the transaction with obreq.Identificador has a matching,
        /// uncancelled invoice of TipoControle 2. When no such invoice exists, the LEFT JOIN keeps
        /// the transaction row and COALESCE turns its code into '-1'. A missing transaction gives
        /// no row. Both cases return false.
        /// </summary>
        public override bool VerificaControleExistente(ObRequisicao obreq)
        {
            bool retorno = false;

            try
            {
                string consulta = "SELECT COALESCE(nf.CodControle, '-1') as cc FROM SatTransacoes st LEFT JOIN NotasFiscais nf ON nf.CodControle=st.CodControle AND nf.Empresa=st.IdEmpresa AND nf.TipoControle=2 AND nf.FlagCancelada=0 WHERE st.IdEmpresa=@IdEmpresa AND st.Identificador=@Identificador";

                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("@IdEmpresa", Parametros.IdEmpresa);
                parametros.Add("@Identificador", obreq.Identificador);

                DataTable dt = gestor.gerDB.executeQuery(consulta, parametros);

                if (dt.Rows.Count > 0 && Convert.ToString(dt.Rows[0]["cc"]) != "-1")
                {
                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaControleExistente", ex);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Decides whether obreq's transaction repeats one already done for the same control code.
        /// If so, it warns the user in a message box and in the log and returns true. sat2 matches
        /// any other transaction with the same control, company and operation and Status 2;
        /// COALESCE makes absent joins read as 0 or empty.
        /// </summary>
        public override bool VerificaControleJaEnviado(ObRequisicao obreq)
        {
            bool retorno = false;

            try
            {
                StringBuilder consulta = new StringBuilder();

                consulta.AppendLine(" SELECT COALESCE(sat1.Identificador,0) as s1I, COALESCE(sat2.Identificador,0) as s2I, COALESCE(nf.ChaveAcessoSat, '') as nfChaveSAT, COALESCE(sat1.Operacao, 1) as s1Operacao, COALESCE(nf.FlagCancelada, 0) as nfFlagCancelada")
                            .AppendLine(" FROM SatTransacoes as sat1 ")
                            .AppendLine(" LEFT JOIN SatTransacoes as sat2 ON sat2.CodControle = sat1.CodControle ")
                            .AppendLine(" AND sat2.IdEmpresa = sat1.IdEmpresa AND sat2.Identificador != sat1.Identificador ")
                            .AppendLine(" AND sat2.Operacao = sat1.Operacao AND sat2.Status = 2 ")
                            .AppendLine(" LEFT JOIN NotasFiscais nf ON nf.CodControle = sat1.CodControle AND nf.Empresa = sat1.IdEmpresa ")
                            .AppendLine(" WHERE sat1.Identificador = @Identificador AND sat1.IdEmpresa = @IdEmpresa");

                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("@Identificador", obreq.Identificador);
                parametros.Add("@IdEmpresa", Parametros.IdEmpresa);

                DataTable dt = gestor.gerDB.executeQuery(consulta.ToString(), parametros);

                if (dt.Rows.Count > 0)
                {
                    // When sat2 matches several rows, only the first is examined; any match is
                    // enough because only s2I > 0 is tested.
                    int s1I = (Convert.ToInt32(dt.Rows[0]["s1I"]));
                    int s2I = (dt.Rows[0]["s2I"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["s2I"]));
                    string nfChaveSAT = (dt.Rows[0]["nfChaveSAT"] == null ? "" : Convert.ToString(dt.Rows[0]["nfChaveSAT"]));
                    int s1Operacao = (dt.Rows[0]["s1Operacao"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["s1Operacao"]));
                    int nfFlagCancelada = (dt.Rows[0]["nfFlagCancelada"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["nfFlagCancelada"]));

                    //Impressao cupom
                    if (s1Operacao == 1)
                    {
                        // An issue is a duplicate when another completed issue exists or the
                        // invoice already has a SAT access key. For example, transaction 10 with a
                        // completed issue 7 for the same control gives s2I 7 and returns true.
                        if (s2I > 0 || nfChaveSAT.Length > 0)
                        {
                            MessageBox.Show("Foi encontrado um cupom já emitido anteriormente para o controle [" + obreq.CodControle + "] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            gestor.log.write("Foi encontrado um cupom já emitido anteriormente para o controle [" + obreq.CodControle + "] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle");

                            retorno = true;
                        }
                    }
                    
                    //Cancelamento do cupom
                    if (s1Operacao == 2)
                    {
                        // A cancellation is a duplicate when another completed cancellation exists
                        // or the invoice is already flagged as cancelled. Operations other than 1
                        // and 2 match neither branch and return false.
                        if (s2I > 0 || nfFlagCancelada == 1)
                        {
                            MessageBox.Show("Foi encontrado um cupom já cancelado anteriormente para o controle [" + obreq.CodControle + "] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            gestor.log.write("Foi encontrado um cupom já cancelado anteriormente para o controle[" + obreq.CodControle + "] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle");

                            retorno = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaControleJaEnviado", ex);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Returns the product's NumFabricante, or an empty string when the product does not exist
        /// or has no value stored.
        /// </summary>
        public override String GetNumFabricanteProduto(String codigoProduto)
        {
            String numFabricante = "";

            try
            {
                string consulta = "SELECT COALESCE(NumFabricante, '') as NFab FROM Produtos WHERE Codigo=@Codigo";

                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("@Codigo", codigoProduto);

                DataTable dt = gestor.gerDB.executeQuery(consulta, parametros);

                if (dt.Rows.Count > 0)
                {
                    numFabricante = Convert.ToString(dt.Rows[0]["NFab"]);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA GetNumFabricanteProduto", ex);
                throw ex;
            }

            return numFabricante;
        }
    }
}
