/*
 * Turns the stock-movement rows of one note into SAT items. A single query joins MovEstoque with
 * its tax, classification and product rows, and each row becomes an InfoItem added to
 * satModel.ItensSat. Along the way it validates origin and ICMS CST, and it reconciles the rounded
 * item value with the stored total through the discount or the expenses. It also accumulates
 * ValorTotalItens and obnf.ValorTotalAcrescimo. Any text left in ErrosValidacaoItens after the
 * work ends in one warning and a thrown exception.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.SatFrame;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class DetXmlDAO : DetXmlFactory
    {
        public DetXmlDAO(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Returns true when at least one item row was read and no exception occurred. An exception
        /// inside is only logged, which leaves the result false, but non-empty ErrosValidacaoItens
        /// throws in either case.
        /// </summary>
        public override bool GetDadosItem()
        {
            var retorno = false;

            try
            {
                var cmd = new StringBuilder();
                cmd.Clear();
                cmd.AppendLine("Select");
                cmd.AppendLine("  Mov.NumLancamento,");
                cmd.AppendLine("  Mov.CodProduto,");
                cmd.AppendLine("  Mov.Descricao,");
                cmd.AppendLine("  Mov.NumCFOP,");
                cmd.AppendLine("  Case Mov.CodProduto When 8888888 Then 'UN' Else Mov.Unidade End as Unidade ,");
                cmd.AppendLine("  Mov.QuantAtendida,");
                cmd.AppendLine("  Mov.ValorUnitario,");
                cmd.AppendLine("  Mov.ValorTotal,");
                // The three approximate rates are summed with nulls as 0 and copied as they are
                // into each item's ValorAproximadoTributos.
                cmd.AppendLine("  (COALESCE(MovImp.AliqAproxFederal, 0) + COALESCE(MovImp.AliqAproxEstadual,0) + COALESCE(MovImp.AliqAproxMunicipal,0) )as ValorAproxTributos, ");
                cmd.AppendLine("  Pro.Origem,");
                cmd.AppendLine("  Cla.NumClassificacao,");
                cmd.AppendLine("  MovImp.ValorDesconto,");
                cmd.AppendLine("  (MovImp.ValorFrete + MovImp.ValorSeguro + MovImp.ValorDespesas) as ValorDespesas,");
                cmd.AppendLine("  MovImp.NumCstICM as NumCST_ICM, ");
                cmd.AppendLine("  MovImp.NumCsosn as NumCSOSN, ");
                // The ICMS rate is reduced by PerReducaoICM percent: 18 with a reduction of 50
                // gives 18 * (100 - 50) / 100 = 9.
                cmd.AppendLine("  Mov.AliqICM*(100- MovImp.PerReducaoICM)/100.00 as AliqICM , ");

                // ValorICM uses the unreduced Mov.AliqICM times the base, kept to two places:
                // Round on other engines and a decimal(12,2) cast on Firebird.
                if (Parametros.TipoBanco != (int)DataBaseEnum.TipoBancoDados.FIREBIRD)
                {
                    cmd.AppendLine("  Round(Mov.ValorBaseICM * Mov.AliqICM  / 100.00,2) as ValorICM, ");
                }
                else
                {
                    cmd.AppendLine("CAST((Mov.ValorBaseICM * Mov.AliqICM  / 100.00) as decimal(12,2)) as ValorICM,      ");
                }

                
                cmd.AppendLine("  MovImp.ValorBasePisCofins as ValorBasePisCofins,");
                cmd.AppendLine("  MovImp.NumCstPISCOFINS, ");
                // PIS and COFINS rates are divided by 100, so 1.65 becomes 0.0165.
                cmd.AppendLine("  (MovImp.AliqPIS/100.00) as AliqPis, MovImp.ValorPIS, ");
                cmd.AppendLine("  (MovImp.AliqCOFINS/100.00) as AliqCOFINS, MovImp.ValorCOFINS, COALESCE(Pro.NumFabricante, '') as NumFabricante, MovImp.ValorIPI as ValorIPI, " + (Parametros.TipoBanco != (int)DataBaseEnum.TipoBancoDados.FIREBIRD ? "ISNULL" : "COALESCE") + "(Cla.CEST, '') CEST ");
                cmd.AppendLine("From MovEstoque Mov");
                cmd.AppendLine("  left join MovEstoqueImposto MovImp on MovImp.Empresa = Mov.Empresa");
                cmd.AppendLine("                                    and MovImp.NumLancamento = Mov.NumLancamento");
                cmd.AppendLine("  Left Join ClassFiscais Cla on Cla.Codigo = Mov.CodClassFiscal");
                cmd.AppendLine("  Left Join Produtos Pro on Pro.Codigo = Mov.CodProduto");
                // The note's company, control type and control code are written into the text
                // unquoted. Only rows with QuantAtendida above 0 become items, in NumLancamento
                // order.
                cmd.AppendLine("Where Mov.Empresa = " + obnf.IdEmpresa);
                cmd.AppendLine("  and Mov.Tipocontrole = " + obnf.TipoControle);
                cmd.AppendLine("  and Mov.Codcontrole = " + obnf.CodControle);
                cmd.AppendLine("  and Mov.QuantAtendida > 0 ORDER BY Mov.NumLancamento");

                dtItens = gestor.gerDB.executeQuery1(cmd.ToString());

                if (dtItens.Rows.Count > 0)
                {
                    satModel.ItensSat = new List<InfoItem>();

                    // Naming the table "det" makes WriteXml use det as the element name of each
                    // row in the logged XML.
                    dtItens.TableName = "det";

                    using (var sw = new StringWriter())
                    {
                        dtItens.WriteXml(sw);
                        gestor.log.write("DET: " + sw.ToString());
                    }

                    gestor.log.write("Verificando RATEIO");

                    if (obnf.ValorTotalAcrescimo > 0)
                    {
                        gestor.log.write("VALOR FRETE|SEGURO|DESPESAS: [" + obnf.ValorTotalAcrescimo + "]");
                    }
                    else
                    {
                        gestor.log.write("NAO EXISTE VALOR DE FRETE|SEGURO|DESPESAS");
                    }

                    foreach (DataRow dr in dtItens.Rows)
                    {
                        var numFabricante = dr["NumFabricante"].GetValueString();
                        // A maker number is prefixed with a dash, so "AB12" and "Parafuso" give
                        // "AB12-Parafuso". An empty maker number leaves the description alone.
                        var nomeProduto = (numFabricante.Length > 0 ? numFabricante + "-" : "") + dr["Descricao"].GetValueString();

                        // The CFOP loses its dots ("5.102" becomes "5102"). The unit value is
                        // rounded to two places with banker's rounding, so 2.345 gives 2.34 and
                        // 2.355 gives 2.36.
                        var dadosItem = new InfoItem
                        {
                            CodProduto = dr["CodProduto"].GetValueString(),
                            Descricao = nomeProduto,
                            Cfop = dr["NumCFOP"].GetValueString().Replace(".", ""),
                            UnidadeVenda = dr["Unidade"].GetValueString(),
                            QuantAtendida = dr["QuantAtendida"].GetValueDecimal(),
                            ValorLiquido = Math.Round(dr["ValorUnitario"].GetValueDecimal(), 2, MidpointRounding.ToEven),
                        };

                        //quando for ativado nas configurações o sistema irá adicionar o valor de IPI das notas
                        //às despesas do item
                        var valorIpiAdicionar = 0M;
                        // The row's whole IPI value, not a per-unit share, is added to
                        // ValorDespesas and to valorCalculadoItem below. The log line also shows
                        // the per-unit figure.
                        if (Parametros.ForcaAdicaoIPI)
                        {
                            gestor.log.write(dadosItem.CodProduto + " VALOR IPI: " +
                                             dr["ValorIPI"].GetValueDecimal() + " - " +
                                             (dr["ValorIPI"].GetValueDecimal() / dadosItem.QuantAtendida) + " - " +
                                             Math.Round((dr["ValorIPI"].GetValueDecimal() / dadosItem.QuantAtendida), 2, MidpointRounding.ToEven));
                            
                            valorIpiAdicionar = dr["ValorIPI"].GetValueDecimal();
                        }
                        gestor.log.write("VALOR ARRENDODADO: " + dadosItem.ValorLiquido);


                        // NCM loses its dots and spaces, so "8501.10 00" becomes "85011000".
                        dadosItem.Ncm = dr["NumClassificacao"].GetValueString().Replace(".", "").Replace(" ", "");
                        dadosItem.RegraCalculo = "A";
                        dadosItem.ValorTotal = dr["ValorTotal"].GetValueDecimal();
                        dadosItem.ValorDesconto = dr["ValorDesconto"].GetValueDecimal();
                        dadosItem.ValorDespesas = dr["ValorDespesas"].GetValueDecimal();
                        if (valorIpiAdicionar > 0)
                        {
                            dadosItem.ValorDespesas += valorIpiAdicionar;
                        }
                        gestor.log.write("VALOR DESCONTO: " + dadosItem.ValorDesconto);


                        // For example, unit value 3.333 rounds to 3.33. With quantity 3, no
                        // discount and no IPI, this gives 9.99, which is added to ValorTotalItens;
                        // this method never resets that total.
                        decimal valorCalculadoItem = ((Math.Round(dadosItem.ValorLiquido, 2, MidpointRounding.ToEven)) * dadosItem.QuantAtendida) - dadosItem.ValorDesconto + valorIpiAdicionar;
                        ValorTotalItens = ValorTotalItens + valorCalculadoItem;
                        
                        gestor.log.write("VALOR ARRENDODADO: " + (Math.Round(dadosItem.ValorLiquido, 2, MidpointRounding.ToEven)));

                        dadosItem.ValorAproximadoTributos = dr["ValorAproxTributos"].GetValueDecimal();

                        
                        // Each check receives the product code, the raw value and a tag naming the
                        // field.
                        ValidaItens(dadosItem.CodProduto, dr["Origem"].GetValueString(), "ORIGEM");
                        dadosItem.TipoOrigemFiscal = dr["Origem"].GetValueInt();

                        var valueCst = dr["NumCST_ICM"].GetValueString();
                        ValidaItens(dadosItem.CodProduto, valueCst, "ICMSCST");
                        gestor.log.write("NumCST_ICM: " + valueCst);
                        // The CST is padded on the left to three characters and its last two are
                        // kept: "40" becomes "040" and then "40", and "140" also gives "40".
                        if(valueCst != null) 
                        {
                            if (valueCst.Length < 3)
                            {
                                valueCst = "0" + valueCst;
                            }
                            dadosItem.CstICMS = valueCst.Length > 0 ? valueCst.Substring(1, 2) : "0";
                        }
                        dadosItem.AliqICMS = dr["AliqICM"].GetValueDecimal();
                        dadosItem.ValorICMS = dr["ValorICM"].GetValueDecimal();


                        dadosItem.Csosn = dr["NumCSOSN"].GetValueString();

                        // PIS and COFINS take their CST and their base from the same columns.
                        dadosItem.CstPIS = dr["NumCstPISCOFINS"].GetValueString();
                        dadosItem.ValorBasePis = dr["ValorBasePisCofins"].GetValueDecimal();
                        dadosItem.AliqPIS = dr["AliqPIS"].GetValueDecimal();
                        dadosItem.ValorPIS = dr["ValorPIS"].GetValueDecimal();

                        dadosItem.CstCOFINS = dr["NumCstPISCOFINS"].GetValueString();
                        dadosItem.ValorBaseCOFINS = dr["ValorBasePisCofins"].GetValueDecimal();
                        dadosItem.AliqCOFINS = dr["AliqCOFINS"].GetValueDecimal();
                        dadosItem.ValorCOFINS = dr["ValorCOFINS"].GetValueDecimal();

                        var cest = dr["CEST"].GetValueString();
                        // A non-empty CEST goes out as one fiscal observation named "Cod. CEST";
                        // otherwise ObservacoesFisco is not set.
                        if (!string.IsNullOrEmpty(cest))
                        {
                            dadosItem.ObservacoesFisco = new List<InfoFisco>();
                            var infoFisco = new InfoFisco();
                            infoFisco.Campo = "Cod. CEST";
                            infoFisco.ConteudoCampo = cest;

                            dadosItem.ObservacoesFisco.Add(infoFisco);
                        }

                        gestor.log.write("VALOR TOTAL ITEM CALCULADO : " + valorCalculadoItem);
                        gestor.log.write("VALOR TOTAL : " + dadosItem.ValorTotal + " = " + (dadosItem.ValorTotal - dadosItem.ValorDesconto));
                        // If the computed total is above the stored net total, the difference is
                        // added to the stored discount. Example: computed 10.05 against stored
                        // 10.00 with a discount of 1.00 gives a discount of 1.05.
                        if (valorCalculadoItem > (dadosItem.ValorTotal - dadosItem.ValorDesconto))
                        {
                            dadosItem.ValorDesconto += valorCalculadoItem - (dadosItem.ValorTotal - dadosItem.ValorDesconto);
                            gestor.log.write("COLOCANDO DESCONTO : " + dadosItem.ValorDesconto);
                        }
                        else if (valorCalculadoItem < (dadosItem.ValorTotal - dadosItem.ValorDesconto))
                        {
                            // When the computed value is below the stored net total, ValorDespesas
                            // is replaced by the difference rather than added to. The same amount
                            // is added to obnf.ValorTotalAcrescimo. For example, 9.99 against
                            // ValorTotal 10.00 with no discount sets expenses to 0.01.
                            dadosItem.ValorDespesas = (dadosItem.ValorTotal - dadosItem.ValorDesconto) - (Math.Round(valorCalculadoItem, 2, MidpointRounding.ToEven));
                            gestor.log.write("COLOCANDO DESPESAS : " + dadosItem.ValorDespesas);

                            obnf.ValorTotalAcrescimo += dadosItem.ValorDespesas;
                        }
                        gestor.log.write("================\r\n");

                        satModel.ItensSat.Add(dadosItem);
                    }

                    retorno = true;
                }
                else
                {
                    gestor.log.write("NAO ACHOU ITENS");
                }
            }
            catch (Exception ex)
            {
                // Since retorno is set at the end of the try, an exception leaves it false.
                gestor.log.write("FALHA GetDadosItem", ex);
            }

            // This check runs even after a caught exception, so any collected validation text
            // always ends in a warning and a thrown exception.
            if (ErrosValidacaoItens.Length > 0)
            {
                ErrosValidacaoItens = "O Cupom não poderá ser processado\r\nForam encontrados os seguintes erros:\r\n" + ErrosValidacaoItens;
                gestor.DisparaWarning(ErrosValidacaoItens);
                throw new Exception(ErrosValidacaoItens);
            }

            return retorno;
        }
    }
}
