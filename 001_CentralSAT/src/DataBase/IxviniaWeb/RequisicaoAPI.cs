/*
 * Runs the database lookups behind a SAT coupon request against the management tables. These
 * include the printer tied to the issuing user, the payment condition and customer of an issued
 * coupon, and checks for an existing note or an earlier send of the same control code. Every
 * method builds SQL text, runs it through gestor.ExecuteQuery1, reads only the first row, and
 * scopes it to Parametros.IdEmpresa. Integer values from the request are embedded through
 * NumeroSql. Exceptions are logged through gestor.log and rethrown.
 */
using System;
using System.Globalization;
using System.Text;
using CentralSAT.Objetos;
using System.Data;
using CentralSAT.Suporte;
using System.Windows.Forms;

namespace CentralSAT.DataBase.IxviniaWeb
{
    public class RequisicaoAPI : RequisicaoFactory
    {
        public RequisicaoAPI(ObGestor gestor) : base(gestor){ }

        /// <summary>
        /// Renders a value as an invariant-culture integer literal, or as the text NULL when it
        /// does not parse. For example "00123" gives "123", " 42 " gives "42", and "12a" or a null
        /// value give "NULL".
        /// </summary>
        private static string NumeroSql(object valor)
        {
            long numero;
            if (long.TryParse(Convert.ToString(valor), NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
            {
                return numero.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Returns the printer set for the user who issued the coupon in the current response XML.
        /// It returns null when the SatImpressao table is absent or no row matches.
        /// </summary>
        public override string VerificaImpressoraUsuario()
        {
            try
            {
                Cortes c = new Cortes(gestor.obRequisicao.XmlResposta);

                // Identificador is checked for null below, so the extraction is allowed to find
                // nothing.
                string Identificador = c.ExtraiDado2("Id=\"", "\"", false);
                string NumeroCupom = c.ExtraiDado2("<nCFe>", "</nCFe>", false);

                if (Identificador != null)
                {
                    // Doubled quotes keep the Id inside the LIKE literal built below.
                    Identificador = Identificador.Replace("'", "''");
                }

                // Checks the system catalog for a user table named SatImpressao first, so
                // databases without it get null instead of a failing query.
                string sql = "SELECT count(*) QTDE FROM dbo.SYSOBJECTS WHERE XTYPE = 'U' AND NAME = 'SatImpressao'";
                DataTable dt = gestor.ExecuteQuery1(sql);

                if (dt != null && dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0]["QTDE"]) == 1)
                {
                    // Matches by coupon number, or by the Id text anywhere in the stored response
                    // XML when an Id was found. A missing or non-numeric coupon number becomes
                    // NULL.
                    sql = "SELECT Impressora FROM SatImpressao si JOIN fiNotaFiscal nf ON si.CodUsuario = nf.IdUsuario AND si.Empresa = nf.IdEmpresa JOIN SatTransacoes st ON st.CodControle = nf.IdNotaFiscal AND st.IdEmpresa = nf.IdEmpresa WHERE (st.NumeroCupom = " + NumeroSql(NumeroCupom) + (string.IsNullOrEmpty(Identificador) ? "" : " OR st.XmlResposta LIKE '%" + Identificador + "%'") + ") AND Empresa = " + Parametros.IdEmpresa;

                    dt = gestor.ExecuteQuery1(sql);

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
        /// Fills ocpr in place from the newest matching coupon and returns true for an instalment
        /// condition. It returns false when there is no match.
        /// </summary>
        public override bool VerificaCondPagamento(ObCondPagamentoRelatorio ocpr)
        {
            bool aPrazo = false;

            try
            {
                // MSSQL takes TOP 1 and other database types take FIRST 1, both placed right after
                // SELECT.
                string topfirst = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first");

                // Only transactions with Status 2 whose fiscal coupon has StatusImpCupom 1 are
                // considered, and the newest response comes first.
                string sql = "SELECT " + topfirst + " 1 cp.Descricao Nome, case when QuantParcela>0 THEN 0 ELSE 1 END FlagAVista, " +
                             "NF.IdEntidade, et.RazaoSocial, et.NumCNPJ, et.Endereco, et.Bairro, cd.Nome NomeCidade, IdEstado CodEstado " +
                             "FROM SatTransacoes ST " +
                             "LEFT JOIN  fiNotaFiscal NF ON NF.IdNotaFiscal=ST.CodControle AND NF.IdEmpresa=ST.IdEmpresa " +
                             "LEFT JOIN ftCondPagto as cp ON cp.IdCondPagto=NF.IdCondPagto " +
                             "LEFT JOIN tbEntidade as et ON et.IdEntidade=NF.IdEntidade " +
                             "LEFT JOIN tbCidade as cd ON cd.IdCidade=et.IdCidade " +
                             "LEFT JOIN fiCupomFiscal cf ON cf.IdNotaFiscal=NF.IdNotaFiscal " +
                             "WHERE ST.NumeroCupom=" + NumeroSql(ocpr.NumCupom) + " " +
                             "AND ST.IdEmpresa=" + Parametros.IdEmpresa + " AND ST.Status=2 AND cf.StatusImpCupom=1 ORDER BY ST.DataHoraResposta DESC";

                DataTable dt = gestor.ExecuteQuery1(sql);

                if (dt.Rows.Count > 0)
                {
                    ocpr.NomeCondPagamento = Convert.ToString(dt.Rows[0]["Nome"]);
                    ocpr.isAVista = Convert.ToInt32(dt.Rows[0]["FlagAVista"]);
                    ocpr.CodEntidade = Convert.ToString(dt.Rows[0]["IdEntidade"]);
                    ocpr.NomeEntidade = Convert.ToString(dt.Rows[0]["RazaoSocial"]);
                    ocpr.NumCNPJ = Convert.ToString(dt.Rows[0]["NumCNPJ"]);
                    ocpr.Endereco = Convert.ToString(dt.Rows[0]["Endereco"]);
                    ocpr.Bairro = Convert.ToString(dt.Rows[0]["Bairro"]);
                    ocpr.NomeCidade = Convert.ToString(dt.Rows[0]["NomeCidade"]);
                    ocpr.CodEstado = Convert.ToString(dt.Rows[0]["CodEstado"]);

                    // FlagAVista is 0 exactly when QuantParcela is above 0, so a condition with
                    // two or more parcels returns true.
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
        /// Returns true only when the transaction with the request's Identificador is linked to a
        /// fiscal note of the company. A missing transaction and a missing note both give false.
        /// </summary>
        public override bool VerificaControleExistente(ObRequisicao obreq)
        {

            bool existe = false;

            try
            {
                // ISNULL maps a missing note to '-1', which the check below reads as not existing.
                string sql = "SELECT isNULL(nf.IdNotaFiscal, '-1') as cc " +
                             "FROM SatTransacoes st " +
                             "LEFT JOIN fiNotaFiscal nf ON nf.IdNotaFiscal=st.CodControle AND nf.IdEmpresa=st.IdEmpresa " +
                             "WHERE st.IdEmpresa=" + Parametros.IdEmpresa + " " +
                             "AND st.Identificador=" + NumeroSql(obreq.Identificador);
                DataTable dt = gestor.ExecuteQuery1(sql);

                if (dt.Rows.Count > 0)
                {
                    if (Convert.ToString(dt.Rows[0]["cc"]) != "-1")
                    {
                        existe = true;
                    }
                }

            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaControleExistente", ex);
                throw ex;
            }

            return existe;

        }

        /// <summary>
        /// Checks whether the request repeats an earlier coupon for the same control code. When it
        /// does, it warns the user and returns true.
        /// </summary>
        public override bool VerificaControleJaEnviado(ObRequisicao obreq)
        {
            bool jaExiste = false;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(" SELECT sat1.Identificador as s1I, ISNULL(sat2.Identificador, 0) as s2I, nf.NFeCampoChave as nfChaveSAT, sat1.Operacao as s1Operacao, CASE WHEN nf.NFEStatusNota=6 THEN 1 ELSE 0 END as nfFlagCancelada");
                sb.AppendLine(" FROM SatTransacoes as sat1 ");
                // sat2 is another transaction of the same control code, company and operation with
                // Status 2. When there is none, ISNULL makes s2I 0.
                sb.AppendLine(" LEFT JOIN SatTransacoes as sat2 ON sat2.CodControle = sat1.CodControle ");
                sb.AppendLine(" AND sat2.IdEmpresa = sat1.IdEmpresa AND sat2.Identificador != sat1.Identificador ");
                sb.AppendLine(" AND sat2.Operacao = sat1.Operacao AND sat2.Status = 2 ");
                sb.AppendLine(" LEFT JOIN fiNotaFiscal nf ON nf.IdNotaFiscal = sat1.CodControle AND nf.IdEmpresa = sat1.IdEmpresa ");
                sb.AppendLine(" WHERE sat1.Identificador = "+NumeroSql(obreq.Identificador)+" AND sat1.IdEmpresa = "+Parametros.IdEmpresa+"");
                
                DataTable dt = gestor.ExecuteQuery1(sb.ToString());

                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0]["s1I"] != null)
                    {
                        int s1I = Convert.ToInt32(dt.Rows[0]["s1I"]);
                    }

                    int s2I = dt.Rows[0]["s2I"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["s2I"]);
                    // Convert.ToString of a DBNull cell gives "", so a note with no stored key
                    // leaves chaveSAT empty.
                    string chaveSAT = dt.Rows[0]["nfChaveSAT"] == null ? "" : Convert.ToString(dt.Rows[0]["nfChaveSAT"]);
                    int s1Operacao =  dt.Rows[0]["s1Operacao"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["s1Operacao"]);
                    int nfFlagCancelada = dt.Rows[0]["nfFlagCancelada"] == null ? 0 : Convert.ToInt32(dt.Rows[0]["nfFlagCancelada"]);

                    // Operation 1 is a duplicate when another such transaction exists or the note
                    // already has a key. Operation 2 is a duplicate when another exists or the
                    // note has NFEStatusNota 6. Any other operation returns false.
                    if (s1Operacao == 1)
                    {
                        if (s2I > 0 || chaveSAT.Length > 0)
                        {
                            MessageBox.Show("Foi encontrado um cupom já emitido anteriormente para o controle ["+obreq.CodControle+"] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            jaExiste = true;
                        }
                    }

                    if (s1Operacao == 2)
                    {
                        if (s2I > 0 || nfFlagCancelada == 1)
                        {
                            MessageBox.Show("Foi encontrado um cupom já cancelado anteriormente para o controle [" + obreq.CodControle + "] O Cupom em duplicidade não será processado, verifique se os dados estão corretos para este controle", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            jaExiste = true;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA VerificaControleJaEnviado", ex);
                throw ex;
            }

            return jaExiste;
        }


        /// <summary>
        /// Returns the product's NumFabricante, or "" when the product is not found or the column
        /// is null.
        /// </summary>
        public override string GetNumFabricanteProduto(string codigoProduto)
        {
            string numFab = "";
            try
            {
                string sql = "SELECT ISNULL(NumFabricante, '') as NFab FROM prProduto WHERE IdProduto="+NumeroSql(codigoProduto);
                DataTable dt = gestor.ExecuteQuery1(sql);

                if (dt.Rows.Count > 0)
                {
                    numFab = Convert.ToString(dt.Rows[0]["NFab"]);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA GetNumFabricanteProduto", ex);
                throw ex;
            }

            return numFab;
        }


    }
}
