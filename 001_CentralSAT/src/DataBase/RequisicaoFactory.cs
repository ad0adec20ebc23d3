/*
 * Base for the store of SAT transaction requests; getInstancia picks the API or the direct
 * database implementation from gestor.IsWebApi. The shared methods run SQL through
 * gestor.ExecuteQuery1 on the SatTransacoes table, always limited to Parametros.IdEmpresa.
 * getRequisicoesAbertas loads rows with Status 0 into listaRequisicoes and marks each one as
 * running. The status helpers move a row to 1, 3 or 5, and registraResultados writes back the
 * outcome held in gestor.obRequisicao. Checks that differ by backend are left abstract.
 */
using System;
using System.Collections;
using CentralSAT.Objetos;
using CentralSAT.DataBase.Ixvinia2003;
using System.Data;
using CentralSAT.Suporte;

namespace CentralSAT.DataBase
{
    public abstract class RequisicaoFactory
    {
        /// <summary>
        /// Filled by getRequisicoesAbertas and never cleared here, so entries from earlier calls
        /// remain.
        /// </summary>
        public ArrayList listaRequisicoes = new ArrayList();
        public ObGestor gestor;

        public RequisicaoFactory(ObGestor gestor)
        {
            this.gestor = gestor;
        }

        public static RequisicaoFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
                return new CentralSAT.DataBase.IxviniaWeb.RequisicaoAPI(gestor);
            else
                return new CentralSAT.DataBase.Ixvinia2003.RequisicaoDAO(gestor);
        }

