/*
 * Fills satModel.PagamentosSat for a SAT coupon, choosing between a database or web-API source
 * through getInstancia. GetDados stores the document, the model and the totals in fields, resets
 * the payment list and asks the subclass for the receipt type. A type of 1 means per-form details
 * are tried first. Any other type, or details that find nothing, produce one code 99 payment for
 * the whole amount.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System;
using System.Collections.Generic;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public abstract class CondPagamentoXmlFactory
    {
        protected ObGestor gestor;
        protected ObNotaFiscal obnf;
        protected SatModel satModel;
        protected decimal ValorTotal;
        protected decimal ValorAcrescimo;

        /// <summary>
        /// Builds a new instance on every call: the IxviniaWeb API variant when gestor.IsWebApi is
        /// set, otherwise the local database DAO.
        /// </summary>
        public static CondPagamentoXmlFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
            {
                return new BrilaNex.DataBase.CupomFiscal.IxviniaWeb.CondPagamentoXmlAPI(gestor);
            }
            else
            {
                return new CondPagamentoXmlDAO(gestor);
            }
        }

        public CondPagamentoXmlFactory(ObGestor gestor)
        {
            this.gestor = gestor;
        }

        public Boolean GetDados(ObNotaFiscal obnf, SatModel satModel, decimal ValorTotal, decimal ValorAcrescimo)
        {
            try
            {
                this.obnf = obnf;
                this.satModel = satModel;
                this.ValorTotal = ValorTotal;
                this.ValorAcrescimo = ValorAcrescimo;

                // The list is replaced before any lookup, so calling GetDados again on the same
                // model does not keep entries from an earlier run.
                this.satModel.PagamentosSat = new List<PagamentosSat>();

                int tipo = getTipoRecebimento();
                gestor.log.write("TIPO RECEBIMENTO: "+tipo+" - "+obnf.NumEquipamentoCF);
                // Only type 1 tries the detailed lookup. Any other value, including the -1 the DAO
                // returns when no equipment row exists, goes straight to the single fallback
                // entry.
                if (tipo == 1)
                {
                    if (getDetalhesRecebimento())
                    {
                        return true;
                    }
                    else
                    {
                        getPagamentoAVista();
                    }                    
                }
                else
                {
                    getPagamentoAVista();
                }
                // Every path that does not throw returns true, so the caller cannot tell detailed
                // payments from the fallback.
                return true;
            }
            catch(Exception ex)
            {
                gestor.log.write("Falha GetDados", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Depends on GetDados having set satModel, ValorTotal and ValorAcrescimo. Called earlier,
        /// satModel is null and the Add throws. Example: a ValorTotal of 100.00 and a
        /// ValorAcrescimo of 5.50 give one "99" entry of 105.50.
        /// </summary>
        public void getPagamentoAVista()
        {
            try
            {
                PagamentosSat pagamento;
                pagamento = new PagamentosSat();
                pagamento.CodMeioPagto = String.Format("{0:00}", 99);
                pagamento.Valor = ValorTotal + ValorAcrescimo;
                satModel.PagamentosSat.Add(pagamento);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public abstract int getTipoRecebimento();
        public abstract Boolean getDetalhesRecebimento();

    }
}
