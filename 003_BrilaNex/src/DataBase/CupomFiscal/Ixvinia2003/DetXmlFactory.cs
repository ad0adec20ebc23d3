/*
 * Base for loading a SAT coupon's item lines, with a database or web-API implementation chosen by
 * getInstancia. GetDados stores the document and model, then runs the subclass's GetDadosItem.
 * Only if that succeeds does it hand ValorTotalItens and the document's surcharge to the payment
 * factory. ValidaItens collects readable per-product validation messages in ErrosValidacaoItens
 * instead of throwing.
 */
using CentralSAT.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System;
using System.Data;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public abstract class DetXmlFactory
    {
        protected ObGestor gestor;
        /// <summary>
        /// The constructor sets these flags to MSSQL true and Firebird false; nothing in this class
        /// reads them.
        /// </summary>
        public Boolean ServerIsMSSQL;
        public Boolean ServerIsFirebird;

        protected ObNotaFiscal obnf;
        protected DataTable dtItens;
        protected SatModel satModel;
        /// <summary>
        /// Starts at 0. Whatever GetDadosItem leaves here becomes the total that the payment step
        /// uses for its code 99 fallback.
        /// </summary>
        public decimal ValorTotalItens;
        public string ErrosValidacaoItens = "";

        public abstract Boolean GetDadosItem();

        public static DetXmlFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
            {
                return new BrilaNex.DataBase.CupomFiscal.IxviniaWeb.DetXmlAPI(gestor);
            }
            else
            {
                return new DetXmlDAO(gestor);
            }
        }

        public DetXmlFactory(ObGestor gestor)
        {
            this.gestor = gestor;
            this.ServerIsMSSQL = true;
            this.ServerIsFirebird = false;
            this.ValorTotalItens = 0;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the payment lookup, and its reset of
        /// satModel.PagamentosSat, happens only after the items load successfully.
        /// </summary>
        public Boolean GetDados(ObNotaFiscal obnf, SatModel satModel)
        {
            this.obnf = obnf;
            this.satModel = satModel;
            if ((GetDadosItem()) &&
                 (CondPagamentoXmlFactory.getInstancia(gestor).GetDados(obnf, this.satModel, ValorTotalItens, obnf.ValorTotalAcrescimo))
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends one CRLF-prefixed message per failed check, so a non-empty result starts with a
        /// line break. Examples: an ICMSCST value of "40" is rejected for being under 3 characters,
        /// and an ORIGEM value of "-1" is rejected. A non-numeric ORIGEM makes Convert.ToInt32
        /// throw, and a null ORIGEM converts to 0 and passes.
        /// </summary>
        public void ValidaItens(string CodProduto, string valor, string tipo)
        {
            if (tipo == "ICMSCST" && valor.Length < 3)
            {
                ErrosValidacaoItens = ErrosValidacaoItens + "\r\nProduto[" + CodProduto + "] - Código de ICMS CST Inválido [ Deve ter pelo menos 3 digitos ]";
            }

            if (tipo == "ORIGEM" && Convert.ToInt32(valor) < 0)
            {
                ErrosValidacaoItens = ErrosValidacaoItens + "\r\nProduto[" + CodProduto + "] - Origem Fiscal Inválido [ Não foi definida uma origem fiscal para o produto ]";
            }

        }
        
    }
}
