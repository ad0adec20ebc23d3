/*
 * Builds the SAT item list for the current invoice. One query joins each item of fiNotaFiscalItem
 * with its tax row, NCM classification, product and CEST, for the company and CodControle held in
 * obnf, keeping only quantities above zero. Each row becomes an InfoItem in a fresh
 * satModel.ItensSat, and unit value times quantity is added to ValorTotalItens. Origin errors
 * gathered by ValidaItens end up as a warning and an exception. Other exceptions are only logged,
 * and the method then returns false.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;
using BrilaNex.SatFrame;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.IxviniaWeb
{
    public class DetXmlAPI : DetXmlFactory
    {
        public DetXmlAPI(ObGestor gestor) 
            : base(gestor)
        {

        }

        public override bool GetDadosItem()
        {
            bool bRetorno = false;
            try
            {
                
                StringBuilder sbSql = new StringBuilder();

                sbSql.Clear();
                sbSql.AppendLine("Select ");
                sbSql.AppendLine("FNI.IdProduto, ");
                sbSql.AppendLine("FNI.Descricao, ");
                sbSql.AppendLine("FNIImp.IdCFOP, ");
                // Product id 8888888 gets the literal unit 'UN'; other products take
                // prProduto.IdUnidadeVenda.
                sbSql.AppendLine("Case FNI.IdProduto When 8888888 Then 'UN' Else Pro.IdUnidadeVenda End as Unidade , ");
                sbSql.AppendLine("FNI.QuantAtendida, ");
                sbSql.AppendLine("FNI.ValorLiquido, ");
                sbSql.AppendLine("FNI.ValorTotal, ");
                // Federal, state and municipal rates are added with nulls as 0, for example 10 + 5
                // + 0 = 15.
                sbSql.AppendLine("(isnull(FNIImp.AliqImpConsFederal, 0) + isnull(FNIImp.AliqImpConsEstadual,0)  ");
                sbSql.AppendLine("+ isnull(FNIImp.AliqImpConsMunicipal,0) )as ValorAproxTributos,  ");
                sbSql.AppendLine("Pro.TipoOrigemFiscal,  ");
                sbSql.AppendLine("Cla.CodigoNCM, ");
                sbSql.AppendLine(" ");
                sbSql.AppendLine("FNI.ValorDescProdutoRateado,    ");
                sbSql.AppendLine("FNI.ValorDespesas,  ");//Usado no rateio quando em venda no PDV
                sbSql.AppendLine(" ");
                sbSql.AppendLine("FNIImp.CstICMS as NumCST_ICM,  ");
                sbSql.AppendLine("FNIImp.CstCSOSN as NumCSOSN,      ");
                // Applies the base reduction to the ICMS rate: a rate of 18 with a 40 percent
                // reduction gives 18 * 60 / 100 = 10.8.
                sbSql.AppendLine("FNIImp.AliqICMS*(100- FNIImp.PercReducaoBaseICMS)/100 as 'AliqICM' ,  ");
                // Both branches produce the tax amount to two decimals. Firebird uses CAST and the
                // others use Round; for example, a base of 100 at 18 gives 18.00.
                if(Parametros.TipoBanco  != (int)DataBaseEnum.TipoBancoDados.FIREBIRD)
                    sbSql.AppendLine("Round(FNIImp.ValorBaseICMS * FNIImp.AliqICMS  / 100,2) as ValorICM,      ");//Valor do Imposto do item - Base ICMS
                else
                    sbSql.AppendLine("CAST((FNIImp.ValorBaseICMS * FNIImp.AliqICMS  / 100) as decimal(12,2)) as ValorICM,      ");//Valor do Imposto do item - Base ICMS

                sbSql.AppendLine(" ");

                sbSql.AppendLine("FNIImp.ValorBasePIS as ValorBasePis, FNIImp.ValorBaseCOFINS as ValorBaseCOFINS,   ");
                sbSql.AppendLine("FNIImp.CstPIS, FNIImp.CstCOFINS, ");
                // PIS and COFINS rates are divided by 100, so 1.65 becomes 0.0165.
                sbSql.AppendLine("(FNIImp.AliqPIS/100) as AliqPis, FNIImp.ValorPIS,  ");
                sbSql.AppendLine("(FNIImp.AliqCOFINS/100) as AliqCOFINS, FNIImp.ValorCOFINS, ISNULL(Pro.NumFabricante, '') as 'NumFabricante', ISNULL(FNIImp.ValorIPI, 0) as ValorIPI, tbce.CEST 'CEST' ");

                sbSql.AppendLine(" ");

                sbSql.AppendLine("From fiNotaFiscalItem FNI ");
                // The tax row is matched on the item's own id. Because every join is a LEFT join,
                // an item lacking tax, NCM, product or CEST data still comes back, with those
                // columns null.
                sbSql.AppendLine("left join fiNotaFiscalItemImposto FNIImp on FNIImp.IdNotaFiscalItemImposto = FNI.IdNotaFiscalItem ");
                sbSql.AppendLine("Left Join prClassificacaoNCM Cla on Cla.IdClassificacao = FNI.IdClassificacao ");
                sbSql.AppendLine("Left Join prProduto Pro on Pro.IdProduto = FNI.IdProduto ");
                sbSql.AppendLine("Left Join tbCEST tbce on tbce.IdCEST = Cla.IdCEST ");

                sbSql.AppendLine("Where FNI.IdEmpresa = @IdEmpresa");
                sbSql.AppendLine(" and FNI.IdNotaFiscal = @CodControle");
                sbSql.AppendLine(" and FNI.QuantAtendida > 0  ");

                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("IdEmpresa", obnf.IdEmpresa);
                parametros.Add("CodControle", obnf.CodControle);
                dtItens = gestor.ExecuteQuery(sbSql.ToString(), parametros);

                if (dtItens.Rows.Count > 0)
                {
                    satModel.ItensSat = new List<InfoItem>();
                    // DataTable.WriteXml needs a table name; "det" becomes the element name of
                    // each row written to the log.
                    dtItens.TableName = "det";
                    using (var w = new StringWriter())
                    {
                        dtItens.WriteXml(w);
                        gestor.log.write("DET: " + w);
                    }

                    gestor.log.write("Verificando RATEIO");
                    // This only logs the freight, insurance and expenses total; nothing in this
                    // method applies it to the items.
                    if (obnf.ValorTotalAcrescimo <= 0)
                    {
                        gestor.log.write("NAO EXISTE VALOR DE FRETE|SEGURO|DESPESAS");
                    }
                    else
                    {
                        gestor.log.write("VALOR FRETE|SEGURO|DESPESAS: [" + obnf.ValorTotalAcrescimo + "]");
                    }
                    foreach (DataRow drItens in dtItens.Rows)
                    {
                        string numFabricante = Funcoes.GetValueString(drItens["NumFabricante"]);
                        // A manufacturer number is put in front of the description with a hyphen:
                        // "AB12" and "Parafuso" give "AB12-Parafuso".
                        string descricao = (numFabricante.Length > 0 ? numFabricante + "-" : "" ) + Funcoes.GetValueString(drItens["Descricao"]);

                        InfoItem dadosItem = new InfoItem();
                        dadosItem.CodProduto = Funcoes.GetValueString(drItens["IdProduto"]);
                        dadosItem.Descricao = descricao;
                        // Dots are removed from the CFOP, so "5.102" becomes "5102".
                        dadosItem.Cfop = Funcoes.GetValueString(drItens["IdCFOP"]).Replace(".","");
                        dadosItem.UnidadeVenda = Funcoes.GetValueString(drItens["Unidade"]);
                        dadosItem.QuantAtendida = Funcoes.GetValueDecimal(drItens["QuantAtendida"]);
                        dadosItem.ValorLiquido = Funcoes.GetValueDecimal(drItens["ValorLiquido"]);
                        // When ForcaAdicaoIPI is set, the item's IPI is added to the unit value.
                        // The raised value is also what gets added to ValorTotalItens.
                        if (Parametros.ForcaAdicaoIPI)
                        {
                            dadosItem.ValorLiquido = dadosItem.ValorLiquido + Funcoes.GetValueDecimal(drItens["ValorIPI"]);
                        }
                        dadosItem.Ncm = Funcoes.GetValueString(drItens["CodigoNCM"]).Replace(".","").Replace(" ","");
                        dadosItem.RegraCalculo = "A";
                        dadosItem.ValorTotal = Funcoes.GetValueDecimal(drItens["ValorTotal"]);
                        dadosItem.ValorDesconto = Funcoes.GetValueDecimal(drItens["ValorDescProdutoRateado"]);
                        dadosItem.ValorDespesas = Funcoes.GetValueDecimal(drItens["ValorDespesas"]);
                        // Adds unit value times quantity to the running total, for example 2.50 *
                        // 4 = 10.00. The total is not reset in this method.
                        ValorTotalItens += dadosItem.ValorLiquido * dadosItem.QuantAtendida;
                        dadosItem.ValorAproximadoTributos = Funcoes.GetValueDecimal(drItens["ValorAproxTributos"]);
                        // Origin problems are recorded by ValidaItens in ErrosValidacaoItens and
                        // are acted on only after the loop.
                        ValidaItens(dadosItem.CodProduto , Funcoes.GetValueString(drItens["TipoOrigemFiscal"]) , "ORIGEM");
                        dadosItem.TipoOrigemFiscal = Funcoes.GetValueInt(drItens["TipoOrigemFiscal"]);

                        string icms = Funcoes.GetValueString(drItens["NumCST_ICM"]);
                        if (icms != null)
                        {
                            // The CST is left-padded to three characters and its last two are
                            // kept: "0" becomes "000", then "00"; "60" becomes "060", then "60".
                            while (icms.Length < 3) { icms = "0" + icms; }
                            dadosItem.CstICMS = icms.Length > 0 ? icms.Substring(1, 2) : "0";
                        }
                       
                        
                        dadosItem.AliqICMS = Funcoes.GetValueDecimal(drItens["AliqICM"]);
                        dadosItem.ValorICMS = Funcoes.GetValueDecimal(drItens["ValorICM"]);
                        dadosItem.Csosn = Funcoes.GetValueString(drItens["NumCSOSN"]);
                        
                        dadosItem.CstPIS = Funcoes.GetValueString(drItens["CstPIS"]);
                        dadosItem.ValorBasePis = Funcoes.GetValueDecimal(drItens["ValorBasePis"]);
                        dadosItem.AliqPIS = Funcoes.GetValueDecimal(drItens["AliqPIS"]);
                        dadosItem.ValorPIS = Funcoes.GetValueDecimal(drItens["ValorPIS"]);

                        dadosItem.CstCOFINS = Funcoes.GetValueString(drItens["CstCOFINS"]);
                        dadosItem.ValorBaseCOFINS = Funcoes.GetValueDecimal(drItens["ValorBaseCOFINS"]);
                        dadosItem.AliqCOFINS = Funcoes.GetValueDecimal(drItens["AliqCOFINS"]);
                        dadosItem.ValorCOFINS = Funcoes.GetValueDecimal(drItens["ValorCOFINS"]);

                        string cest = Funcoes.GetValueString(drItens["CEST"]);
                        // A non-empty CEST adds a single "Cod. CEST" fiscal observation; without
                        // one, ObservacoesFisco is not set.
                        if (!string.IsNullOrEmpty(cest))
                        {
                            dadosItem.ObservacoesFisco = new List<InfoFisco>();
                            InfoFisco obsFisco = new InfoFisco();
                            obsFisco.Campo = "Cod. CEST";
                            obsFisco.ConteudoCampo = cest;
                            dadosItem.ObservacoesFisco.Add(obsFisco);
                        }

                        satModel.ItensSat.Add(dadosItem);
                    }
                    bRetorno = true;
                }
                else
                {
                    gestor.log.write("NAO ACHOU ITENS");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so the method returns false. Items
                // added before the failure stay in ItensSat.
                gestor.log.write("FALHA GetDadosItem", ex);                
            }

            // This runs even after a caught exception. Any collected validation text is prefixed
            // with a header, raised as a warning and thrown, so the caller gets an exception
            // instead of a return value.
            if (ErrosValidacaoItens.Length > 0)
            {
                ErrosValidacaoItens = "O Cupom não poderá ser processado" + "\r\n" + "Foram encontrados os seguintes erros:" + "\r\n" + ErrosValidacaoItens;
                gestor.DisparaWarning(ErrosValidacaoItens);
                throw new Exception(ErrosValidacaoItens);
            }
            return bRetorno;
        }        
    }
}