        public bool getRequisicoesAbertas(ObGestor gestor)
        {
            bool ret = false;
            try
            {
                // The cast differs by database type so that the registration date comes back as
                // text, read below as dtc.
                string tipoAux = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "varchar" : "varchar(50)";
                // COALESCE gives sessions with no number the value 0, so the Convert.ToInt32 below
                // never receives DBNull.
                string sql = @"SELECT Identificador, XmlRequisicao, Operacao, Status, CAST(DataHoraCadastro as "+ tipoAux + @") as dtc, COALESCE(NumeroSessao, 0) as ns, CodControle FROM SatTransacoes WHERE Status=" + 0 + " AND IdEmpresa=" + Parametros.IdEmpresa;
                DataTable dt = gestor.ExecuteQuery1(sql);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ObRequisicao obr = new ObRequisicao();
                        obr.Identificador = Convert.ToString(dt.Rows[i]["Identificador"]);
                        obr.XmlRequisicao = Convert.ToString(dt.Rows[i]["XmlRequisicao"]);
                        obr.Operacao = Convert.ToString(dt.Rows[i]["Operacao"]);
                        obr.Status = Convert.ToString(dt.Rows[i]["Status"]);
                        obr.DataHoraCadastro = Convert.ToString(dt.Rows[i]["dtc"]);
                        obr.NumeroSessao = Convert.ToInt32(dt.Rows[i]["ns"]);
                        obr.CodControle = Convert.ToString(dt.Rows[i]["CodControle"]);

                        //ALTERA O STATUS DA REQUISIÇÃO PARA EXECUÇÃO
                        if (defineStatusExecucao(gestor, obr))
                        {
                            // A row is queued only once its status update has succeeded; the
                            // method returns true if at least one row was queued.
                            listaRequisicoes.Add(obr);
                            ret = true;
                        }
                    }
                }
                else
                    ret = false;
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA getRequisicoesAbertas", ex);
            }
            return ret;
        }

        /// <summary>
        /// Status 1 takes the row out of the pending query while it runs.
        /// </summary>
        public bool defineStatusExecucao(ObGestor gestor, ObRequisicao obr)
        {
            return AlteraStatusCupom(1, gestor, obr);
        }

        public bool defineStatusExcluidoGestao(ObGestor gestor, ObRequisicao obr)
        {
            return AlteraStatusCupom(5, gestor, obr);
        }

        public bool defineStatusErroGestao(ObGestor gestor, ObRequisicao obr)
        {
            return AlteraStatusCupom(3, gestor, obr);
        }

        private static string escapaSql(object valor)
        {
            // Doubles single quotes so that a value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; a null value becomes an empty string.
            return Convert.ToString(valor).Replace("'", "''");
        }

        private bool AlteraStatusCupom(int Status, ObGestor gestor, ObRequisicao obr)
        {
            bool ret = false;
            try
            {
                string sql = @"UPDATE SatTransacoes SET Status=" + Status + @" WHERE Identificador='" + escapaSql(obr.Identificador) + @"' AND IdEmpresa=" + Parametros.IdEmpresa;
                // Success means only that ExecuteQuery1 returned a non-null result; exceptions are
                // logged and give false.
                if (gestor.ExecuteQuery1(sql) != null)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA defineStatusExecucao", ex);
            }
            return ret;
        }

        public bool registraResultados(ObGestor gestor)
        {
            bool ret = false;
            try
            {
                if (gestor.obRequisicao.XmlResposta != null && gestor.obRequisicao.XmlResposta.Length > 0)
                {
                    // Single quotes in the response XML become double quotes, so the stored XML
                    // keeps its attribute quoting without escapes.
                    gestor.obRequisicao.XmlResposta = gestor.obRequisicao.XmlResposta.Replace("'", "\"");
                }
                // The current-time expression depends on the database type: getDate() for SQL
                // Server, otherwise a timestamp cast of 'Now'.
                string horaSTR = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "getDate()" : "Cast('Now' as timestamp)";
                // Every column, NumeroSessao included, is written as a quoted literal, and the row
                // is matched by Identificador and company.
                string sql = @"UPDATE SatTransacoes SET XmlResposta='" + escapaSql(gestor.obRequisicao.XmlResposta)
                    + @"' , Status='" + escapaSql(gestor.obRequisicao.Status)
                    + @"' , CodigoRetornoSEFAZ='" + escapaSql(gestor.obRequisicao.CodigoRetornoSEFAZ)
                    + @"' , MensagemRetornoSEFAZ='" + escapaSql(gestor.obRequisicao.MensagemRetornoSEFAZ)
                    + @"' , CodigoRetorno='" + escapaSql(gestor.obRequisicao.CodigoRetorno)
                    + @"' , MensagemRetorno='" + escapaSql(gestor.obRequisicao.MensagemRetorno)
                    + @"' , CodigoProximaEtapa='" + escapaSql(gestor.obRequisicao.CodigoProximaEtapa)
                    + @"' , MensagemProximaEtapa='" + escapaSql(gestor.obRequisicao.MensagemProximaEtapa)
                    + @"' , NumeroSessao='" + escapaSql(gestor.obRequisicao.NumeroSessao)
                    + @"' , NumeroCupom='" + escapaSql(gestor.obRequisicao.NumeroCupom)
                    + @"' , DataHoraResposta=" + horaSTR + @" WHERE Identificador='" + escapaSql(gestor.obRequisicao.Identificador) + @"' AND IdEmpresa=" + Parametros.IdEmpresa;
                if (gestor.ExecuteQuery1(sql) != null)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA defineStatusExecucao", ex);
                // After a failure, the length of the request XML is logged as well.
                gestor.log.write("TAMANHO XM: " + gestor.obRequisicao.XmlRequisicao.Length);
            }
            return ret;
        }

        /// <summary>
        /// Each backend subclass returned by getInstancia implements these checks.
        /// </summary>
        public abstract string VerificaImpressoraUsuario();
        public abstract bool VerificaCondPagamento(ObCondPagamentoRelatorio ocpr);
        public abstract bool VerificaControleExistente(ObRequisicao obreq);
        public abstract string GetNumFabricanteProduto(string codigoProduto);
        public abstract bool VerificaControleJaEnviado(ObRequisicao obreq);
    }
}
